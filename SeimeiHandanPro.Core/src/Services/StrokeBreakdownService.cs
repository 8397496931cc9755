/*
 * Builds a display-only description of how a resolved character's stroke count is made up, and
 * never changes the count itself. Unknown, kana, manual and old-form results are shown as a single
 * total. Other sources look the displayed glyph up in Unihan data. When it carries both a radical
 * number and a residual count, and the radical table knows that radical, the result shows radical
 * plus residual; otherwise it falls back to a one-line label per source.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// 表示専用の画数内訳（計算本体には無関係・UI向け）。
///
/// 取れる情報の出自:
///   - 部首＋残画の分解は UnihanStrokeData（部首分解つきの字に限る）
///   - 部首の字形・読み・画数は RadicalNameTable
/// </summary>
public static class StrokeBreakdownService
{
    /// <summary>Character（解決済み）から生成。</summary>
    public static StrokeBreakdown For(Character ch)
    {
        ArgumentNullException.ThrowIfNull(ch);
        // When Glyph is empty, the input glyph is used, so the breakdown always names some
        // character.
        string glyph = string.IsNullOrEmpty(ch.Glyph) ? ch.InputGlyph : ch.Glyph;

        // Unknown is checked before the source switch, and its breakdown is marked as reference.
        if (ch.IsUnknown)
        {
            return NoSplit(glyph, ch.Strokes, "未登録（手動画数の指定が必要）", isReference: true);
        }

        switch (ch.Source)
        {
            case StrokeSource.Kana:
                return NoSplit(glyph, ch.Strokes, $"かな {ch.Strokes}画（部首分解なし）", isReference: true);

            case StrokeSource.Manual:
                return NoSplit(glyph, ch.Strokes, $"手動指定 {ch.Strokes}画");

            // These three sources always return here without consulting Unihan.
            case StrokeSource.Kyujitai:
                return NoSplit(glyph, ch.Strokes, $"旧字体 {ch.Strokes}画");
        }

        // Bundled / Radical / Unihan: unihan_strokes.tsv から部首分解を引く
        var uni = UnihanStrokeData.Lookup(glyph);
        // A split needs both the radical number and the residual. If either is missing, or the
        // radical table has no entry for that number, the plain labels below are used.
        if (uni is not null && uni.Value.Radical is int radicalNum && uni.Value.Residual is int residual)
        {
            var radical = RadicalNameTable.Lookup(radicalNum);
            if (radical is not null)
            {
                // When radical strokes plus residual equal the adopted count, the formula is an
                // equation; for example, radical 4 plus residual 5 with 9 strokes gives
                // "…(4)＋5＝9". Otherwise it names the radical and its reading and states the
                // adopted count separately.
                string formula = radical.Strokes + residual == ch.Strokes
                    ? $"{radical.Glyph}({radical.Strokes})＋{residual}＝{ch.Strokes}"
                    : $"部首 {radical.Glyph}({radical.Reading})＋残画{residual}（採用は通常画数 {ch.Strokes}画）";

                // A breakdown with a radical split is always marked as reference, whichever source
                // produced the count.
                return new StrokeBreakdown(
                    Glyph: glyph,
                    TotalStrokes: ch.Strokes,
                    HasRadicalSplit: true,
                    RadicalGlyph: radical.Glyph,
                    RadicalReading: radical.Reading,
                    RadicalStrokes: radical.Strokes,
                    Residual: residual,
                    Formula: formula,
                    IsReference: true);
            }
        }

        // Radical = 部首独立画数が採用された／Bundled = 画数マスター
        // ／Unihan = 参考値（部首分解不明）
        string formulaText = ch.Source switch
        {
            StrokeSource.Radical => $"部首独立画数 {ch.Strokes}画（採用）",
            StrokeSource.Bundled => $"画数マスター {ch.Strokes}画",
            StrokeSource.Unihan => $"Unihan参考 {ch.Strokes}画（部首分解は不明）",
            _ => $"{ch.Strokes}画",
        };

        // At this point only Unihan counts are marked as reference; Radical and Bundled counts are
        // not.
        return NoSplit(glyph, ch.Strokes, formulaText,
            isReference: ch.Source == StrokeSource.Unihan);
    }

    /// <summary>
    /// Fills the radical fields with empty strings and zeros, so HasRadicalSplit false is what
    /// tells callers to ignore them. isReference defaults to false.
    /// </summary>
    private static StrokeBreakdown NoSplit(string glyph, int strokes, string formula,
        bool isReference = false)
        => new(
            Glyph: glyph,
            TotalStrokes: strokes,
            HasRadicalSplit: false,
            RadicalGlyph: "",
            RadicalReading: "",
            RadicalStrokes: 0,
            Residual: 0,
            Formula: formula,
            IsReference: isReference);
}

/// <summary>表示専用の画数内訳。</summary>
public sealed record StrokeBreakdown(
    string Glyph,
    int TotalStrokes,
    bool HasRadicalSplit,
    string RadicalGlyph,
    string RadicalReading,
    int RadicalStrokes,
    int Residual,
    string Formula,
    bool IsReference);    // true = 参考値
