/*
 * Writes the bookings for a date window as an .ics file. IcsCalendarBuilder picks the events and
 * formats the calendar text, while this class checks and creates the folder, names and writes the
 * file, and reports the result.
 */
using FortuneKit.Pdf;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// カレンダーアプリへ取り込める .ics 形式の予約エクスポータ。
/// </summary>
public sealed class IcsExporter : IIcsExporter
{
    private const bool IsPremiumBuild = true;

    public IcsExportResult Export(IcsExportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);

        // The reported count is the builder's EventCount, which can differ from Appointments.Count
        // because the builder gets FromDate and Days along with the appointments.
        var build = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);

        // The name carries the window start, its length in days and a full export timestamp.
        var fileName = PdfReportComponents.MakeSafeFileName($"予約カレンダー_{request.FromDate:yyyyMMdd}_{request.Days}日間_{DateTime.Now:yyyyMMdd_HHmmss}.ics");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        // The text is written as UTF-8 without a byte-order mark, and an existing file of the same
        // name is overwritten.
        File.WriteAllText(filePath, build.Content, new System.Text.UTF8Encoding(false));

        var fileInfo = new FileInfo(filePath);
        return new IcsExportResult(
            filePath,
            fileInfo.Length,
            build.EventCount,
            DateTimeOffset.Now,
            $"予約 {build.EventCount} 件をカレンダー形式（.ics）で書き出しました。");
    }
}
