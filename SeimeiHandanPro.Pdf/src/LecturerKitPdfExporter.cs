/*
 * Builds a lecturer kit PDF from one request and returns facts about the written file. Export
 * checks the output directory, registers the bundled fonts, resolves a theme, and packs branding,
 * trial settings, font and theme into one context that every page builder uses. Pages are added in
 * a fixed order: cover, the worksheet with masked conclusions, the same worksheet with answers,
 * quiz pages of four questions each, and a Q&A page. The quiz and Q&A pages are left out entirely
 * when their lists are empty. File size and page count are read back from the finished file.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

public sealed class LecturerKitPdfExporter : ILecturerKitPdfExporter
{
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;

    /// <summary>
    /// These files are registered under the single family name FontName, from a resources/fonts
    /// folder under the application's base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        // The check runs before any folder, font or file is touched, so a blank directory fails
        // without side effects.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory also accepts an existing folder, so repeated exports to the same place
        // need no extra check.
        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        var theme = SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId);
        // A null profile falls back to the default branding. The trial flag and both trial strings
        // travel in the context so the shared page helpers can watermark and prefix trial output.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            theme,
            TrialWatermark: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        // This is counted from the request, not from what is drawn, so it counts every masked step
        // even though the answer pages show their results.
        var maskedCount = request.Steps.Count(s => s.IsMasked);

        // The worksheet is built twice from the same step list, so the student sheet and the
        // answer key always have the same steps in the same order.
        var doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddWorksheetPage(container, ctx, request.Steps, showAnswers: false);
            AddWorksheetPage(container, ctx, request.Steps, showAnswers: true);
            AddQuizPages(container, ctx, request.Quiz);
            AddFaqPage(container, ctx, request.Faq);
        });

        // Any level other than Intermediate is labelled as beginner, both in the file name and in
        // the result message.
        var levelLabel = request.Level == LecturerKitLevel.Intermediate ? "中級" : "初級";
        // The timestamp goes down to the second, so two exports of the same level within one
        // second get the same path. MakeSafeFileName is applied to the whole name.
        var outputPath = Path.Combine(
            request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName($"講師キット_{levelLabel}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));
        doc.GeneratePdf(outputPath);

        // Size and page count are measured on the written file rather than worked out from the
        // document model.
        var fileSize = new FileInfo(outputPath).Length;
        return new LecturerKitPdfResult(
            OutputPath: outputPath,
            BytesWritten: fileSize,
            PageCount: PdfPageCounter.Count(outputPath),
            MaskedCellCount: maskedCount,
            CreatedAt: DateTimeOffset.Now,
            Message: $"講師キット（{request.MaterialLabel}・{levelLabel}）を作成しました。");
    }

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request)
    {
        var p = ctx.Palette;
        // This uses the same rule as the file-name label, with a longer description; only
        // Intermediate differs.
        var levelLabel = request.Level == LecturerKitLevel.Intermediate
            ? "中級（五格すべて＋三才まで）"
            : "初級（画数と人格）";

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, request.MaterialLabel, "姓名判断の計算の仕組みを学ぶ穴埋めワークシート＋解答＋練習問題");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // The label column is fixed at 120 points, and the value column takes the
                        // remaining width.
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "教材例の氏名", request.SampleName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "レベル", levelLabel);
                    // Both counts come from the request lists, so an empty quiz still shows "0"
                    // here even though no quiz pages follow.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "手順数", $"{request.Steps.Count} 手順");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "練習問題", $"{request.Quiz.Count} 問");
                    // This date is read separately from Export's file-name timestamp, so the two
                    // can differ when generation crosses midnight.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(20).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                    .Text("本教材は、実際の計算結果（画数・五格・三才等）をもとに、計算の根拠（ルール）と導出（実際の式）を示し、結論部分を空欄にしたワークシートです。講座・体験会などで、受講者が自分で結論を導く練習にご活用ください。")
                    .FontSize(9.8f)
                    .LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddWorksheetPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<LecturerKitStepDto> steps,
        bool showAnswers)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    showAnswers ? "解答（講師用）" : "穴埋めワークシート（受講者配布用）",
                    showAnswers ? "結論欄も表示した講師用の解答ページ" : "「結論」欄が空欄のワークシート。根拠・導出は記載済み");

                foreach (var step in steps)
                {
                    // ShowEntire keeps each step's title, rule, derivation and conclusion together
                    // on one page instead of splitting them.
                    column.Item().PaddingTop(14).ShowEntire().Column(block =>
                    {
                        block.Item()
                            .Background(p.Washi)
                            .Border(0.8f)
                            .BorderColor(p.Line)
                            .Padding(8)
                            .Text("手順" + step.No + "　" + step.Title)
                            .FontSize(11)
                            .Bold()
                            .FontColor(p.Navy);

                        block.Item().PaddingTop(5).Text("根拠：" + step.Rule)
                            .FontSize(9)
                            .FontColor(p.SubInk)
                            .LineHeight(1.55f);

                        block.Item().PaddingTop(4).Text("導出：\n" + step.Derivation)
                            .FontSize(9)
                            .LineHeight(1.55f);

                        // A conclusion is blanked only for a masked step on the student pass;
                        // unmasked steps show their result on both pages. The border color follows
                        // the same condition: the line color for a blank, Enji for a shown
                        // conclusion.
                        block.Item().PaddingTop(4).Border(1).BorderColor(step.IsMasked && !showAnswers ? p.Line : p.Enji)
                            .Padding(6)
                            .Text(step.IsMasked && !showAnswers
                                ? "結論：（　　　　　　　　　　　　　　　　　　　　）"
                                : "結論：" + step.Result)
                            .FontSize(9.6f)
                            .SemiBold();
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddQuizPages(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<LecturerKitQuizDto> quiz)
    {
        if (quiz.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        // Example: 10 questions give pages starting at 0, 4 and 8 with 4, 4 and 2 items, headed
        // 1〜4, 5〜8 and 9〜10.
        const int pageSize = 4;
        for (var pageStart = 0; pageStart < quiz.Count; pageStart += pageSize)
        {
            var pageItems = quiz.Skip(pageStart).Take(pageSize).ToList();
            // The for-loop variable is shared across iterations, so the lambda takes a
            // per-iteration copy. Each page then keeps its own range, even if the lambda runs
            // after the loop has moved on.
            var pageNo = pageStart;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "練習問題（4択）", $"全{quiz.Count}問のうち{pageNo + 1}〜{pageNo + pageItems.Count}問目・解説付き");

                    foreach (var q in pageItems)
                    {
                        column.Item().PaddingTop(12).ShowEntire().Column(block =>
                        {
                            block.Item().Text("問" + q.No + "　" + q.Question)
                                .FontSize(10.5f)
                                .SemiBold()
                                .FontColor(p.Navy);
                            foreach (var c in q.Choices)
                            {
                                // The correct choice is marked both in text and in color, so the
                                // quiz pages double as their own answer key.
                                block.Item().PaddingTop(2).Text("　" + c.Label + "　" + c.Text + (c.IsCorrect ? "（正解）" : ""))
                                    .FontSize(9.4f)
                                    .FontColor(c.IsCorrect ? p.Enji : p.Ink);
                            }

                            // Each explanation follows its choices inside the same ShowEntire
                            // block, so a question is never split from its explanation.
                            block.Item().PaddingTop(3).Text("解説：" + q.Explanation)
                                .FontSize(8.6f)
                                .FontColor(p.SubInk)
                                .LineHeight(1.5f);
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddFaqPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<LecturerKitFaqDto> faq)
    {
        if (faq.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "Q&A付録", "よくある質問（学習・計算の根拠画面と同じ内容）");
                foreach (var item in faq)
                {
                    // Q&A items have no ShowEntire, so a question and its answer can fall on
                    // different pages.
                    column.Item().PaddingTop(10).Text("Q. " + item.Question)
                        .FontSize(10)
                        .SemiBold()
                        .FontColor(p.Navy);
                    column.Item().PaddingTop(2).Text("A. " + item.Answer)
                        .FontSize(9.4f)
                        .LineHeight(1.55f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
