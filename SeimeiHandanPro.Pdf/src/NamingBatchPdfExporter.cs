/*
 * Builds a multi-page PDF of naming candidates for one surname and writes it to a timestamped file
 * in the requested directory. Export validates the request, registers the bundled fonts and builds
 * one PdfReportContext. It then composes four page groups in a fixed order: cover, overview table,
 * detail cards and closing notes. Every page builder gets the same context, so the palette, font,
 * trial flag and footer stay the same across pages. Candidates are rendered in the order given,
 * and each rank is the candidate's position in that list. The result carries the written path, the
 * file size and the candidate count.
 */
using FortuneKit.Pdf;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SeimeiHandanPro.Pdf;

public sealed class NamingBatchPdfExporter : INamingBatchPdfExporter
{
    /// <summary>
    /// Font family name used for registration below and also handed to the report context, so the
    /// two always agree.
    /// </summary>
    private const string FontName = "SeimeiMincho";
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];
    private const bool IsPremiumBuild = true;
    /// <summary>
    /// Caps only the detail cards; the overview table still lists every candidate. For example, 30
    /// candidates give 30 table rows but 12 cards on 6 pages.
    /// </summary>
    private const int MaxDetailCandidates = 12;

    public NamingBatchPdfResult Export(NamingBatchPdfRequest request)
    {
        // The surname appears in the file name and in every heading, so an empty one is rejected
        // before any directory or font work.
        if (string.IsNullOrWhiteSpace(request.Surname)) throw new ArgumentException("Surname is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        Directory.CreateDirectory(request.OutputDirectory);
        // Registration runs before any page is composed; the font files are read from
        // resources/fonts under the application base directory.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A missing profile falls back to the default branding, and the theme is resolved from the
        // requested id. The last two strings are the trial-version labels given to the context.
        var ctx = new PdfReportContext(request.Profile ?? SeimeiHandanBranding.DefaultProfile, request.IsTrial, FontName, SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId), "体験版\u3000SAMPLE", "【体験版・SAMPLE】 ");
        var candidates = request.Candidates;
        // The call order here is the page order in the file. With no candidates, the overview and
        // detail groups add no pages, which leaves only the cover and the closing page.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.Surname, request.GivenCharCount, candidates.Count);
            AddOverviewTable(container, ctx, candidates);
            AddDetailPages(container, ctx, request.Surname, candidates);
            AddClosingPage(container, ctx, request.Surname);
        });
        // The name joins the surname, the local time to the second and a fixed report title. The
        // whole string passes through MakeSafeFileName because the surname comes from the request.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.Surname}_{DateTime.Now:yyyyMMdd_HHmmss}_命名候補一括レポート.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(path);
        // The size is read back from disk after the write, so it is the actual file length.
        var info = new FileInfo(path);
        return new NamingBatchPdfResult(path, info.Length, candidates.Count, DateTimeOffset.Now, $"命名候補一括レポート（{request.Surname}姓・{candidates.Count}件）を作成しました。");
    }

    /// <summary>
    /// Cover page with a heading, a key-value summary, a note on what the report covers and, only
    /// when count is zero, a notice suggesting looser conditions. count is the full candidate
    /// count, not the detail cap.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, string surname, int givenCharCount, int count)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命名候補一括レポート", $"「{surname}」姓・名{givenCharCount}字の命名候補を、五格・三才・81数理付きで一覧できる資料");
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Fixed 120-point label column; the value column takes the remaining
                        // width.
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "姓", surname);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "名の文字数", $"{givenCharCount}字");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "候補件数", $"{count} 件（スコア順）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("本書は、命名サポート機能が算出した候補（名の画数組合せ）を、五格・三才・81数理の吉凶とともに一覧できるようまとめたものです。実際の漢字は未確定のため、候補の画数に合う漢字をお選びのうえ、あらためて鑑定書（標準版・一生鑑定書）でご確認ください。").FontSize(9.8f).LineHeight(1.6f);
                // This is the only place the empty result is explained, since the table and detail
                // pages are skipped when the list is empty.
                if (count == 0) column.Item().PaddingTop(12).Text("※ 条件に合う候補は見つかりませんでした。画数範囲を広げるか、三才吉の要求を外して再度お試しください。").FontSize(10).FontColor(p.Enji);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// One page group with a row per candidate in list order; the table header repeats when rows
    /// flow onto later pages.
    /// </summary>
    private static void AddOverviewTable(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<NamingCandidate> candidates)
    {
        if (candidates.Count == 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "候補一覧", "スコアの高い順。天格は姓で固定のため全候補共通です");
                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Eight columns that must stay in step with the eight header titles and
                        // the eight cells written per row. A new field needs a change in all three
                        // places.
                        columns.ConstantColumn(28);
                        columns.RelativeColumn(1.3f);
                        columns.ConstantColumn(46);
                        columns.ConstantColumn(46);
                        columns.ConstantColumn(46);
                        columns.ConstantColumn(46);
                        columns.RelativeColumn(1.1f);
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        // 天格 has no column because the heading states it is shared by all
                        // candidates; the detail cards list every grid in Grids.All.
                        foreach (var title in new[] { "順位", "名の画数", "人格", "地格", "外格", "総格", "三才", "総合" })
                        {
                            header.Cell().Background(p.Navy).Padding(3.5f).Text(title).FontColor(Colors.White).FontSize(8.4f).SemiBold();
                        }
                    });
                    for (var i = 0; i < candidates.Count; i++)
                    {
                        var c = candidates[i];
                        // Rows are shaded alternately: indices 1, 3, 5 (the 2nd, 4th and 6th rows)
                        // get Washi and the rest are white.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text((i + 1).ToString()).FontSize(8.6f);
                        // Stroke counts are joined with hyphens, so [8, 12] prints as "8-12".
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text(string.Join("-", c.GivenStrokes)).FontSize(8.6f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text($"{c.Grids.Person.Strokes}({c.Grids.Person.Fortune})").FontSize(8.2f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text($"{c.Grids.Earth.Strokes}({c.Grids.Earth.Fortune})").FontSize(8.2f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text($"{c.Grids.Outer.Strokes}({c.Grids.Outer.Fortune})").FontSize(8.2f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text($"{c.Grids.Total.Strokes}({c.Grids.Total.Fortune})").FontSize(8.2f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text($"{c.Sansai.Pattern}({c.Sansai.Fortune})").FontSize(8.2f);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).Text(c.Overall.ToString()).FontColor(p.Navy).FontSize(8.6f).SemiBold();
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Cards for at most MaxDetailCandidates candidates, two per page. Twelve candidates give 6
    /// pages, and five give pages of 2, 2 and 1.
    /// </summary>
    private static void AddDetailPages(IDocumentContainer container, PdfReportContext ctx, string surname, IReadOnlyList<NamingCandidate> candidates)
    {
        var p = ctx.Palette;
        var shown = candidates.Take(MaxDetailCandidates).ToList();
        // No candidates means no detail pages at all, not a page with only a heading.
        if (shown.Count == 0) return;
        const int perPage = 2;   // 1ページあたり2候補
        for (var offset = 0; offset < shown.Count; offset += perPage)
        {
            var pageItems = shown.Skip(offset).Take(perPage).ToList();
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    // The heading shows the shown count against the full count, for example
                    // 上位12件（全30件中）.
                    PdfReportComponents.AddHeading(column, ctx, "候補の詳しい所見", $"上位{shown.Count}件（全{candidates.Count}件中）の五格・三才・要点コメント");
                    foreach (var c in pageItems)
                    {
                        // Rank is the position in the whole shown list, so numbering continues
                        // across pages instead of restarting at 1 on each page.
                        var rank = shown.IndexOf(c) + 1;
                        // ShowEntire moves a card to the next page rather than splitting it.
                        column.Item().PaddingTop(14).ShowEntire().Column(block =>
                        {
                            block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8).Row(row =>
                            {
                                // No kanji is chosen yet, so each character is shown by its stroke
                                // count. Strokes [8, 12] render as "(8画)(12画)" after the surname.
                                row.RelativeItem().Text($"第{rank}位　「{surname}　{string.Join("", c.GivenStrokes.Select(s => $"({s}画)"))}」").FontSize(11).Bold().FontColor(p.Navy);
                                row.AutoItem().Text($"{c.Overall}　{c.Score}点").FontSize(11).Bold().FontColor(p.Enji);
                            });
                            block.Item().PaddingTop(6).Table(table =>
                            {
                                table.ColumnsDefinition(columns =>
                                {
                                    // Five equal columns, one per grid in Grids.All; a sixth grid
                                    // would wrap onto a new table row.
                                    foreach (var _ in Enumerable.Range(0, 5)) columns.RelativeColumn();
                                });
                                foreach (var g in c.Grids.All)
                                {
                                    table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).AlignCenter().Column(cell =>
                                    {
                                        cell.Item().Text(g.KindName).FontSize(8).FontColor(p.SubInk);
                                        cell.Item().Text($"{g.Strokes}画").FontSize(9.4f).SemiBold().FontColor(p.Navy);
                                        cell.Item().Text(g.Fortune.ToString()).FontSize(8.2f);
                                    });
                                }
                            });
                            block.Item().PaddingTop(6).Text($"三才　{c.Sansai.Pattern}（{c.Sansai.Fortune}）").FontSize(8.8f).FontColor(p.SubInk);
                            block.Item().PaddingTop(4).Text(c.Summary).FontSize(8.6f).LineHeight(1.5f);
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    /// <summary>
    /// Closing page with a usage note, then the profile's disclaimer with a fixed no-reproduction
    /// line appended after a line break.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string surname)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12).Text($"「{surname}」姓の命名候補は、画数の組合せのみから機械的に算出した参考資料です。実際の命名では、画数だけでなく響き・意味・時代性なども合わせてご検討ください。").FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
