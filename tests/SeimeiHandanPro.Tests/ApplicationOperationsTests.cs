/*
 * Tests the application-level builders that work on charts from a real SeimeiCalculationEngine
 * under the Kumazaki profile. They cover an iCalendar export of appointments, a preparation sheet
 * for one appointment, birthday follow-up detection, a family naming harmony table and the premium
 * batch planner. The expected values come from that engine's output, not from fixed fixtures. Each
 * test builds its own inputs and shares only the engine instance.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Tests;

public class ApplicationOperationsTests
{
    /// <summary>
    /// Its key SEIMEI_KUMAZAKI is the same key recorded on the reading session in the prep sheet
    /// test.
    /// </summary>
    private static readonly CalculationProfile Kumazaki = new("SEIMEI_KUMAZAKI", "熊崎式（標準）");
    private readonly SeimeiCalculationEngine _engine = new();

    /// <summary>
    /// Only surname, given name, an optional birth date and male gender are filled; the two empty
    /// positional arguments are passed as they stand.
    /// </summary>
    private SeimeiChart Chart(string surname, string given, DateOnly? birth = null) =>
        _engine.Calculate(new NameProfile(surname, given, "", "", birth, Gender.Male), Kumazaki);

    /// <summary>
    /// Every appointment has a fee of 5000 and the same two category strings. new
    /// DateTimeOffset(local) takes the machine's local offset, so the ICS checks below compare
    /// local wall-clock times.
    /// </summary>
    private static AppointmentDto Appointment(string id, string name, DateTime local, string memo = "") =>
        new(id, name, new DateTimeOffset(local), 5000, "総合", "予約", memo);

    [Fact]
    public void Ics_calendar_holds_the_appointments_inside_the_window_in_time_order()
    {
        // The window is seven days from 1 July. The 2 July and 3 July appointments are kept, and
        // the 8 July one falls outside, as the check on 田中 confirms.
        var from = new DateOnly(2026, 7, 1);
        var result = IcsCalendarBuilder.Build(
        [
            Appointment("b", "鈴木 花子", new DateTime(2026, 7, 3, 14, 0, 0), "初回, 紹介"),
            Appointment("a", "佐藤 太郎", new DateTime(2026, 7, 2, 10, 0, 0)),
            Appointment("c", "田中 一郎", new DateTime(2026, 7, 8, 10, 0, 0)),
        ], from, 7);

        Assert.Equal(2, result.EventCount);
        Assert.StartsWith("BEGIN:VCALENDAR\r\n", result.Content);
        // The input lists b before a, so UID:a appearing first shows that events are sorted by
        // start time, not kept in input order.
        Assert.True(result.Content.IndexOf("UID:a@", StringComparison.Ordinal) < result.Content.IndexOf("UID:b@", StringComparison.Ordinal));
        // Each event lasts one hour, 10:00 to 11:00, and its summary is the name and the category
        // joined by a space.
        Assert.Contains("DTSTART:20260702T100000\r\nDTEND:20260702T110000\r\nSUMMARY:佐藤 太郎 総合\r\n", result.Content);
        // The comma in the memo is escaped with a backslash, as iCalendar text values require.
        Assert.Contains("DESCRIPTION:初回\\, 紹介\r\n", result.Content);
        Assert.DoesNotContain("田中", result.Content);
    }

    [Fact]
    public void Prep_sheet_content_joins_the_appointment_with_the_matched_customer()
    {
        var target = new DateOnly(2026, 7, 1);
        // Target 1 July 2026 and birth 20 July 1985 put the 41st birthday (2026 − 1985) on 20 July
        // 2026, which is the only recent event expected.
        var chart = Chart("佐藤", "太郎", new DateOnly(1985, 7, 20));
        var appointment = Appointment("a1", "佐藤 太郎", new DateTime(2026, 7, 1, 10, 0, 0), "再訪");
        var session = new ReadingSessionDto("s1", "c1", "SEIMEI_KUMAZAKI", "仕事運", new DateTimeOffset(2026, 3, 10, 12, 0, 0, TimeSpan.Zero));
        // A 230-character note comes back as a 221-character summary, so long notes are shortened.
        var note = new CockpitNoteEntry(DateTimeOffset.Now, "総合", 60, new string('あ', 230));

        var input = PrepSheetContentBuilder.Build(appointment, ("佐藤 太郎", chart), target, session, note);

        Assert.Equal(PrepSheetContentBuilder.BuildStatusLine(chart), input.CurrentStatusLine);
        Assert.EndsWith(" 仕事運", input.LastReadingSummary);
        Assert.Equal(221, input.LastCockpitNoteSummary!.Length);
        var birthday = Assert.Single(input.RecentEvents!);
        Assert.Equal("41歳の誕生日", birthday.Title);
        Assert.Null(input.UnmatchedReason);

        // With no matched customer and the ambiguous flag set, the sheet has no chart, an empty
        // event list and a reason that mentions a same-name clash.
        var ambiguous = PrepSheetContentBuilder.Build(appointment, null, target, null, null, isAmbiguousMatch: true);
        Assert.Null(ambiguous.Chart);
        Assert.Empty(ambiguous.RecentEvents!);
        Assert.Contains("同姓同名", ambiguous.UnmatchedReason);
    }

    [Fact]
    public void Follow_up_detection_keeps_birthdays_inside_the_window_ordered_by_date()
    {
        // In a two-month window from 1 July, c2 (10 July) comes before c1 (20 August), and c3 (1
        // December) is out. c4, whose birthday is 1 July itself, is also absent from the result.
        var today = new DateOnly(2026, 7, 1);
        var events = SeimeiFollowUpDetector.DetectAll(
        [
            ("c1", "鈴木 花子", new DateOnly(1990, 8, 20)),
            ("c2", "佐藤 太郎", new DateOnly(1985, 7, 10)),
            ("c3", "田中 一郎", new DateOnly(1970, 12, 1)),
            ("c4", "山田 次郎", new DateOnly(2000, 7, 1)),
        ], today, 2);

        Assert.Equal(["c2", "c1"], events.Select(e => e.CustomerId));
        Assert.Equal(new DateOnly(2026, 7, 10), events[0].Date);
        // The 2026 birthday of someone born in 1985 is the 41st.
        Assert.Equal("41歳の誕生日", events[0].Title);
        Assert.Equal(SeimeiFollowUpKinds.Birthday, events[0].Kind);
    }

    [Fact]
    public void Family_naming_harmony_scores_each_candidate_against_every_member()
    {
        var surname = new NameProfile("佐藤", "", "", "", null, Gender.Unspecified);
        // Asks for two-character given names for surname 佐藤 alone, at most five.
        var candidates = _engine.SuggestGivenNames(surname, Kumazaki, new NamingRequest(2, MaxResults: 5));
        FamilyNamingMember[] members = [new("父", Chart("佐藤", "太郎")), new("母", Chart("佐藤", "花子"))];

        var rows = FamilyNamingHarmonyBuilder.Build(_engine, surname, Kumazaki, candidates, members);

        Assert.Equal(candidates.Count, rows.Count);
        Assert.All(rows, r => Assert.Equal(["父", "母"], r.MemberScores.Select(c => c.MemberName)));
        Assert.All(rows, r => Assert.Equal(string.Join("-", r.Candidate.GivenStrokes), r.GivenStrokesLabel));
        // Rows come back sorted by average score, highest first.
        Assert.Equal(rows.Select(r => r.AverageScore).OrderByDescending(s => s), rows.Select(r => r.AverageScore));
        var first = rows[0];
        // The average is the rounded mean of the member scores. Math.Round rounds halves to even,
        // so a mean of 76.5 gives 76 and 75.5 gives 76.
        Assert.Equal((int)Math.Round(first.MemberScores.Average(c => c.Score)), first.AverageScore);
    }

    [Fact]
    public void Premium_batch_plan_parses_kinds_and_selects_targets()
    {
        // Japanese and English kind names with surrounding spaces are accepted. The unknown token
        // and the repeated diff are dropped, and first-seen order is kept.
        Assert.Equal([PremiumBatchKind.Diff, PremiumBatchKind.Standard, PremiumBatchKind.Lifetime],
            PremiumBatchKinds.Parse("差分, standard ,一生鑑定書,diff,unknown"));
        // When no valid kind remains, including for blank input, the shared All instance itself is
        // returned, as Assert.Same checks.
        Assert.Same(PremiumBatchKinds.All, PremiumBatchKinds.Parse("foo"));
        Assert.Same(PremiumBatchKinds.All, PremiumBatchKinds.Parse(" "));

        // Only c1 and c2 are requested. c2 has empty display and given names and ends up in
        // SkippedNames as "c2", while c1 becomes the single target.
        var plan = PremiumBatchPlanner.SelectTargets(
        [
            ("c1", "佐藤 太郎", "佐藤", "太郎", "さとう", "たろう", new DateOnly(1985, 6, 15), Gender.Male),
            ("c2", "", "鈴木", "", "", "", default, Gender.Female),
            ("c3", "田中 一郎", "田中", "一郎", "", "", default, Gender.Male),
        ], ["c1", "c2"]);

        var target = Assert.Single(plan.Targets);
        Assert.Equal("c1", target.CustomerId);
        Assert.Equal(new DateOnly(1985, 6, 15), target.BirthDate);
        Assert.Equal(["c2"], plan.SkippedNames);
        // With no id filter the lone c3 is a target, and its default birth date comes back as
        // null.
        Assert.Null(PremiumBatchPlanner.SelectTargets([("c3", "田中 一郎", "田中", "一郎", "", "", default, Gender.Male)]).Targets[0].BirthDate);
    }
}
