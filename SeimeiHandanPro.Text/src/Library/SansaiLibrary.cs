/*
 * Builds one deep reading for every ordered heaven-person-earth triple of the five elements (125),
 * once, when the class is first used. Each text takes the grade and keyword of SansaiTable (or its
 * mechanical rule for a triple the table lacks, as the engine does) and the ReadingMaster wording
 * for the two links and the grade. Keys are the three element characters, the Sansai.Pattern the
 * engine writes, such as "木火土".
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text.Library;

/// <summary>三才パターンの深読みライブラリ（5×5×5 = 125件）。</summary>
public static class SansaiLibrary
{
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>125件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>三才パターン（例 "木火土"）で深読みエントリーを引く。</summary>
    public static PremiumReadingEntry? Find(string pattern) => All.FirstOrDefault(e => e.Key == pattern);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        var elements = Enum.GetValues<FiveElement>();
        foreach (var h in elements)
        foreach (var p in elements)
        foreach (var e in elements)
        {
            var pattern = SeimeiCodes.Kanji(h) + SeimeiCodes.Kanji(p) + SeimeiCodes.Kanji(e);
            var tableEntry = SansaiTable.Lookup(h, p, e);
            var (fortune, keyword) = tableEntry is not null ? (tableEntry.Fortune, tableEntry.Keyword) : SansaiTable.Mechanical(h, p, e);
            var body = $"三才{pattern}（天{h}・人{p}・地{e}）は、「{keyword}」とされる{fortune}の配置です。" +
                       $"天格→人格は{ReadingMaster.Relation(h, p)}、人格→地格は{ReadingMaster.Relation(p, e)}です。" +
                       $"本人を示す人格の{p}（{ReadingMaster.ElementWord(p)}）が、天の{h}（{ReadingMaster.ElementWord(h)}）と地の{e}（{ReadingMaster.ElementWord(e)}）のあいだで働きます。" +
                       $"{ReadingMaster.SansaiTone(fortune)}。" +
                       $"{ReadingMaster.FortuneAdvice(fortune)}。";
            list.Add(new PremiumReadingEntry("三才パターン深読み", pattern, $"三才「{pattern}」の深読み", body));
        }
        return list;
    }
}
