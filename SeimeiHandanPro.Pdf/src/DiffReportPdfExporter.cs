/*
 * Validates a rename-comparison request, registers the bundled fonts, builds a three-page QuestPDF
 * document and writes it to disk under a timestamped name. Export is the only entry point. It
 * builds one PdfReportContext holding the profile, trial flag, font, theme and two fixed labels,
 * and the cover, grid and closing page builders all share it so every page is styled alike. Pages
 * appear in the order they are added inside Document.Create. After generation, the file is
 * measured on disk and its path, size and time are returned.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Pdf;

public sealed class DiffReportPdfExporter : IDiffReportPdfExporter
{
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;

    /// <summary>
    /// All checks run before any disk or font work, so a bad request throws ArgumentException
    /// without creating the folder or a file.
    /// </summary>
    public DiffReportPdfResult Export(DiffReportPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }
        if (request.Diff is null)
        {
            throw new ArgumentException("Diff is required.", nameof(request));
        }
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing if the folder already exists, so repeated exports into one
        // folder are fine.
        Directory.CreateDirectory(request.OutputDirectory);

        PdfFonts.EnsureRegistered(
            FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // A null Profile falls back to the default branding profile, so later code reading
        // ctx.Profile never sees null.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版\u3000SAMPLE",
            "【体験版・SAMPLE】 ");

        var diff = request.Diff;
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            NameDiffPdfSections.AddGridDiffPage(
                container, ctx, diff, "現在の登録名", "提案候補（1位）");
            AddClosingPage(container, ctx, request);
        });

        // The timestamp is local time to the second, so two exports for the same customer in the
        // same second produce the same path. For example, both runs at 14:05:09 give a name
        // containing _140509_. MakeSafeFileName is applied to the whole name, including the
        // customer name.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_差分レポート.pdf");
        var fullPath = Path.Combine(request.OutputDirectory, fileName);

        document.GeneratePdf(fullPath);

        var size = new FileInfo(fullPath).Length;
        return new DiffReportPdfResult(
            fullPath, size, DateTimeOffset.Now,
            $"差分レポート（{request.CustomerName} 様）を作成しました。");
    }

    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    /// <summary>
    /// Builds the summary page: a key/value table with a fixed 130-point label column and the rest
    /// of the width for values, then a bordered note. The Diff null check in Export is what makes
    /// the null-forgiving operator here hold.
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        DiffReportPdfRequest request)
    {
        var p = ctx.Palette;
        var diff = request.Diff!;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column, ctx, "リピーター差分レポート",
                    "現在の登録名と、命名サポートが提案する上位候補との比較");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(130);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(
                        table, ctx, "基準日",
                        $"{request.ReferenceDate:yyyy年M月d日}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "現在の登録名", diff.Before.DisplayName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "提案候補（1位）", diff.After.DisplayName);
                    PdfReportComponents.AddKeyValueRow(
                        table, ctx, "総合判定の変化",
                        $"{diff.Before.OverallFortune} → {diff.After.OverallFortune}"
                        + $"（{diff.OverallDirection}）");
                });

                // HasSavedHistory chooses the note. One version says the report draws on stored
                // name history; the other says no history is kept, so the current registered name
                // is compared with the top rename candidate instead.
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line)
                    .Padding(12)
                    .Text(request.HasSavedHistory
                        ? "本レポートは、これまでの鑑定でお預かりした登録名の変遷をもとに作成しています。"
                        : "本アプリは鑑定のたびに氏名の履歴を保存する仕組みを持たないため、"
                          + "複数時点の登録名の比較はできません。代わりに、現在の登録名（顧客台帳の氏名）と、"
                          + "命名サポート機能が算出した改名候補の1位を比較しています。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds the last page: a usage note naming the customer, then the profile's disclaimer
    /// followed by one fixed line after a newline.
    /// </summary>
    private static void AddClosingPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        DiffReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって");
                column.Item().PaddingTop(12)
                    .Text($"{request.CustomerName} 様の現在の登録名と提案候補の違いを、"
                          + "既存の判定基準のみで機械的に比較したものです。"
                          + "次回の鑑定・ご相談の話題の目印としてご活用ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4)
                    .Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
