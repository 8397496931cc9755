/*
 * Turns a list of appointments into iCalendar text. Build keeps the appointments whose local date
 * falls in a half-open window of days, sorts them by start time, and writes one VEVENT for each
 * between the calendar header and footer. Every line goes through Line so it ends in CRLF, and
 * free text goes through EscapeIcsText before it is written.
 */
using FortuneKit.Application.Practice;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 鑑定予約を iCalendar（.ics）形式に変換するビルダー（旧 <c>buildIcsCalendar_</c> 相当）。
/// <para>
/// アプリ側は「月カレンダーから .ics ダウンロード → OS 標準カレンダーへの取り込み」までを受け持つ。
/// </para>
/// </summary>
public static class IcsCalendarBuilder
{
    private const string ProductId = "-//DaltaRio//SeimeiHandanPro//JA";
    private const int DefaultDurationMinutes = 60;

    public sealed record BuildResult(string Content, int EventCount);

    /// <summary>指定期間の予約を VEVENT 化する。</summary>
    public static BuildResult Build(IReadOnlyList<AppointmentDto> appointments, DateOnly fromDate, int days)
    {
        // A negative day count is clamped to zero, which makes the window empty; with days 7 the
        // window runs from fromDate up to but not including fromDate plus 7.
        var toDateExclusive = fromDate.AddDays(Math.Max(days, 0));
        var inRange = appointments
            .Where(a =>
            {
                // The offset is converted to this machine's local time before the date is taken.
                var d = DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime);
                return d >= fromDate && d < toDateExclusive;
            })
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var sb = new System.Text.StringBuilder();
        Line(sb, "BEGIN:VCALENDAR");
        Line(sb, "VERSION:2.0");
        Line(sb, $"PRODID:{ProductId}");
        Line(sb, "CALSCALE:GREGORIAN");
        foreach (var appt in inRange)
        {
            Line(sb, "BEGIN:VEVENT");
            // EscapeIcsText doubles backslashes first so the escapes it adds are not doubled
            // again, and it replaces CRLF before LF so a Windows line break becomes a single \n.
            Line(sb, $"UID:{EscapeIcsText(appt.AppointmentId)}@seimeihandanpro");
            // DTSTAMP is the build time, so two exports of the same data differ on this line.
            Line(sb, $"DTSTAMP:{DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}");
            Line(sb, $"DTSTART:{FormatLocal(appt.ScheduledAt)}");
            Line(sb, $"DTEND:{FormatLocal(appt.ScheduledAt.AddMinutes(DefaultDurationMinutes))}");
            // Trim removes the joining space when either the name or the theme is empty.
            Line(sb, $"SUMMARY:{EscapeIcsText((appt.CustomerName + " " + appt.Theme).Trim())}");
            if (!string.IsNullOrWhiteSpace(appt.Memo))
            {
                Line(sb, $"DESCRIPTION:{EscapeIcsText(appt.Memo)}");
            }
            Line(sb, "END:VEVENT");
        }
        Line(sb, "END:VCALENDAR");
        return new BuildResult(sb.ToString(), inRange.Count);
    }

    private static void Line(System.Text.StringBuilder sb, string text) => sb.Append(text).Append("\r\n");

    /// <summary>
    /// DateTimeOffset をこの端末のローカル時刻に直し、TZ オフセットなしの ICS 日時表記に整形する。
    /// </summary>
    private static string FormatLocal(DateTimeOffset dt)
        => dt.LocalDateTime.ToString("yyyyMMdd'T'HHmmss", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>RFC5545 に従い、改行・カンマ・セミコロン・バックスラッシュをエスケープする。</summary>
    public static string EscapeIcsText(string text)
        => text
            .Replace("\\", "\\\\")
            .Replace(";", "\\;")
            .Replace(",", "\\,")
            .Replace("\r\n", "\\n")
            .Replace("\n", "\\n");
}
