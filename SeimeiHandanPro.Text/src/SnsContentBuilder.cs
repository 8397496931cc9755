/*
 * Builds three post-card records with no shared state. Two pick an entry from a fortune dictionary
 * using a number from 1 to 81 derived from the date. The third copies a chart's three-element
 * result through ReadingMaster text lookups.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text;

/// <summary>
/// 日付や算出結果から SNS 投稿用のカードを組み立てます。
/// </summary>
public static class SnsContentBuilder
{
    private static int SeededNumber(DateOnly date, int offset)
    {
        // The day of year plus the offset, taken modulo 81, with 0 mapped to 81, so results stay
        // within 1 to 81. Day 81 with offset 0 gives 81.
        var number = (date.DayOfYear + offset) % 81;
        return number == 0 ? 81 : number;
    }

    /// <summary>日付をもとに本日の漢字カードを組み立てます。</summary>
    public static SnsTodayKanjiCard BuildTodayKanji(DateOnly date)
    {
        var entry = Kikkyo81Dictionary.Lookup(SeededNumber(date, 0));
        return new SnsTodayKanjiCard(date, entry.Number, entry.FortuneLabel, entry.Meaning, entry.Overview);
    }

    /// <summary>日付をもとに数理の紹介カードを組み立てます。</summary>
    public static SnsSuriIntroductionCard BuildSuriIntroduction(DateOnly date)
    {
        // An offset of 40 makes this card show a different number from the daily card on the same
        // day: day 1 gives 41 here and 1 there.
        var entry = Kikkyo81Dictionary.Lookup(SeededNumber(date, 40));
        return new SnsSuriIntroductionCard(date, entry.Number, entry.FortuneLabel, entry.Meaning, entry.Overview);
    }

    /// <summary>算出結果から三才のポイントカードを組み立てます。</summary>
    public static SnsSansaiPointCard BuildSansaiPoint(SeimeiChart chart)
    {
        var sansai = chart.Sansai;
        return new SnsSansaiPointCard(
            sansai.Pattern,
            ReadingMaster.FortuneLabel(sansai.Fortune),
            ReadingMaster.Relation(sansai.Heaven, sansai.Person),
            ReadingMaster.Relation(sansai.Person, sansai.Earth),
            ReadingMaster.SansaiTone(sansai.Fortune));
    }
}
