/*
 * Maps single kanji strings to stroke data held in one static dictionary, which is filled once
 * when the class is first used and never changed afterwards. Lookup and Contains both query that
 * dictionary with the default ordinal string comparison. A glyph therefore matches only if its
 * exact code point sequence is a key, and a variant form counts as a separate character. Count
 * reports the dictionary's size.
 */
using System.Collections.Generic;

namespace SeimeiHandanPro.Core.Masters;

public static class KanjiStrokeMaster
{
    /// <summary>
    /// NormalStrokes is always set. KangxiStrokes is null when the table has no second count, which
    /// here is true of every "bundled" entry. Where it is set it may differ from the normal count,
    /// as with 藤 at 18 versus 21. Source is a free text tag, not an enum.
    /// </summary>
    public sealed record StrokeEntry(int NormalStrokes, int? KangxiStrokes, string Source);

    /// <summary>
    /// The indexer initializers mean a key written twice keeps the later value instead of throwing
    /// as Add would. Every value is a non-null record, so a null from Lookup only ever means the
    /// key is missing.
    /// </summary>
    private static readonly Dictionary<string, StrokeEntry> _table = new()
    {
        ["佐"] = new(7, 7, "golden"),
        ["藤"] = new(18, 21, "golden+radical"),
        ["太"] = new(4, 4, "golden"),
        ["郎"] = new(9, 14, "golden+radical"),
        ["清"] = new(11, 12, "golden+radical"),
        ["水"] = new(4, 4, "golden"),
        ["田"] = new(5, 5, "golden"),
        ["中"] = new(4, 4, "golden"),
        ["一"] = new(1, 1, "golden"),
        ["髙"] = new(11, 11, "golden"),
        ["橋"] = new(16, 16, "golden"),
        ["林"] = new(8, 8, "golden"),
        ["空"] = new(8, 8, "golden"),
        ["海"] = new(9, 11, "radical"),
        ["陽"] = new(12, 17, "radical"),
        ["邊"] = new(19, 19, "variant"),
        ["邉"] = new(17, 17, "variant"),
        ["齋"] = new(17, 17, "variant"),
        ["齊"] = new(14, 14, "variant"),
        ["﨑"] = new(12, 12, "variant"),
        ["嵜"] = new(13, 13, "variant"),
        ["曾"] = new(12, 12, "variant"),
        ["廣"] = new(15, 15, "variant"),
        ["國"] = new(11, 11, "variant"),
        ["濱"] = new(18, 18, "variant"),
        ["櫻"] = new(21, 21, "variant"),
        ["黑"] = new(12, 12, "variant"),
        ["眞"] = new(10, 10, "variant"),
        ["惠"] = new(12, 12, "variant"),
        ["寬"] = new(14, 14, "variant"),
        ["德"] = new(15, 15, "variant"),
        ["巖"] = new(23, 23, "variant"),
        ["與"] = new(14, 14, "variant"),
        ["兩"] = new(8, 8, "variant"),
        ["龜"] = new(16, 16, "variant"),
        ["龍"] = new(16, 16, "variant"),
        ["圖"] = new(14, 14, "variant"),
        ["來"] = new(8, 8, "variant"),
        ["萬"] = new(12, 12, "variant"),
        ["處"] = new(11, 11, "variant"),
        ["澤"] = new(16, 16, "variant"),
        ["山"] = new(3, null, "bundled"),
        ["高"] = new(10, null, "bundled"),
        ["吉"] = new(6, null, "bundled"),
        ["野"] = new(11, null, "bundled"),
        ["星"] = new(9, null, "bundled"),
        ["蓮"] = new(13, null, "bundled"),
        ["乃"] = new(2, null, "bundled"),
        ["朗"] = new(10, null, "bundled"),
        ["工"] = new(3, null, "bundled"),
        ["房"] = new(8, null, "bundled"),
        ["月"] = new(4, null, "bundled"),
        ["灯"] = new(6, null, "bundled"),
        ["鑑"] = new(23, null, "bundled"),
        ["定"] = new(8, null, "bundled"),
        ["室"] = new(9, null, "bundled"),
        ["二"] = new(2, null, "bundled"),
        ["三"] = new(3, null, "bundled"),
        ["四"] = new(5, null, "bundled"),
        ["五"] = new(4, null, "bundled"),
        ["六"] = new(4, null, "bundled"),
        ["七"] = new(2, null, "bundled"),
        ["八"] = new(2, null, "bundled"),
        ["九"] = new(2, null, "bundled"),
        ["十"] = new(2, null, "bundled"),
        ["子"] = new(3, null, "bundled"),
        ["大"] = new(3, null, "bundled"),
        ["小"] = new(3, null, "bundled"),
        ["上"] = new(3, null, "bundled"),
        ["下"] = new(3, null, "bundled"),
        ["川"] = new(3, null, "bundled"),
        ["木"] = new(4, null, "bundled"),
        ["本"] = new(5, null, "bundled"),
        ["井"] = new(4, null, "bundled"),
        ["口"] = new(3, null, "bundled"),
        ["村"] = new(7, null, "bundled"),
        ["松"] = new(8, null, "bundled"),
        ["竹"] = new(6, null, "bundled"),
        ["梅"] = new(10, null, "bundled"),
        ["石"] = new(5, null, "bundled"),
        ["原"] = new(10, null, "bundled"),
        ["森"] = new(12, null, "bundled"),
        ["伊"] = new(6, null, "bundled"),
        ["加"] = new(5, null, "bundled"),
        ["鈴"] = new(13, null, "bundled"),
        ["亮"] = new(9, null, "bundled"),
        ["明"] = new(8, null, "bundled"),
        ["美"] = new(9, null, "bundled"),
        ["花"] = new(7, null, "bundled"),
        ["香"] = new(9, null, "bundled"),
        ["結"] = new(12, null, "bundled"),
        ["愛"] = new(13, null, "bundled"),
        ["翔"] = new(12, null, "bundled"),
        ["悠"] = new(11, null, "bundled"),
    };

    /// <summary>Returns the stroke entry for the given glyph, or null if the glyph is not in the master.</summary>
    public static StrokeEntry? Lookup(string glyph)
        => _table.TryGetValue(glyph, out var entry) ? entry : null;

    /// <summary>
    /// This is true exactly when Lookup would return an entry. As with Lookup, a null glyph makes
    /// the dictionary throw ArgumentNullException, and a string holding more than one glyph never
    /// matches.
    /// </summary>
    public static bool Contains(string glyph) => _table.ContainsKey(glyph);

    /// <summary>
    /// This is fixed at the 94 entries above, since nothing here adds or removes keys.
    /// </summary>
    public static int Count => _table.Count;
}
