/*
 * Builds the follow-up centre PDF: a summary page for the contact window (dates, counts, the
 * customers left out for want of a birth date), then one letter page per customer (greeting,
 * current status, the coming events, closing) and the disclaimer at the end of each letter.
 * The file's size and page count are read back from disk for the result.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// QuestPDF ベースのフォローアップセンター PDF エクスポータ。連絡時期ウィンドウの概要 1 頁と、
/// 対象の顧客ごとにお便りの文案 1 頁を出力する。
/// </summary>
public sealed class FollowUpCenterPdfExporter : IFollowUpCenterPdfExporter
{
    /// <summary>
    /// The family name under which the bundled Mincho files are registered and that the report
    /// context hands to every page.
    /// </summary>
    private const string FontName = "SeimeiMincho";

    /// <summary>
    /// Looked up in resources/fonts under AppContext.BaseDirectory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    /// <summary>
    /// Checks the directory, registers the fonts, builds the summary page and the letter pages,
    /// writes the file, then reads its size and page count back for the result.
    /// </summary>
    public FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request)
    {
        // The check runs before Directory.CreateDirectory, so a blank path throws without touching
        // the disk.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);
        // The font has to be registered before GeneratePdf, or the pages cannot use FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A request without a profile gets the default brand; IsTrial and the two sample strings
        // set the trial marking, and DesignThemeId picks the palette.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Counted once and shared by the summary table, the result and the message, so all three
        // show the same number.
        var eventCount = request.Letters.Sum(l => l.Events.Count);
        // The summary page always comes first, then one page per letter in the order of
        // request.Letters.
        var document = Document.Create(container =>
        {
            AddSummaryPage(container, ctx, request, eventCount);
            foreach (var letter in request.Letters)
                AddLetterPage(container, ctx, letter, request.Disclaimer);
        });

        // The name joins the request's Today as yyyyMMdd with the local clock as HHmmss.
        var fileName = PdfReportComponents.MakeSafeFileName($"フォローアップ_{request.Today:yyyyMMdd}_{DateTime.Now:HHmmss}.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        // Size and page count come from the written file and not from the document model.
        var fileInfo = new FileInfo(filePath);
        // With no letters the PDF holds only the summary page, and the message reports that no one
        // is due in the window.
        return new FollowUpCenterPdfResult(
            filePath,
            fileInfo.Length,
            PdfPageCounter.Count(filePath),
            request.Letters.Count,
            eventCount,
            DateTimeOffset.Now,
            request.Letters.Count == 0
                ? $"{request.Today:yyyy年M月d日}〜{request.ToDate:yyyy年M月d日}にフォロー対象の方はいません（概要の1頁を出力しました）。"
                : $"フォローアップのお便り（{request.Letters.Count}名・予定{eventCount}件）を作成しました。");
    }

    /// <summary>
    /// Puts the window and its length in months in the heading, four counts in a table and then
    /// either the list of customers or a notice that no one is due.
    /// </summary>
    private static void AddSummaryPage(IDocumentContainer container, PdfReportContext ctx, FollowUpCenterPdfRequest request, int eventCount)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "フォローアップセンター",
                    $"{request.Today:yyyy年M月d日}〜{request.ToDate:yyyy年M月d日}（{request.Months}か月）の連絡時期");
                // The label column has a fixed width of 130 and the value column takes the rest of
                // the page.
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(130);
                        c.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "確認した顧客", $"{request.TotalCustomerCount}名");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "フォロー対象", $"{request.Letters.Count}名");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "予定", $"{eventCount}件");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "生年月日未登録", $"{request.SkippedCustomerNames.Count}名");
                });

                // Shown in place of the customer list when there are no letters.
                if (request.Letters.Count == 0)
                {
                    column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                        .Text("この期間にフォローの時期を迎える方はいません。").FontSize(10.5f).LineHeight(1.6f);
                }
                else
                {
                    column.Item().PaddingTop(16).Text("フォロー対象の方").FontSize(11).SemiBold().FontColor(p.Navy);
                    foreach (var letter in request.Letters)
                    {
                        // Each event reads as "M月d日 Title", and the events are joined with "、" on
                        // one line per customer.
                        var dates = string.Join("、", letter.Events.Select(e => $"{e.Date:M月d日} {e.Title}"));
                        column.Item().PaddingTop(4).Text($"・{letter.CustomerName} 様　{dates}").FontSize(9.6f).LineHeight(1.5f);
                    }
                }

                // This section is left out entirely when no customer was skipped.
                if (request.SkippedCustomerNames.Count > 0)
                {
                    column.Item().PaddingTop(16).Text("生年月日が未登録のため対象外の方").FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(string.Join("、", request.SkippedCustomerNames.Select(n => n + " 様")))
                        .FontSize(9.4f).FontColor(p.SubInk).LineHeight(1.5f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out one customer's letter: greeting, current status box, the coming events with
    /// optional details, closing and then the disclaimer.
    /// </summary>
    private static void AddLetterPage(IDocumentContainer container, PdfReportContext ctx, FollowUpLetterInput letter, string disclaimer)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "フォローアップのお便り", $"{letter.CustomerName} 様");
                column.Item().PaddingTop(14).Text(letter.Greeting).FontSize(10.4f).FontColor(p.Ink).LineHeight(1.7f);

                column.Item().PaddingTop(14).Text("いまの状態").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                    .Text(letter.CurrentStatusLine).FontSize(9.8f).LineHeight(1.5f);

                column.Item().PaddingTop(14).Text("これからの節目").FontSize(11).SemiBold().FontColor(p.Navy);
                foreach (var ev in letter.Events)
                {
                    column.Item().PaddingTop(6).Text($"・{ev.Date:yyyy年M月d日}　{ev.Title}").FontSize(10).SemiBold().FontColor(p.Ink);
                    // Events with a blank Detail print only their date and title line.
                    if (!string.IsNullOrWhiteSpace(ev.Detail))
                        column.Item().PaddingTop(2).Text(ev.Detail).FontSize(9.6f).FontColor(p.Ink).LineHeight(1.6f);
                }

                column.Item().PaddingTop(16).Text(letter.Closing).FontSize(10.4f).FontColor(p.Ink).LineHeight(1.7f);
                // The same disclaimer goes on every letter, and none is printed when it is blank.
                if (!string.IsNullOrWhiteSpace(disclaimer))
                {
                    column.Item().PaddingTop(18).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                        .Text(disclaimer).FontSize(8.6f).FontColor(p.SubInk).LineHeight(1.5f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
