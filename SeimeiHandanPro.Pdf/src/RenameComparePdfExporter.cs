/*
 * Turns a rename comparison request into one PDF on disk and reports its path and size. Export
 * validates the request, ensures the output folder and bundled fonts exist, and builds a
 * PdfReportContext. It then lays out four pages in a fixed order: a cover, the grid and alert
 * pages from NameDiffPdfSections, and a closing disclaimer. The single context carries profile,
 * trial settings, font and theme to every page, so all pages share them.
 */
using FortuneKit.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;
using QuestPDF.Fluent;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Pdf;

/// <summary>現在の氏名と改名候補の比較（<see cref="NameDiffResult"/>）をPDF 1ファイルにするエクスポーター。</summary>
public sealed class RenameComparePdfExporter : IRenameComparePdfExporter
{
    private const string FontName = "SeimeiMincho";
    /// <summary>
    /// These file names are looked up under resources/fonts beside the application and registered
    /// together under the single family name FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];
    private const bool IsPremiumBuild = true;

    /// <inheritdoc />
    public RenameComparePdfResult Export(RenameComparePdfRequest request)
    {
        // Both checks run before anything touches the file system, so a rejected request creates
        // no folder; each throws ArgumentException naming the request parameter.
        if (request.Diff is null)
        {
            throw new ArgumentException("Diff is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists, and it creates any missing
        // parent folders.
        Directory.CreateDirectory(request.OutputDirectory);
        // Fonts are registered before the document is built, since every page uses FontName
        // through the context.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A null profile falls back to the default branding profile; the trial label and file tag
        // are passed to the context and are not applied here.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialWatermark: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        var diff = request.Diff;

        // The pages are added in the order they appear in the file: cover, grid changes, alert
        // changes, closing.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, diff);
            NameDiffPdfSections.AddGridDiffPage(container, ctx, diff, "現在の氏名", "改名候補");
            NameDiffPdfSections.AddAlertDiffPage(container, ctx, diff);
            AddClosingPage(container, ctx, diff);
        });

        // The name combines the current display name with a local timestamp to the second, so two
        // exports of the same name within one second resolve to the same path.
        var fileName = PdfReportComponents.MakeSafeFileName($"{diff.Before.DisplayName}_{DateTime.Now:yyyyMMdd_HHmmss}_改名比較レポート.pdf");
        var pdfPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(pdfPath);

        // The size is read from disk after generation, so it reflects the file actually written.
        var fileInfo = new FileInfo(pdfPath);
        // DateTimeOffset.Now is read separately from the timestamp in the file name, so the two
        // can differ slightly.
        return new RenameComparePdfResult(
            pdfPath,
            fileInfo.Length,
            DateTimeOffset.Now,
            $"改名比較レポート（{diff.Before.DisplayName} → {diff.After.DisplayName}）を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, NameDiffResult diff)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "改名比較レポート", "現在の氏名と改名候補を、五格・三才・陰陽・凶数アラートで突き合わせる資料");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "現在の氏名", diff.Before.DisplayName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "改名候補", diff.After.DisplayName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "総合判定の変化", $"{diff.Before.OverallFortune} → {diff.After.OverallFortune}（{diff.OverallDirection}）");
                    // The creation date is the local date at the time the document is built.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text("本書は、現在の氏名と改名候補それぞれの鑑定結果（既に確定した五格・三才・陰陽・81数理の判定）を並べて比較するための資料です。どちらが優れているかを断定するものではなく、変更で何が変わるかを整理してご検討いただくための資料です。").FontSize(9.8f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, NameDiffResult diff)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって", null);

                column.Item().PaddingTop(12).Text($"「{diff.Before.DisplayName}」から「{diff.After.DisplayName}」への変更に伴う画数・吉凶の変化を、" +
                    $"既存の判定基準のみで機械的に比較したものです。改名・改姓は戸籍・各種手続き等の実務的な負担も伴うため、" +
                    $"最終的なご判断は他の要素も含めて総合的にご検討ください。").FontSize(10.5f).LineHeight(1.65f);

                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer is printed first, and a fixed line about reproduction
                // is appended after a newline.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
