/*
 * Builds one deep reading for each of the 81 numbers as the Total grid (総格), once, when the class
 * is first used. Each text crosses the number's row of Kikkyo81Dictionary with fixed sentence
 * templates for the three viewpoints of the heading: overall fortune, later years and the
 * summing-up of a life. Entries are keyed by the number as a string.
 */
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text.Library;

/// <summary>総格81数の深読みライブラリ（総合運・晩年期・集大成）。</summary>
public static class SoukakuNumberLibrary
{
    /// <summary>1〜81 の81件。</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>81件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>数（"1"〜"81"）で深読みエントリーを引く。</summary>
    public static PremiumReadingEntry? Find(string key) => All.FirstOrDefault(e => e.Key == key);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var e in Kikkyo81Dictionary.All)
        {
            var n = e.Number;
            var parts = new List<string>
            {
                $"総格{n}画は{e.FortuneLabel}の数で、「{e.Meaning}」とされます。",
                $"総合運として見ると、{ReadingMaster.FortuneTone(e.Fortune)}。",
                $"晩年期にかけては、{ReadingMaster.Wealth(e.Fortune)}。",
                $"人生の集大成に向けては、{e.Caution}が、総格{n}の巡りを実らせる鍵になります。",
                $"{ReadingMaster.FortuneAdvice(e.Fortune)}。",
            };
            if (!string.IsNullOrWhiteSpace(e.Note)) parts.Add($"（{e.Note}）");
            list.Add(new PremiumReadingEntry("総格深読み", n.ToString(), $"総格{n}の深読み（総合運・晩年期・集大成）", string.Concat(parts)));
        }
        return list;
    }
}
