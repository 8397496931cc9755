/*
 * Holds a fixed list of radical forms with their full-character and usual stroke counts, indexed
 * by form so that Lookup returns one entry or null.
 */
namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 偏旁画数マスタ。複合部首（部首＋本字 を2文字配置）時の本字画数置換に使用。
/// </summary>
public static class RadicalStrokeTable
{
    public sealed record RadicalEntry(
        string RadicalForm,
        string IndependentGlyph,
        int IndependentStrokes,
        int NormalStrokes,
        string Note)
    {
        /// <summary>
        /// The extra strokes the full character adds; for 氵 this is 4 − 3 = 1.
        /// </summary>
        public int Delta => IndependentStrokes - NormalStrokes;
    }

    public static readonly IReadOnlyList<RadicalEntry> Entries =
    [
        new("氵", "水", 4, 3, "さんずい"),
        new("艹", "艸", 6, 3, "くさかんむり（3/4/6 流派差・要監修）"),
        new("忄", "心", 4, 3, "りっしんべん"),
        new("扌", "手", 4, 3, "てへん"),
        new("礻", "示", 5, 4, "しめすへん"),
        new("衤", "衣", 6, 5, "ころもへん"),
        new("王", "玉", 5, 4, "おうへん"),
        new("月", "肉", 6, 4, "にくづき（肉部の字のみ・月部4とは別判定・要監修）"),
        new("阝", "阜", 8, 3, "左阝こざとへん（8/7 流派差・要監修）"),
        new("阝", "邑", 7, 3, "右阝おおざと"),
        new("辶", "辵", 7, 3, "しんにょう（一点3/二点4・点数要監修）"),
        new("犭", "犬", 4, 3, "けものへん"),
        new("冫", "冫", 2, 2, "にすい（本字置換せず2画・要確認）"),
    ];

    /// <summary>
    /// Must stay below Entries, because static initializers run in textual order. When a form
    /// appears twice, the first listed entry wins, so 阝 resolves to the 阜 entry with 8 strokes.
    /// </summary>
    private static readonly Dictionary<string, RadicalEntry> _byForm =
        Entries.GroupBy(e => e.RadicalForm).ToDictionary(g => g.Key, g => g.First());

    public static RadicalEntry? Lookup(string radicalForm) =>
        _byForm.TryGetValue(radicalForm, out var e) ? e : null;
}
