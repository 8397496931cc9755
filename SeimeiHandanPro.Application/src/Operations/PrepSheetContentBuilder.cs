/*
 * Turns one appointment and an optional matched customer chart into a PrepSheetAppointmentInput.
 * The appointment's own fields always pass through unchanged. With a match, it adds a status line
 * from BuildStatusLine, a summary of the last session, a shortened practice note and up to three
 * follow-up events.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

public static class PrepSheetContentBuilder
{
    /// <summary>
    /// 当日予約 1 件 + 任意の顧客マッチから、PrepSheet 用の入力レコードを組み立てる。
    /// 顧客が見つからなかった場合は <paramref name="customer"/> に null を渡す。
    /// </summary>
    public static PrepSheetAppointmentInput Build(
        FortuneKit.Application.Practice.AppointmentDto appointment,
        (string customerId, SeimeiChart chart)? customer,
        DateOnly targetDate,
        FortuneKit.Application.Customers.ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        bool isAmbiguousMatch = false)
    {
        // A null customer covers both no match and an ambiguous match, so only isAmbiguousMatch
        // decides whether UnmatchedReason is filled. Every chart-derived field stays null or empty in
        // this case.
        if (customer is null)
        {
            return new PrepSheetAppointmentInput(
                CustomerName: appointment.CustomerName,
                ScheduledAt: appointment.ScheduledAt,
                Theme: appointment.Theme,
                Status: appointment.Status,
                Memo: appointment.Memo,
                Chart: null,
                CurrentStatusLine: null,
                LastReadingSummary: null,
                LastCockpitNoteSummary: null,
                RecentEvents: Array.Empty<SeimeiFollowUpEvent>(),
                UnmatchedReason: isAmbiguousMatch
                    ? "同姓同名の顧客が複数登録されているため、自動での命式突合を見送りました。顧客管理から対象者を確認し、必要であれば手動で鑑定を実行してください。"
                    : null);
        }

        var chart = customer.Value.chart;
        var statusLine = BuildStatusLine(chart);
        // The creation time is converted to local time before it is formatted, so the printed day
        // follows the machine's time zone. The day is then followed by the session theme.
        var previous = lastSession is null ? null
            : $"{lastSession.CreatedAt.ToLocalTime():yyyy/MM/dd} {lastSession.Theme}";
        var practiceNote = lastNote is null ? null
            : Truncate(lastNote.Text, 220);
        // Follow-ups need a birth date. Detection starts the day before targetDate, is passed 6,
        // and only the first three results are kept. Without a birth date, the list is empty.
        var followUps = chart.Input.BirthDate is { } birthDate
            ? SeimeiFollowUpDetector.Detect(customer.Value.customerId, chart.DisplayName, birthDate, targetDate.AddDays(-1), 6).Take(3).ToList()
            : new List<SeimeiFollowUpEvent>();

        return new PrepSheetAppointmentInput(
            CustomerName: appointment.CustomerName,
            ScheduledAt: appointment.ScheduledAt,
            Theme: appointment.Theme,
            Status: appointment.Status,
            Memo: appointment.Memo,
            Chart: chart,
            CurrentStatusLine: statusLine,
            LastReadingSummary: previous,
            LastCockpitNoteSummary: practiceNote,
            RecentEvents: followUps,
            UnmatchedReason: null);
    }

    public static string BuildStatusLine(SeimeiChart chart)
    {
        var grids = chart.Grids;
        var sansai = chart.Sansai;
        return $"人格{grids.Person.Strokes}画（{grids.Person.Fortune}）・総格{grids.Total.Strokes}画（{grids.Total.Fortune}）・" +
               $"三才{sansai.Pattern}（{sansai.Fortune}）・総合{chart.OverallFortune}";
    }

    private static string Truncate(string text, int maxLength)
    {
        var trimmed = text.Trim();
        // Trimming happens first. A 230-character note becomes its first 220 characters plus an
        // ellipsis, 221 characters in all. A note of 220 or fewer characters after trimming is
        // returned whole.
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "…";
    }
}
