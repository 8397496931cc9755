/*
 * Builds one deep reading for each of the 81 numbers as the Person grid (人格), once, when the class
 * is first used. Each text crosses the number's row of Kikkyo81Dictionary (grade, meaning,
 * temperament, relations, work and caution) with fixed sentence templates for the three viewpoints
 * of the heading: relations, work and middle age. Entries are keyed by the number as a string, the
 * form the generators pass from LookupNumber.
 */
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text.Library;

/// <summary>人格81数の深読みライブラリ（対人・仕事・中年期）。</summary>
public static class JinkakuNumberLibrary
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
                $"人格{n}画は{e.FortuneLabel}の数で、「{e.Meaning}」とされます。",
                $"人格{n}の気質は、{e.Personality}。",
                $"対人では、{e.Family}。",
                $"仕事では、{e.Career}。",
                $"中年期に向けては、{e.Caution}が、人格{n}の力を伸ばす鍵になります。",
                $"{ReadingMaster.FortuneAdvice(e.Fortune)}。",
            };
            // The shared note on numbers whose grade differs between schools closes the text.
            if (!string.IsNullOrWhiteSpace(e.Note)) parts.Add($"（{e.Note}）");
            list.Add(new PremiumReadingEntry("人格深読み", n.ToString(), $"人格{n}の深読み（対人・仕事・中年期）", string.Concat(parts)));
        }
        return list;
    }
}
