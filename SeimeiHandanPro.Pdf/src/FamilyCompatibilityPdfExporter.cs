/*
 * Builds a multi-page family compatibility PDF from a request of members and pre-computed pair
 * results, writes it to the output directory and returns the file facts. Export checks the input,
 * registers the bundled fonts and builds one PdfReportContext. That context carries the palette,
 * font and trial settings to every page builder. The pages are a cover list of members, an
 * all-pairs score grid, pair detail pages holding two pairs each, and a closing disclaimer page.
 * No scoring happens here: every score shown comes from the pairs passed in.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Pdf;

public sealed class FamilyCompatibilityPdfExporter : IFamilyCompatibilityPdfExporter
{
    /// <summary>
    /// Family name under which the bundled font files are registered. The same name goes into the
    /// report context so every page draws text with it.
    /// </summary>
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;

    /// <summary>
    /// Each call writes a new file and returns its path, byte size, page count and pair count, plus
    /// a Japanese summary message for the caller.
    /// </summary>
    public FamilyCompatibilityPdfResult Export(FamilyCompatibilityPdfRequest request)
    {
        // A grid and pair notes need at least two members. Fewer members, including zero, fails
        // before any directory or file is touched.
        if (request.Members.Count < 2) throw new ArgumentException("Members requires at least 2.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        // Does nothing if the directory already exists, and creates any missing parent folders.
        Directory.CreateDirectory(request.OutputDirectory);

        // Loads the three font files from resources/fonts under the application base directory.
        // This must run before the document is generated, or the pages cannot draw with FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A request without its own profile falls back to the default branding. The closing page
        // reads its disclaimer from whichever profile is used here.
        var profile = request.Profile ?? SeimeiHandanBranding.DefaultProfile;
        var theme = SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId);
        // The watermark and badge texts only take effect through the shared components when
        // IsTrial is set.
        var ctx = new PdfReportContext(profile, request.IsTrial, FontName, theme, TrialWatermark: "体験版　SAMPLE", TrialPrefix: "【体験版・SAMPLE】 ");

        // The order of these four calls is the page order in the finished PDF: cover, grid, pair
        // pages, then closing.
        var doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.FamilyName, request.Members);
            AddMatrixPage(container, ctx, request.Members, request.Pairs);
            AddPairDetailPages(container, ctx, request.Pairs);
            AddClosingPage(container, ctx, request.FamilyName);
        });

        // The whole name goes through MakeSafeFileName because the family name is user text. The
        // timestamp is to the second, so two exports for the same family get different names
        // unless they run within the same second.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.FamilyName}_{DateTime.Now:yyyyMMdd_HHmmss}_家族相性マトリクス.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);
        // Size and page count are read back from the file that was just written, not worked out
        // from the document model.
        var size = new FileInfo(path).Length;
        return new FamilyCompatibilityPdfResult(path, size, PdfPageCounter.Count(path), request.Pairs.Count, DateTimeOffset.Now, $"家族相性マトリクス（{request.FamilyName}・{request.Members.Count}名・{request.Pairs.Count}組）を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, string familyName, IReadOnlyList<FamilyCompatibilityMember> members)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族相性マトリクス", $"「{familyName}」ご家族{members.Count}名の五格・三才の相性を、全員の組合せで一覧できる資料");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(30);
                        cd.RelativeColumn();
                        cd.ConstantColumn(90);
                    });

                    table.Header(header =>
                    {
                        foreach (var h in new[] { "No", "お名前", "総格" })
                        {
                            header.Cell().Background(p.Navy).Padding(6).Text(h).SemiBold().FontSize(9.5f).FontColor(Colors.White);
                        }
                    });

                    // Rows with an odd index (the 2nd, 4th and so on) get the Washi tint and the
                    // rest stay white, giving striped rows. The numbering shown starts at 1.
                    for (var i = 0; i < members.Count; i++)
                    {
                        var m = members[i];
                        var rowBg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(6).Text((i + 1).ToString()).FontSize(10);
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(6).Text(m.DisplayName).SemiBold().FontSize(11f).FontColor(p.Navy);
                        // Shows the total-grid stroke count and its fortune, taken straight from
                        // each member's chart.
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(6).Text($"{m.Chart.Grids.Total.Strokes}画（{m.Chart.Grids.Total.Fortune}）").FontSize(9.6f);
                    }
                });

                column.Item().PaddingTop(16).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                    .Text("本書は、ご家族の間の相性（既存の1対1相性鑑定と同じ計算）を、全員の組合せぶん一覧にまとめたものです。ご家族の関係づくりの参考としてご活用ください（優劣をつけるものではありません）。")
                    .FontSize(9.8f).LineHeight(1.6f);

                column.Item().PaddingTop(12).Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMatrixPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<FamilyCompatibilityMember> members, IReadOnlyList<FamilyCompatibilityPair> pairs)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性マトリクス（総合スコア）", "縦横とも同じご家族の並び。数値は相性スコア（0〜100）");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(cd =>
                    {
                        // The first column holds the row names and is slightly wider. Then comes
                        // one equal column per member, so 4 members give 5 columns, and every row
                        // below must add exactly that many cells.
                        cd.RelativeColumn(1.1f);
                        for (var i = 0; i < members.Count; i++) cd.RelativeColumn(1f);
                    });

                    table.Header(header =>
                    {
                        // An empty corner cell keeps the member names in the header lined up above
                        // their score columns.
                        header.Cell().Background(p.Navy).Padding(4).Text("").FontSize(8f).FontColor(Colors.White);
                        foreach (var m in members)
                        {
                            header.Cell().Background(p.Navy).Padding(4).Text(m.DisplayName).FontSize(7.6f).FontColor(Colors.White).AlignCenter();
                        }
                    });

                    for (var i = 0; i < members.Count; i++)
                    {
                        var rowBg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(.6f).BorderColor(p.Line).Padding(4).Text(members[i].DisplayName).SemiBold().FontSize(8f).FontColor(p.Navy);

                        for (var j = 0; j < members.Count; j++)
                        {
                            // A member compared with themselves gets a dash instead of a score.
                            if (i == j)
                            {
                                table.Cell().Background(rowBg).BorderBottom(.6f).BorderColor(p.Line).Padding(4).AlignCenter().Text("―").FontSize(8f).FontColor(p.SubInk);
                            }
                            else
                            {
                                // The lookup matches display names in either order, so one pair
                                // listed as A/B fills both the A-row/B-column and B-row/A-column
                                // cells. When no pair matches, the cell shows "-". Members with
                                // the same display name share the first pair that matches.
                                var pair = pairs.FirstOrDefault(x =>
                                    (x.NameA == members[i].DisplayName && x.NameB == members[j].DisplayName) ||
                                    (x.NameA == members[j].DisplayName && x.NameB == members[i].DisplayName));
                                var cell = table.Cell().Background(rowBg).BorderBottom(.6f).BorderColor(p.Line).Padding(4).AlignCenter();
                                var text = pair is null ? "-" : pair.Result.Score.ToString();
                                cell.Text(text).SemiBold().FontSize(8.4f);
                            }
                        }
                    }
                });

                column.Item().PaddingTop(10).Text("※ スコアは既存の1対1相性鑑定（五格・三才の五行相性）と同じ計算です。新しい採点ロジックは追加していません。").FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddPairDetailPages(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<FamilyCompatibilityPair> pairs)
    {
        // With no pairs, no detail pages are added, but the grid page is still built and shows "-"
        // in every cell.
        if (pairs.Count == 0) return;
        var p = ctx.Palette;
        var pageStart = 0;
        while (pageStart < pairs.Count)
        {
            // Takes two pairs per page. For example, 5 pairs give pages holding pairs 1–2, 3–4 and
            // 5.
            var pageItems = pairs.Skip(pageStart).Take(2).ToList();
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "組合せごとの所見", $"全{pairs.Count}組のうち{pageStart + 1}〜{Math.Min(pageStart + pageItems.Count, pairs.Count)}組目");

                    foreach (var pair in pageItems)
                    {
                        var r = pair.Result;
                        // ShowEntire keeps each pair block in one piece, so a block that would be
                        // split moves whole to the next page.
                        column.Item().PaddingTop(14).ShowEntire().Column(block =>
                        {
                            block.Item().Background(p.Washi).Border(.8f).BorderColor(p.Line).Padding(8).Row(row =>
                            {
                                row.RelativeItem().Text($"「{pair.NameA}」と「{pair.NameB}」").Bold().FontSize(11f).FontColor(p.Navy);
                                row.AutoItem().Text($"{r.Score}点　{pair.Grade}").Bold().FontSize(11f).FontColor(p.Enji);
                            });

                            block.Item().PaddingTop(6).Table(table =>
                            {
                                // Four equal columns, matching the four sub-scores below, so all
                                // of them fit in one row.
                                table.ColumnsDefinition(cd => { foreach (var _ in Enumerable.Range(0, 4)) cd.RelativeColumn(); });
                                foreach (var (label, score) in new[]
                                {
                                    ("人格", r.PersonScore),
                                    ("総格", r.TotalScore),
                                    ("天格", r.HeavenScore),
                                    ("三才", r.SansaiScore),
                                })
                                {
                                    table.Cell().BorderBottom(.5f).BorderColor(p.Line).Padding(3).AlignCenter().Column(cell =>
                                    {
                                        cell.Item().Text(label).FontSize(8f).FontColor(p.SubInk);
                                        cell.Item().Text($"{score}点").SemiBold().FontSize(9.4f).FontColor(p.Navy);
                                    });
                                }
                            });

                            block.Item().PaddingTop(6).Text(r.Summary).FontSize(8.8f).LineHeight(1.5f);
                            // The highlights line is left out when there are none, so no empty
                            // label is drawn.
                            if (r.Highlights.Count > 0)
                            {
                                block.Item().PaddingTop(4).Text("要点：" + string.Join("／", r.Highlights)).FontSize(8.4f).FontColor(p.SubInk);
                            }
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });

            // Moves the window forward by the same two used in Take above. Once it passes the end
            // of the list, the loop stops.
            pageStart += 2;
        }
    }

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string familyName)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "結び・ご利用にあたって");
                column.Item().PaddingTop(12).Text("「" + familyName + "」ご家族お一人おひとりの個性を尊重しながら、良い関係を育んでいただく参考としてお使いください。本書の評価はご家族どうしの優劣を示すものではありません。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").SemiBold().FontSize(11f).FontColor(p.Enji);
                // The profile's disclaimer is followed, on a new line, by a fixed notice asking
                // readers not to copy or reprint the document.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Medium, SemiBold and Bold weights are registered under FontName. This gives the SemiBold and
    /// Bold text calls on the pages real font files to use.
    /// </summary>
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];
}
