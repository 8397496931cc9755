/*
 * Requests and results of the mail-reading PDF, the plain-text/RTF reading export and the
 * appointment calendar (.ics) export.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>メール鑑定 PDF の結果。</summary>
public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>鑑定文テキストの書き出し形式。</summary>
public enum TextReportFormat
{
    /// <summary>整形テキスト（.txt）。</summary>
    PlainText,

    /// <summary>Word で開けるリッチテキスト（.rtf）。</summary>
    RtfWord,
}

/// <summary>鑑定文のテキスト / RTF 書き出し要求。</summary>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> Lines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile = null);

/// <summary>鑑定文のテキスト / RTF 書き出し結果。</summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>予約のカレンダー（.ics）書き出し要求。<paramref name="FromDate"/> から <paramref name="Days"/> 日間が対象。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

/// <summary>予約のカレンダー（.ics）書き出し結果。</summary>
public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
