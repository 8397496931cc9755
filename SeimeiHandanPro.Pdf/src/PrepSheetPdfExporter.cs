/*
 * Builds one PDF of preparation sheets for a target date and reports what was written. Export
 * checks and creates the output folder, registers the bundled fonts and builds one shared
 * PdfReportContext. It then adds one page per appointment, or a single notice page when there are
 * none. Every page helper uses only that context and the container it appends to. After writing,
 * it reads the file's size and page count back from disk and returns them with a message whose
 * wording follows the same empty-or-not test that chose the pages.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using IOPath = System.IO.Path;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// QuestPDF ベースの鑑定準備シート PDF エクスポータ。対象日の予約を 1 件 1 頁で並べ、
/// 顧客の現在の状態・前回の記録・直近の転機をまとめたシートを作る。
/// 予約が無い日は案内の 1 頁だけを出力する。
/// </summary>
public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// Family name the bundled files are registered under and that the context hands to every page,
    /// so both uses must stay in step.
    /// </summary>
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;

    /// <summary>
    /// Looked up under resources/fonts beside the application's base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    };

    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // Whitespace-only paths are rejected too, before any folder or file is touched.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        // CreateDirectory does nothing when the folder already exists, so repeated exports into
        // the same folder work.
        Directory.CreateDirectory(request.OutputDirectory);
        // Registration has to happen before GeneratePdf, because every page renders its text with
        // FontName.
        PdfFonts.EnsureRegistered(FontName, IOPath.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null profile falls back to the default branding, and the theme id is resolved once
        // here and read by every page through ctx.Palette.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialWatermark: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        var document = Document.Create(container =>
        {
            // Pages follow the order of request.Appointments, and nothing here sorts them.
            if (request.Appointments.Count == 0)
            {
                AddEmptyPage(container, ctx, request.TargetDate);
            }
            else
            {
                foreach (var entry in request.Appointments)
                    AddAppointmentPage(container, ctx, request.TargetDate, entry);
            }
        });

        // The local time of export (HHmmss) is appended to the target date so repeated exports for
        // the same day get different names, unless two run within the same second.
        var fileName = PdfReportComponents.MakeSafeFileName($"鑑定準備シート_{request.TargetDate:yyyyMMdd}_{DateTime.Now:HHmmss}.pdf");
        var filePath = IOPath.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        var fileInfo = new FileInfo(filePath);
        // The count is read from the written file because a long memo or event list can flow onto
        // extra pages, so it can exceed the number of appointments.
        var pageCount = PdfPageCounter.Count(filePath);
        return new PrepSheetPdfResult(
            filePath,
            fileInfo.Length,
            pageCount,
            DateTimeOffset.Now,
            request.Appointments.Count == 0
                ? $"{request.TargetDate:yyyy年M月d日}の鑑定予定はありません（案内の1頁を出力しました）。"
                : $"{request.TargetDate:yyyy年M月d日}の鑑定準備シート（{request.Appointments.Count}件）を作成しました。");
    }

    /// <summary>
    /// Uses the same heading and footer helpers as appointment pages, so an empty day still looks
    /// like the other sheets.
    /// </summary>
    private static void AddEmptyPage(IDocumentContainer container, PdfReportContext ctx, DateOnly targetDate)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート", $"{targetDate:yyyy年M月d日} の鑑定予定");
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                    .Text($"{targetDate:yyyy年M月d日}の鑑定予定はありません。").FontSize(11).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Always draws the booking table, then either a notice for an unmatched customer or the three
    /// sections on state, previous records and turning points.
    /// </summary>
    private static void AddAppointmentPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        DateOnly targetDate,
        PrepSheetAppointmentInput appointment)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The date comes from targetDate, but the time comes from ScheduledAt converted to
                // the machine's local time zone.
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート", $"{targetDate:yyyy年M月d日}　{appointment.ScheduledAt.LocalDateTime:HH:mm}〜");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Fixed 110-point label column, and the value column takes the remaining
                        // width.
                        c.ConstantColumn(110);
                        c.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", appointment.CustomerName + " 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "テーマ", appointment.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "予約状況", appointment.Status);
                    // The memo row is left out entirely when the memo is null, empty or
                    // whitespace.
                    if (!string.IsNullOrWhiteSpace(appointment.Memo))
                        PdfReportComponents.AddKeyValueRow(table, ctx, "予約メモ", appointment.Memo);
                });

                if (appointment.Chart is null)
                {
                    // 未登録の方は命式・鑑定の有無を確認できないため、その案内に置き換える。
                    column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                        .Text(appointment.UnmatchedReason ?? "この方は顧客管理に未登録のため、命式・鑑定履歴は表示できません。当日は鑑定入力画面から鑑定を実行してください。")
                        .FontSize(9.8f).LineHeight(1.6f);
                    // This return leaves only the Column lambda, so the footer below is still
                    // added to the page.
                    return;
                }

                column.Item().PaddingTop(16).Text("いまの状態").FontSize(11).SemiBold().FontColor(p.Navy);
                // A null status line still draws the box, left empty, rather than dropping the
                // section.
                column.Item().PaddingTop(6).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                    .Text(appointment.CurrentStatusLine ?? "").FontSize(9.8f);

                // The section heading appears only if at least one summary exists, and each of the
                // two lines is then shown on its own test.
                if (appointment.LastReadingSummary is not null || appointment.LastCockpitNoteSummary is not null)
                {
                    column.Item().PaddingTop(14).Text("前回の記録").FontSize(11).SemiBold().FontColor(p.Navy);
                    if (appointment.LastReadingSummary is not null)
                        column.Item().PaddingTop(4).Text("前回鑑定：" + appointment.LastReadingSummary).FontSize(9.4f);
                    if (appointment.LastCockpitNoteSummary is not null)
                        column.Item().PaddingTop(4).Text("前回メモ：" + appointment.LastCockpitNoteSummary).FontSize(9.4f).LineHeight(1.5f);
                }

                column.Item().PaddingTop(14).Text("直近の転機").FontSize(11).SemiBold().FontColor(p.Navy);
                // An empty event list gets a muted notice, so the heading never stands alone.
                if (appointment.RecentEvents.Count == 0)
                {
                    column.Item().PaddingTop(4).Text("この方の直近の転機（誕生日）は見つかりませんでした。").FontSize(9.4f).FontColor(p.SubInk);
                }
                else
                {
                    foreach (var ev in appointment.RecentEvents)
                        column.Item().PaddingTop(4).Text($"・{ev.Date:yyyy年M月d日}　{ev.Title}").FontSize(9.4f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
