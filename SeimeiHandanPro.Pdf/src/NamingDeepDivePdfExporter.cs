/*
 * Builds the naming deep-dive PDF from a request and returns the file path, size, page count and
 * number of candidates shown. Export checks the request, registers the fonts, builds one
 * PdfReportContext and keeps the first twelve entries. It then lays out the pages in a fixed
 * order: cover, index table, one page per kept entry, closing page. The page helpers are static
 * and share only that context, which carries the palette, fonts, profile and trial settings. After
 * the file is written, Export reads it back to get the page count and byte size.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// 命名サポートで作成した候補群を、
/// 候補ごとに81数理・五格・三才・陰陽まで深掘りした深掘りレポートを PDF として出力する
/// <see cref="INamingDeepDivePdfExporter"/> の実装。
///
/// 構成：
///  ・第1ページ：表紙（上位候補数・条件などのサマリー）
///  ・第2ページ：深掘り対象一覧（順位・名の画数・人格・総格・三才・陰陽・総合）
///  ・以降：候補ごとに1ページ（総合判定・五格・三才・陰陽・81数理5観点フル展開）
///  ・最終ページ：ご利用にあたって（免責など）
///
/// フォントは <see cref="PdfFonts.EnsureRegistered"/> で登録する。
/// </summary>
public sealed class NamingDeepDivePdfExporter : INamingDeepDivePdfExporter
{
    /// <summary>和文フォントの登録名。</summary>
    private const string FontName = "SeimeiMincho";

    /// <summary>
    /// Font file names that EnsureRegistered loads from the resources/fonts folder under the
    /// application base directory and registers under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    /// <summary>有料版ビルドかどうか（常に <c>true</c>）。</summary>
    private const bool IsPremiumBuild = true;

    /// <summary>深掘りレポートの最大収録件数。多すぎると冗長になるため、上位順に絞る。</summary>
    private const int MaxDetailCandidates = 12;

    /// <inheritdoc />
    public NamingDeepDivePdfResult Export(NamingDeepDivePdfRequest request)
    {
        // Both checks run before any disk work, so a rejected request creates no directory. A
        // surname made only of whitespace is rejected because it appears in the file name, the
        // headings and the closing text.
        if (string.IsNullOrWhiteSpace(request.Surname))
        {
            throw new ArgumentException("Surname is required.", nameof(request));
        }
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory also creates any missing parent folders and does nothing if the folder
        // already exists, so repeated exports to the same folder are fine.
        Directory.CreateDirectory(request.OutputDirectory);

        // Registration runs before Document.Create and GeneratePdf, so the font named in the
        // context is available when the text is laid out.
        PdfFonts.EnsureRegistered(
            FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // When no profile is given, the default branding profile is used. Its Disclaimer is the
        // body of the closing page's disclaimer section.
        var profile = request.Profile ?? SeimeiHandanBranding.DefaultProfile;

        // Every page helper receives this one context, so the theme picked from DesignThemeId and
        // the trial flag and labels apply to the whole document.
        var ctx = new PdfReportContext(
            profile,
            request.IsTrial,
            FontName: FontName,
            Theme: SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialWatermark: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        // Take keeps the incoming order and does not sort, so ranks follow the order of
        // request.Entries. For example, 20 entries give 12 shown, 5 give 5 and 0 gives an empty
        // list. ToList fixes the count and allows the indexing used below.
        var shown = request.Entries.Take(MaxDetailCandidates).ToList();

        // Pages appear in the order the helpers are called. With 12 shown entries there are at
        // least 15 pages: cover, index, 12 candidate pages and closing.
        var document = Document.Create(container =>
        {
            // The full entry count and the kept count are both passed so the cover can state "top
            // N of M". For example, 20 entries give "上位12件（全20件中）".
            AddCoverPage(container, ctx, request.Surname, request.GivenCharCount, request.Entries.Count, shown.Count);
            AddOverviewTable(container, ctx, shown);

            for (var i = 0; i < shown.Count; i++)
            {
                // The rank is 1-based (i + 1), so it matches the 順位 column on the index page for
                // the same entry.
                AddCandidateDeepDivePage(container, ctx, request.Surname, i + 1, shown[i]);
            }

            AddClosingPage(container, ctx, request.Surname);
        });

        // The whole name goes through MakeSafeFileName because the surname comes from the request.
        // The timestamp is local time to the second.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.Surname}_{DateTime.Now:yyyyMMdd_HHmmss}_命名サポート深掘りレポート.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);

        // The file must be fully written here, because the page count and file size below are read
        // from it.
        document.GeneratePdf(path);

        // The page count comes from the finished file rather than from the number of helper calls,
        // because long page content can flow onto extra pages.
        var pageCount = PdfPageCounter.Count(path);
        var fileSize = new FileInfo(path).Length;

        // CreatedAt is taken after the file is written, so it can differ slightly from the
        // timestamp in the file name.
        return new NamingDeepDivePdfResult(
            OutputPath: path,
            BytesWritten: fileSize,
            PageCount: pageCount,
            CandidateCount: shown.Count,
            CreatedAt: DateTimeOffset.Now,
            Message: $"命名サポート深掘りレポート（{request.Surname}姓・上位{shown.Count}件）を作成しました。");
    }

    /// <summary>第1ページ：表紙。</summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string surname,
        int givenCharCount,
        int totalCount,
        int shownCount)
    {
        // Only the palette is read here. Page setup and the footer come from the shared helpers
        // using the same context.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命名サポート深掘りレポート",
                    $"「{surname}」姓・名{givenCharCount}字の上位候補を、五格の81数理5観点・三才・陰陽まで全展開する資料");

                // Two-column key/value table with a fixed 150-point label column; the value column
                // takes the remaining width.
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(150);
                        c.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "姓", surname);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "名の文字数", $"{givenCharCount}字");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "深掘り対象", $"上位{shownCount}件（全{totalCount}件中・スコア順）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "収録内容", "五格の81数理5観点（総合・性格・家庭・適職・注意）・三才・陰陽");
                    // The creation date is read from the clock separately from the file-name
                    // timestamp, both in local time.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(16)
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("本書は、命名サポート機能が算出した候補（名の画数組合せ）のうち上位のものについて、" +
                          "五格それぞれの81数理を5つの観点（総合運・性格・家庭・適職・注意点）で深掘りし、" +
                          "三才・陰陽の配置とあわせて1候補ずつまとめたものです。" +
                          "実際の漢字は未確定のため、候補の画数に合う漢字をお選びのうえ、あらためて鑑定書（標準版・一生鑑定書）でご確認ください。")
                    .FontSize(9.6f).LineHeight(1.6f);

                column.Item().PaddingTop(10)
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("「音の五行」について：命名候補には実際の読み（ふりがな）がまだ決まっていないため、" +
                          "本書では音の響きの解説は扱っておりません。実際の読みが決まりましたら、学習画面の「音の響き深読み」であらためてご確認ください。")
                    .FontSize(9.2f).LineHeight(1.6f).FontColor(p.SubInk);

                // With no candidates, this notice is the only sign of the empty result. The index
                // page and candidate pages are skipped, so the cover is followed directly by the
                // closing page.
                if (shownCount == 0)
                {
                    column.Item().PaddingTop(12)
                        .Text("※ 条件に合う候補は見つかりませんでした。画数範囲を広げるか、三才吉の要求を外して再度お試しください。")
                        .FontSize(10f).FontColor(p.Enji);
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>第2ページ：深掘り対象の一覧表。</summary>
    private static void AddOverviewTable(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<NamingDeepDivePdfEntry> entries)
    {
        // Returning before container.Page means no page is added at all, so there is no empty
        // index page.
        if (entries.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "深掘り対象の一覧", "この後のページで1件ずつ深掘りする候補の索引です");

                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Seven column widths for the seven header labels. Cells fill the table
                        // row by row, so each loop pass must add exactly seven cells or later rows
                        // shift.
                        c.ConstantColumn(28);
                        c.RelativeColumn(1.3f);
                        c.ConstantColumn(46);
                        c.ConstantColumn(46);
                        c.RelativeColumn(1.1f);
                        c.RelativeColumn(1.0f);
                        c.RelativeColumn(1.0f);
                    });

                    table.Header(header =>
                    {
                        foreach (var label in new[] { "順位", "名の画数", "人格", "総格", "三才", "陰陽", "総合" })
                        {
                            header.Cell().Background(p.Navy).Padding(3.5f).Text(label)
                                .FontSize(8.4f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    // Rows alternate in colour: even i is white and odd i is Washi, so the first
                    // row is white and the second is shaded.
                    for (var i = 0; i < entries.Count; i++)
                    {
                        var c = entries[i].Candidate;
                        // The yin-yang result is taken from the entry itself, while everything
                        // else in the row comes from the entry's Candidate.
                        var inYou = entries[i].InYou;
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";

                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text((i + 1).ToString()).FontSize(8.6f);

                        // Given-name strokes are joined with hyphens; for example, strokes 5 and 8
                        // show as "5-8".
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text(string.Join("-", c.GivenStrokes)).FontSize(8.6f);

                        // Each grid cell shows the stroke count followed by its fortune in
                        // parentheses. The 総格 cell below uses the same format.
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text($"{c.Grids.Person.Strokes}({c.Grids.Person.Fortune})").FontSize(8.2f);

                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text($"{c.Grids.Total.Strokes}({c.Grids.Total.Fortune})").FontSize(8.2f);

                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text($"{c.Sansai.Pattern}({c.Sansai.Fortune})").FontSize(8.0f);

                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text($"{inYou.Pattern}({inYou.Fortune})").FontSize(8.0f);

                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                            .Text(c.Overall.ToString()).FontSize(8.6f).SemiBold().FontColor(p.Navy);
                    }
                });
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>候補ごとの深掘りページ。</summary>
    private static void AddCandidateDeepDivePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string surname,
        int rank,
        NamingDeepDivePdfEntry entry)
    {
        // c is the scored candidate. The yin-yang data is read from entry separately, the same way
        // as on the index page.
        var c = entry.Candidate;
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                // The subtitle wraps each given-name stroke count as "(n画)" with no separator; for
                // example, strokes 5 and 8 give "(5画)(8画)".
                PdfReportComponents.AddHeading(column, ctx, $"候補深掘り　第{rank}位",
                    $"「{surname}　{string.Join(string.Empty, c.GivenStrokes.Select(s => $"({s}画)"))}」の五格・三才・陰陽を全展開");

                // 総合判定とスコア
                column.Item().PaddingTop(8)
                    .Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                    .Row(row =>
                    {
                        row.RelativeItem().Text($"総合判定　{c.Overall}")
                            .FontSize(11f).Bold().FontColor(p.Navy);
                        row.AutoItem().Text($"スコア {c.Score}点")
                            .FontSize(11f).Bold().FontColor(p.Enji);
                    });

                column.Item().PaddingTop(8).Text("五格").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).Table(table =>
                {
                    // Five equal columns, so the grids in Grids.All fill one row in order. Any
                    // grid beyond the fifth would start a new row.
                    table.ColumnsDefinition(c0 =>
                    {
                        foreach (var _ in Enumerable.Range(0, 5))
                        {
                            c0.RelativeColumn();
                        }
                    });

                    foreach (var g in c.Grids.All)
                    {
                        table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).AlignCenter().Column(cell =>
                        {
                            cell.Item().Text(g.KindName).FontSize(8f).FontColor(p.SubInk);
                            // Both the stroke count and LookupNumber are shown, because the
                            // 81-number table below looks up entries by LookupNumber, not by
                            // Strokes.
                            cell.Item().Text($"{g.Strokes}画（{g.LookupNumber}数）").FontSize(8.4f).SemiBold().FontColor(p.Navy);
                            cell.Item().Text(g.Fortune.ToString()).FontSize(8.2f);
                        });
                    }
                });

                // Sansai and yin-yang are placed side by side in two equal-width columns, each
                // with its pattern, fortune and explanatory note.
                column.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(col =>
                    {
                        col.Item().Text("三才").FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        col.Item().PaddingTop(2).Text($"{c.Sansai.Pattern}（{c.Sansai.Fortune}）").FontSize(9.4f);
                        col.Item().PaddingTop(2).Text(c.Sansai.Note).FontSize(8.2f).FontColor(p.SubInk);
                    });

                    row.RelativeItem().Column(col =>
                    {
                        col.Item().Text("陰陽").FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        col.Item().PaddingTop(2).Text($"{entry.InYou.Pattern}（{entry.InYou.Fortune}）").FontSize(9.4f);
                        col.Item().PaddingTop(2).Text(entry.InYou.Note).FontSize(8.2f).FontColor(p.SubInk);
                    });
                });

                column.Item().PaddingTop(10).Text("81数理　5観点フル展開").FontSize(10.2f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
                {
                    // Two fixed columns for the grid name and number, then five equal flexible
                    // columns for the five viewpoints in header order.
                    table.ColumnsDefinition(c0 =>
                    {
                        c0.ConstantColumn(30);
                        c0.ConstantColumn(50);
                        c0.RelativeColumn();
                        c0.RelativeColumn();
                        c0.RelativeColumn();
                        c0.RelativeColumn();
                        c0.RelativeColumn();
                    });

                    table.Header(header =>
                    {
                        foreach (var label in new[] { "格", "数理", "総合", "性格", "家庭", "適職", "注意" })
                        {
                            header.Cell().Background(p.Navy).Padding(2.6f).Text(label)
                                .FontSize(7.4f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < c.Grids.All.Count; i++)
                    {
                        var grid = c.Grids.All[i];
                        // One dictionary lookup per grid by its LookupNumber. The result supplies
                        // the fortune label and all five viewpoint texts for the row.
                        var entryDict = Kikkyo81Dictionary.Lookup(grid.LookupNumber);
                        // Same alternating shading as the index table: odd rows use Washi and even
                        // rows are white.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";

                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(grid.KindName).FontSize(7.2f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text($"{grid.LookupNumber}（{entryDict.FortuneLabel}）").FontSize(7.0f);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(entryDict.Overview).FontSize(6.9f);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(entryDict.Personality).FontSize(6.9f);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(entryDict.Family).FontSize(6.9f);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(entryDict.Career).FontSize(6.9f);
                        table.Cell().Background(bg).BorderBottom(0.5f).BorderColor(p.Line).Padding(2.4f)
                            .Text(entryDict.Caution).FontSize(6.9f);
                    }
                });

                // The candidate's summary text comes last, after both tables.
                column.Item().PaddingTop(8).Text(c.Summary)
                    .FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>最終ページ：ご利用にあたって。</summary>
    private static void AddClosingPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string surname)
    {
        // The closing page uses the same page setup and footer as the other pages, so the theme
        // and trial settings still apply.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                // This heading is called without a subtitle, unlike the other pages.
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって");

                column.Item().PaddingTop(12)
                    .Text("「" + surname + "」姓の命名サポート深掘りレポートは、画数の組合せのみから機械的に算出した参考資料です。" +
                          "実際の命名では、画数だけでなく響き・意味・時代性なども合わせてご検討ください。")
                    .FontSize(10.5f).LineHeight(1.65f);

                column.Item().PaddingTop(10)
                    .Text("「音の五行」について：本書は候補の読み（ふりがな）が未確定のため音の響きの解説を含みません。" +
                          "実際の漢字・読みを決めたら、学習画面の「音の響き深読み」で改めてご確認ください" +
                          "（吉凶を判定するものではない参考コラムです）。")
                    .FontSize(9.4f).FontColor(p.SubInk).LineHeight(1.6f);

                column.Item().PaddingTop(18).Text("免責事項").FontSize(11f).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer comes first, then a newline and a fixed line asking
                // readers not to copy the report without permission.
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n" +
                          "・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
