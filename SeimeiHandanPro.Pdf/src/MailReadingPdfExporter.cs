/*
 * Validates a mail-reading reply request, registers the bundled fonts and lays out a PDF with a
 * heading, greeting, reading body, closing and a smaller disclaimer, then writes it to a
 * timestamped file in the requested folder. Profile, trial flag, font, theme and the two trial
 * labels travel in one report context that the page setup, heading and footer helpers all read.
 * After writing, the file on disk is measured for byte size and page count, and these return with
 * the path and a status message.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// メール鑑定の返信文を、顧客名と作成日時入りのファイル名で PDF に書き出す。
/// </summary>
public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    private const string FontName = "SeimeiMincho";

    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    private const bool IsPremiumBuild = true;

    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        // Both checks run before any folder or font work, so a rejected request leaves nothing on
        // disk; whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("CustomerName is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);

        var fontsDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Fonts are resolved beside the running executable, so the listed font files must sit in
        // resources/fonts there.
        PdfFonts.EnsureRegistered(
            FontName,
            fontsDirectory,
            BundledFontFiles);

        var theme = ReportDesignThemes.Resolve(null);
        // A null Profile falls back to the default branding profile.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            theme,
            "体験版\u3000SAMPLE",
            "【体験版・SAMPLE】 ");

        var palette = ctx.Palette;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);

                // The column flows onto further pages when the reply is long, which is why pages
                // are counted afterwards rather than assumed.
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "メール鑑定",
                        $"「{request.CategoryLabel}」のご依頼へのご回答（{request.CustomerName} 様）");

                    column.Item().PaddingTop(12).Text(request.Greeting)
                        .FontSize(10.2f).LineHeight(1.75f);

                    column.Item().PaddingTop(14).Text(request.DraftBody)
                        .FontSize(10.2f).LineHeight(1.78f).FontColor(palette.Ink);

                    column.Item().PaddingTop(14).Text(request.Closing)
                        .FontSize(10.2f).LineHeight(1.75f);

                    column.Item().PaddingTop(16).Text(request.Disclaimer)
                        .FontSize(8.4f).FontColor(palette.SubInk).LineHeight(1.5f);
                });

                PdfReportComponents.AddFooter(page, ctx);
            });
        });

        // The timestamp has one-second precision, so two exports for the same customer within one
        // second yield the same file name.
        var safeName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_メール鑑定.pdf");
        var filePath = Path.Combine(request.OutputDirectory, safeName);

        document.GeneratePdf(filePath);
        var fi = new FileInfo(filePath);
        var pageCount = PdfPageCounter.Count(filePath);

        // The reported length counts characters of DraftBody only, not the greeting, closing or
        // disclaimer.
        return new MailReadingPdfResult(
            filePath,
            fi.Length,
            pageCount,
            request.DraftBody.Length,
            DateTimeOffset.Now,
            $"メール鑑定（{request.CustomerName} 様・{request.CategoryLabel}）を作成しました。");
    }
}
