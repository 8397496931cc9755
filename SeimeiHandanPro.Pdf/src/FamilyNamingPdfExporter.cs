/*
 * Builds a family naming report as a PDF in the requested directory and returns its path, size and
 * counts. Export checks the request, registers the bundled fonts, and builds one shared report
 * context with the profile, trial flag, font, theme and sample banner texts. It then adds pages in
 * a fixed order: cover, ranking, per-member details and closing. The ranking and detail pages use
 * the request's rows in the order given and number them from that order, because this class does
 * no sorting.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// 家族名づけ調和レポートのプレミアムPDF出力。
/// 家族構成・命名候補・候補ランキング・候補ごとのメンバー別相性をページに分けて出力する。
/// </summary>
public sealed class FamilyNamingPdfExporter : IFamilyNamingPdfExporter
{
    /// <summary>
    /// Name under which the bundled font files are registered, which the report context passes on
    /// for the text styles.
    /// </summary>
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;
    /// <summary>
    /// File names looked up in the resources/fonts folder under the application base directory when
    /// the font is registered.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>
    /// Caps how many leading rows get per-member detail blocks, so the detail section stays bounded
    /// when there are many candidates.
    /// </summary>
    private const int MaxDetailCandidates = 8;

    /// <summary>
    /// The checks below run before any directory or file is touched, so a bad request leaves
    /// nothing on disk.
    /// </summary>
    public FamilyNamingPdfResult Export(FamilyNamingPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Surname))
        {
            throw new ArgumentException("Surname is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.Members.Count == 0)
        {
            throw new ArgumentException("At least one family member is required.", nameof(request));
        }

        // The output directory is created if missing, so a fresh path works without the caller
        // preparing it.
        Directory.CreateDirectory(request.OutputDirectory);
        // Registration has to happen before the document is generated, since every page's text
        // style refers to FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A null Profile falls back to the default branding profile; the two literal strings are
        // the sample texts that trial copies carry.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版\u3000SAMPLE",
            "【体験版・SAMPLE】 ");

        var rows = request.Rows;

        // Pages are added in call order; the ranking and detail steps each add no page when there
        // are no rows, so an empty candidate list gives just the cover and the closing page.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.Surname, request.Members, rows.Count);

            AddRankingTable(container, ctx, rows);

            AddDetailPages(container, ctx, request.Surname, rows);

            AddClosingPage(container, ctx, request.Surname);
        });

        // The name combines surname, local time to the second and a fixed suffix, and
        // MakeSafeFileName adapts it for use as a file name, e.g. surname 山田 at 14:05:09 gives
        // 山田_yyyyMMdd_140509_家族名づけ調和レポート.pdf.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.Surname}_{DateTime.Now:yyyyMMdd_HHmmss}_家族名づけ調和レポート.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(path);

        // The size is read from the file just written, so it reports what actually landed on disk.
        var bytes = new FileInfo(path).Length;
        // CreatedAt is taken after writing, so it can be slightly later than the time in the
        // file name and on the cover.
        return new FamilyNamingPdfResult(
            OutputPath: path,
            BytesWritten: bytes,
            MemberCount: request.Members.Count,
            CandidateCount: rows.Count,
            CreatedAt: DateTimeOffset.Now,
            Message: $"家族名づけ調和レポート（{request.Surname}姓・家族{request.Members.Count}名・候補{rows.Count}件）を作成しました。");
    }

    /// <summary>
    /// Lists every family member with their total stroke count and fortune, then explains how the
    /// candidates were scored.
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string surname,
        IReadOnlyList<FamilyNamingMember> members,
        int candidateCount)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族名づけ調和レポート", $"「{surname}」姓の命名候補と、ご家族{members.Count}名との五行・数理の調和を一覧できる資料");

                // The number and total columns have fixed widths; the name column takes the
                // remaining width.
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(30);
                        columns.RelativeColumn();
                        columns.ConstantColumn(90);
                    });

                    table.Header(header =>
                    {
                        foreach (var h in new[] { "No", "お名前", "総格" })
                        {
                            header.Cell().Background(p.Navy).Padding(6).Text(h).FontColor(Colors.White).FontSize(9.5f).SemiBold();
                        }
                    });

                    // Members print in the order given; odd indexes get the washi background, so
                    // the 2nd, 4th and later rows are shaded.
                    for (int i = 0; i < members.Count; i++)
                    {
                        var m = members[i];
                        var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6).Text((i + 1).ToString()).FontSize(10);
                        table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(m.DisplayName).FontSize(11).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text($"{m.Chart.Grids.Total.Strokes}画（{m.Chart.Grids.Total.Fortune}）").FontSize(9.6f);
                    }
                });

                // Candidate and member counts come from the same values that the result message
                // reports.
                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("命名候補 " + candidateCount + " 件それぞれについて、ご家族" + members.Count + "名との相性（既存の1対1相性鑑定と同じ計算）を" +
                          "算出し、平均スコアの高い順にまとめました。どなたかを優先するための資料ではなく、ご家族全体で調和しやすい名前を選ぶ目安としてご活用ください。")
                    .FontSize(9.8f).LineHeight(1.6f);

                // Cover date is the local date at rendering time.
                column.Item().PaddingTop(12)
                    .Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Shows one row per candidate with its position, given-name strokes, overall rating and
    /// average score.
    /// </summary>
    private static void AddRankingTable(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<FamilyNamingCandidateRow> rows)
    {
        // With no rows there is nothing to rank, so the page is skipped entirely rather than
        // printed with an empty table.
        if (rows.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "候補ランキング", "ご家族全員との相性の平均スコアが高い順");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(28);
                        columns.RelativeColumn();
                        columns.ConstantColumn(90);
                        columns.ConstantColumn(70);
                    });

                    table.Header(header =>
                    {
                        foreach (var h in new[] { "順位", "名の画数", "総合評価", "平均スコア" })
                        {
                            header.Cell().Background(p.Navy).Padding(4).Text(h).FontColor(Colors.White).FontSize(8.8f).SemiBold();
                        }
                    });

                    // Rank is the list position plus one, so ties in AverageScore still get
                    // distinct ranks following the input order.
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var r = rows[i];
                        var bg = (i % 2 == 1) ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f).Text((i + 1).ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f).Text(r.GivenStrokesLabel).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f).Text(r.Candidate.Overall.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f)
                            .Text($"{r.AverageScore}点").FontSize(9.2f).SemiBold().FontColor(p.Navy);
                    }
                });
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Prints one block per leading candidate, with that candidate's score and fortune against each
    /// family member.
    /// </summary>
    private static void AddDetailPages(
        IDocumentContainer container,
        PdfReportContext ctx,
        string surname,
        IReadOnlyList<FamilyNamingCandidateRow> rows)
    {
        // Only the first MaxDetailCandidates rows are shown; with 12 rows the subtitle reads
        // 上位8件（全12件中） and the note below is added.
        var shown = rows.Take(MaxDetailCandidates).ToList();
        if (shown.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "候補別　メンバーごとの相性", $"上位{shown.Count}件（全{rows.Count}件中）のメンバー別スコア");

                foreach (var r in shown)
                {
                    // Rank is found from the row's index within the shown list, counting from 1,
                    // matching the numbering on the ranking page.
                    var rank = shown.IndexOf(r) + 1;
                    // ShowEntire keeps a candidate's header and member table together, moving the
                    // whole block to the next page rather than splitting it.
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(7).Row(row =>
                        {
                            row.RelativeItem().Text($"第{rank}位　「{surname}　{r.GivenStrokesLabel}画」").FontSize(10.5f).Bold().FontColor(p.Navy);
                            row.AutoItem().Text($"平均{r.AverageScore}点").FontSize(10.5f).Bold().FontColor(p.Enji);
                        });

                        block.Item().PaddingTop(4).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.RelativeColumn(1.3f);
                                columns.RelativeColumn(1f);
                            });

                            // One table row per entry in MemberScores, in that list's order; no
                            // rows are added if the list is empty.
                            foreach (var cell in r.MemberScores)
                            {
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).Text(cell.MemberName).FontSize(8.6f).SemiBold();
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3)
                                    .Text($"{cell.Score}点（{cell.Fortune}）").FontSize(8.4f).FontColor(p.SubInk);
                            }
                        });
                    });
                }

                // The note appears only when rows were cut off, pointing readers to the full
                // ranking page.
                if (rows.Count > MaxDetailCandidates)
                {
                    column.Item().PaddingTop(10)
                        .Text($"※ 組み合わせが多いため、メンバー別詳細は上位{MaxDetailCandidates}件までを掲載しています。全体の順位は前ページの候補ランキングをご覧ください。")
                        .FontSize(8.4f).FontColor(p.SubInk);
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Ends the report with a closing message and the disclaimer.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string surname)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // A null subtitle is passed because this heading has no descriptive line.
                PdfReportComponents.AddHeading(column, ctx, "結び・ご利用にあたって", null);

                column.Item().PaddingTop(12).Text(
                    $"「{surname}」姓のお子さまの名前が、ご家族の皆さまと調和しやすいものになるよう願っております。" +
                    "本書の評価は優劣を示すものではなく、ご家族で名前を選ぶ際の参考としてご活用ください。")
                    .FontSize(10.5f).LineHeight(1.65f);

                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer comes first, followed on a new line by a fixed line
                // about copying and reprinting.
                column.Item().PaddingTop(4).Text(
                    ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
