/*
 * Builds one naming-theme reading for each element crossed with each grade of the 81-number table
 * (5 × 5), once, when the class is first used. FindForLookupNumber reads a Person grid's lookup
 * number as its element (by the last digit) and its grade (from Kikkyo81Master) and returns the
 * matching theme, so every number from 1 to 81 finds one.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text.Library;

/// <summary>命名テーマの深読みライブラリ（五行 × 吉凶 = 25件）。</summary>
public static class NamingThemeLibrary
{
    private sealed record ThemeSeed(FiveElement Element, string Theme, string Wish);

    /// <summary>人格の五行ごとの命名テーマ。</summary>
    private static readonly ThemeSeed[] Themes =
    {
        new(FiveElement.木, "伸びやかな成長", "すくすくと伸びていく"),
        new(FiveElement.火, "明るい情熱", "周りを明るく照らす"),
        new(FiveElement.土, "揺るがぬ安心", "人を温かく受けとめる"),
        new(FiveElement.金, "凛とした意志", "信念をまっすぐ貫く"),
        new(FiveElement.水, "しなやかな知性", "流れを読んで柔らかく進む"),
    };

    private static readonly Fortune[] Fortunes = { Fortune.大吉, Fortune.吉, Fortune.半吉, Fortune.凶, Fortune.大凶 };

    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>25件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>人格の数理（1〜81、超える数は折り返し）から命名テーマを引く。</summary>
    public static PremiumReadingEntry? FindForLookupNumber(int number)
    {
        var entry = Kikkyo81Master.Lookup(number);
        var key = $"{SeimeiCodes.ElementOf(entry.Number)}-{entry.Fortune}";
        return All.FirstOrDefault(e => e.Key == key);
    }

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var t in Themes)
        {
            foreach (var f in Fortunes)
            {
                var body = $"人格が{t.Element}の数となる名は、「{t.Theme}」を命名のテーマにします。" +
                           $"{ReadingMaster.ElementEssence(t.Element)}が、この名の核になります。" +
                           $"人格が{ReadingMaster.FortuneLabel(f)}のとき、{ReadingMaster.FortuneTone(f)}。" +
                           $"{t.Wish}人に育つよう願いを込めると、名の持ち味が活きます。" +
                           $"{ReadingMaster.FortuneAdvice(f)}。";
                list.Add(new PremiumReadingEntry("命名テーマ深読み", $"{t.Element}-{f}", $"命名テーマ「{t.Theme}」の深読み（{ReadingMaster.FortuneLabel(f)}）", body));
            }
        }
        return list;
    }
}
