/*
 * Flags clients whose next birthday falls within a one-to-three-month window from today, giving
 * each client at most one follow-up event. DetectAll merges these per-client results, ordered by
 * date and then by name. NextBirthday supplies the date and moves a Feb 29 birthday to Feb 28 in
 * non-leap years.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>フォロー候補。名簿の「次」セルに出る案内。</summary>
public sealed record SeimeiFollowUpEvent(
    string CustomerId,
    string CustomerName,
    DateOnly Date,
    string Kind,
    string Title,
    string Detail);

/// <summary>フォロー候補の種類。</summary>
public static class SeimeiFollowUpKinds
{
    public const string Birthday = "誕生日";
    public static readonly IReadOnlyList<string> All = [Birthday];
}

/// <summary>
/// 名簿の「次」欄に出す案内（誕生日）を検出する。
/// </summary>
public static class SeimeiFollowUpDetector
{
    /// <summary>
    /// 名簿「次」列の誕生日案内。表示窓 <paramref name="months"/> ヶ月（1〜3に丸める）以内の誕生日を
    /// <see cref="SeimeiFollowUpEvent"/>（CustomerId/CustomerName/Date=次の誕生日/Kind="誕生日"/Title=
    /// $"{経過年}歳の誕生日"/Detail="M月d日"）として0..1件返す。
    /// </summary>
    public static IReadOnlyList<SeimeiFollowUpEvent> Detect(
        string customerId, string customerName, DateOnly birthDate, DateOnly today, int months)
    {
        // Months below 1 act as 1 and above 3 act as 3. AddMonths clamps the day, so Jan 31 plus
        // one month ends on the last day of February.
        var horizon = today.AddMonths(Math.Clamp(months, 1, 3));
        var next = NextBirthday(birthDate, today);
        if (next > horizon)
            return Array.Empty<SeimeiFollowUpEvent>();
        // This is the age reached on that coming birthday, one more than the current age.
        var age = next.Year - birthDate.Year;
        return [
            new SeimeiFollowUpEvent(
                customerId, customerName, next, SeimeiFollowUpKinds.Birthday,
                $"{age}歳の誕生日",
                $"{next:M月d日}")];
    }

    /// <summary>複数顧客から検出し、窓内の全候補を日付昇順で返す（二次キーは顧客名の StringComparer.Ordinal）。</summary>
    public static IReadOnlyList<SeimeiFollowUpEvent> DetectAll(
        IEnumerable<(string CustomerId, string Name, DateOnly BirthDate)> customers,
        DateOnly today, int months)
    {
        var all = new List<SeimeiFollowUpEvent>();
        foreach (var (id, name, birth) in customers)
            all.AddRange(Detect(id, name, birth, today, months));
        // Ordinal keeps same-day ties in a fixed, culture-independent order.
        return all.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }

    /// <summary>次の誕生日。閏日生まれは平年（2月29日→2月28日）へ寄せて判定する。</summary>
    private static DateOnly NextBirthday(DateOnly birthDate, DateOnly today)
    {
        static DateOnly Anniversary(int year, DateOnly b)
        {
            var day = Math.Min(b.Day, DateTime.DaysInMonth(year, b.Month));
            return new DateOnly(year, b.Month, day);
        }
        var thisYear = Anniversary(today.Year, birthDate);
        // Only dates after today count, so a birthday today moves a year ahead and, being past the
        // 1–3 month window, produces no event. A birthday falling exactly on the horizon is still
        // included.
        return thisYear > today ? thisYear : Anniversary(today.Year + 1, birthDate);
    }
}
