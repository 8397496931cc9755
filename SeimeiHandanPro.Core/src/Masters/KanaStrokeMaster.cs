/*
 * Maps one hiragana or katakana character, or an iteration mark or the long-vowel mark, to a
 * stroke count. Lookup checks the fixed table first. Only on a miss does it canonically decompose
 * the string: a base character from the table followed by the combining voiced mark adds 2
 * strokes, and one followed by the semi-voiced mark adds 1. Anything else, including longer
 * strings and kanji, yields null, and StrokeResolver then moves on to its kanji sources. The
 * derived voiced forms are never stored, so adding a base character to the table also gives its
 * voiced variants.
 */
namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// かな文字の画数表。
///
/// 表に無い濁音・半濁音は NFD 分解で基本文字と結合符号に分け、
/// 濁点（U+3099）は 2 画、半濁点（U+309A）は 1 画を基本文字の画数に加算する。
/// </summary>
public static class KanaStrokeMaster
{
    /// <summary>
    /// 基本かな ＋ 小書き ＋ 繰り返し記号 ＋ ー の辞書。
    /// </summary>
    private static readonly Dictionary<string, int> _base = new()
    {
        // ══════════════════════════════════════════════════
        // 平仮名
        // ══════════════════════════════════════════════════

        // ── あ行 ──
        ["あ"] = 3,
        ["い"] = 2,
        ["う"] = 2,
        ["え"] = 3,
        ["お"] = 4,

        // ── か行 ──
        ["か"] = 3,
        ["き"] = 4,
        ["く"] = 1,
        ["け"] = 3,
        ["こ"] = 2,

        // ── さ行 ──
        ["さ"] = 3,
        ["し"] = 1,
        ["す"] = 3,
        ["せ"] = 3,
        ["そ"] = 3,

        // ── た行 ──
        ["た"] = 4,
        ["ち"] = 3,
        ["つ"] = 1,
        ["て"] = 2,
        ["と"] = 2,

        // ── な行 ──
        ["な"] = 5,
        ["に"] = 3,
        ["ぬ"] = 3,
        ["ね"] = 4,
        ["の"] = 1,

        // ── は行 ──
        ["は"] = 4,
        ["ひ"] = 2,
        ["ふ"] = 4,
        ["へ"] = 1,
        ["ほ"] = 5,

        // ── ま行 ──
        ["ま"] = 4,
        ["み"] = 3,
        ["む"] = 4,
        ["め"] = 2,
        ["も"] = 3,

        // ── や行 ──
        ["や"] = 3,
        ["ゆ"] = 3,
        ["よ"] = 3,

        // ── ら行 ──
        ["ら"] = 3,
        ["り"] = 2,
        ["る"] = 3,
        ["れ"] = 3,
        ["ろ"] = 2,

        // ── わ行 ──
        ["わ"] = 3,
        ["ゐ"] = 3,
        ["ゑ"] = 5,
        ["を"] = 4,

        // ── 撥音 ──
        ["ん"] = 2,

        // ── 小書き ──
        ["ぁ"] = 3,
        ["ぃ"] = 2,
        ["ぅ"] = 2,
        ["ぇ"] = 3,
        ["ぉ"] = 4,
        ["っ"] = 1,
        ["ゃ"] = 3,
        ["ゅ"] = 3,
        ["ょ"] = 3,
        ["ゎ"] = 3,

        // ══════════════════════════════════════════════════
        // 片仮名
        // ══════════════════════════════════════════════════

        // ── ア行 ──
        ["ア"] = 2,
        ["イ"] = 2,
        ["ウ"] = 3,
        ["エ"] = 3,
        ["オ"] = 3,

        // ── カ行 ──
        ["カ"] = 2,
        ["キ"] = 3,
        ["ク"] = 2,
        ["ケ"] = 3,
        ["コ"] = 2,

        // ── サ行 ──
        ["サ"] = 3,
        ["シ"] = 3,
        ["ス"] = 2,
        ["セ"] = 2,
        ["ソ"] = 2,

        // ── タ行 ──
        ["タ"] = 3,
        ["チ"] = 3,
        ["ツ"] = 3,
        ["テ"] = 3,
        ["ト"] = 2,

        // ── ナ行 ──
        ["ナ"] = 2,
        ["ニ"] = 2,
        ["ヌ"] = 2,
        ["ネ"] = 4,
        ["ノ"] = 1,

        // ── ハ行 ──
        ["ハ"] = 2,
        ["ヒ"] = 2,
        ["フ"] = 1,
        ["ヘ"] = 1,
        ["ホ"] = 4,

        // ── マ行 ──
        ["マ"] = 2,
        ["ミ"] = 3,
        ["ム"] = 2,
        ["メ"] = 2,
        ["モ"] = 3,

        // ── ヤ行 ──
        ["ヤ"] = 2,
        ["ユ"] = 2,
        ["ヨ"] = 3,

        // ── ラ行 ──
        ["ラ"] = 2,
        ["リ"] = 2,
        ["ル"] = 2,
        ["レ"] = 1,
        ["ロ"] = 3,

        // ── ワ行 ──
        ["ワ"] = 2,
        ["ヰ"] = 4,
        ["ヱ"] = 3,
        ["ヲ"] = 3,

        // ── 撥音 ──
        ["ン"] = 2,

        // ── 小書き ──
        ["ァ"] = 2,
        ["ィ"] = 2,
        ["ゥ"] = 3,
        ["ェ"] = 3,
        ["ォ"] = 3,
        ["ッ"] = 3,
        ["ャ"] = 2,
        ["ュ"] = 2,
        ["ョ"] = 3,
        ["ヮ"] = 2,

        // ── 繰り返し・記号 ──
        ["々"] = 3,
        ["ヽ"] = 1,
        ["ヾ"] = 3,
        ["ゝ"] = 1,
        ["ゞ"] = 3,

        // ── 長音符 ──
        ["ー"] = 1,
    };

    /// <summary>基本仮名＋小書き等の文字数（テスト検証用）。</summary>
    public static int BaseCount => _base.Count;

    /// <summary>
    /// かな 1 文字の画数を引く。表に無ければ濁点・半濁点の分解を試み、
    /// それでも求まらなければ null を返す。
    /// </summary>
    public static int? Lookup(string glyph)
    {
        // Null or empty input returns null instead of throwing.
        if (string.IsNullOrEmpty(glyph))
        {
            return null;
        }

        // Direct hits include the voiced iteration marks ヾ and ゞ. These are listed explicitly, so
        // their counts come from the table and not from decomposition.
        if (_base.TryGetValue(glyph, out int strokes))
        {
            return strokes;
        }

        // Voiced kana such as が have no table entry and are derived in Decompose.
        return Decompose(glyph);
    }

    /// <summary>
    /// 濁点・半濁点を NFD 分解で割り出す。
    /// 基本文字＋結合符号の 2 文字に分解でき、基本文字が表にある場合のみ値を返す。
    /// </summary>
    private static int? Decompose(string glyph)
    {
        // NFD 分解を試みる（基本文字＋結合符号）
        string nfd = glyph.Normalize(System.Text.NormalizationForm.FormD);

        // The decomposed string must be exactly two UTF-16 units, base plus one mark. For example,
        // が becomes か (3) plus U+3099, giving 5, and ぱ becomes は (4) plus U+309A, giving 5. A
        // character with no decomposition stays one unit long and falls through to null.
        if (nfd.Length == 2)
        {
            // 基本文字が表に無い場合は派生しない。
            if (_base.TryGetValue(nfd[0].ToString(), out int baseCount))
            {
                // The mark is compared by its UTF-16 value; any other second character leaves the
                // switch and returns null.
                int modifier = nfd[1];
                switch (modifier)
                {
                    case 0x3099:    // 結合用濁点
                        return baseCount + 2;

                    case 0x309A:    // 結合用半濁点
                        return baseCount + 1;
                }
            }
        }

        // Also reached when the base character is not in the table, so no count is invented for
        // unknown bases.
        return null;
    }
}
