/*
 * Resolves each character of a name to a stroke count by trying sources in a fixed order and
 * returning at the first hit: the caller's manual overrides, the kana table, old-form aliases
 * (only when the glyph style is Kyujitai), the bundled kanji table, then Unihan reference data. Every
 * result is a Character that records the input glyph, the glyph actually counted, the count, the
 * source that answered and a readable reason. ResolveName runs Resolve over the surname and
 * given-name characters with the same settings and overrides. It also passes one warnings list, so
 * every character that no source knows adds a warning to that shared list. An unknown character
 * yields 0 strokes instead of an exception, so callers must check Source or the warnings.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// 文字を画数へ解決するサービス。
///
/// 解決優先順位:
///   1. ユーザー override（画数手動補正）
///   2. かな系（KanaStrokeMaster）
///   3. GlyphStyleMode.Kyujitai のときのみ KyujitaiAliasMaster（旧字体）に問い合わせ
///   4. KanjiStrokeMaster（RadicalStroke が Kangxi のときは部首独立画数を優先）
///   5. UnihanStrokeData（unihan_strokes.tsv・参考値）
///   6. Unknown（未登録 — 手動指定が必要）
/// </summary>
public static class StrokeResolver
{
    /// <summary>
    /// 単一の文字列を解決して Character を返す。
    /// </summary>
    public static Character Resolve(
        string inputGlyph,
        bool isSurname,
        CalculationProfile calc,
        IReadOnlyDictionary<string, int>? overrides,
        List<string> warnings)
    {
        // 1. ユーザー override が最優先
        if (overrides is not null && overrides.TryGetValue(inputGlyph, out int manual))
        {
            // The override is keyed by the exact input string and beats every table, including
            // kana. Glyph stays the input glyph, so no old-form substitution happens for
            // overridden characters.
            return new Character(
                InputGlyph: inputGlyph,
                Glyph: inputGlyph,
                Strokes: manual,
                Source: StrokeSource.Manual,
                SourceNote: $"manual: 手動指定 {manual}画",
                IsSurname: isSurname);
        }

        // 2. かな系
        int? kanaStrokes = KanaStrokeMaster.Lookup(inputGlyph);
        // Kana are tried before any kanji source, so a character in the kana table (such as 々)
        // never reaches the old-form or Kangxi rules.
        if (kanaStrokes is int ks)
        {
            return new Character(
                InputGlyph: inputGlyph,
                Glyph: inputGlyph,
                Strokes: ks,
                Source: StrokeSource.Kana,
                SourceNote: $"かな {ks}画",
                IsSurname: isSurname);
        }

        // 3. GlyphStyleMode.Kyujitai のときのみ、先に旧字体エイリアスへ問い合わせる。
        //    該当しなければ通常の画数マスターへ進む。
        if (calc.GlyphStyle == GlyphStyleMode.Kyujitai)
        {
            // On a hit, Glyph becomes the old form, and later display and breakdown use that
            // glyph. With any other GlyphStyle this step is skipped and the kanji table counts the
            // form as typed.
            var alias = KyujitaiAliasMaster.Lookup(inputGlyph);
            if (alias is not null)
            {
                string reason = $"旧字体（{alias.Label}）{alias.OldStrokes}画";
                return new Character(
                    InputGlyph: inputGlyph,
                    Glyph: alias.OldGlyph,
                    Strokes: alias.OldStrokes,
                    Source: StrokeSource.Kyujitai,
                    SourceNote: reason,
                    IsSurname: isSurname);
            }
        }

        // 4. 画数マスター
        var entry = KanjiStrokeMaster.Lookup(inputGlyph);
        // When the Kangxi rule is on but KangxiStrokes is null, control falls through to the
        // normal count below.
        if (entry is not null)
        {
            // RadicalStroke == Kangxi のとき、部首独立画数が定義されていれば採用する。
            if (calc.RadicalStroke == RadicalStrokeMode.KangxiIndependent)
            {
                if (entry.KangxiStrokes is int kxStrokes)
                {
                    // The reason mentions the normal count only when it differs; for example,
                    // Kangxi 4 with normal 3 gives "部首独立画数 4画（通常3画…）". Source is Radical even when
                    // the two values are equal.
                    string reason = kxStrokes != entry.NormalStrokes
                        ? $"部首独立画数 {kxStrokes}画（通常{entry.NormalStrokes}画・src={entry.Source}）"
                        : $"画数 {kxStrokes}画（部首特例なし・src={entry.Source}）";

                    return new Character(
                        InputGlyph: inputGlyph,
                        Glyph: inputGlyph,
                        Strokes: kxStrokes,
                        Source: StrokeSource.Radical,
                        SourceNote: reason,
                        IsSurname: isSurname);
                }
            }

            // 通常画数
            string normalReason = $"通常画数 {entry.NormalStrokes}画（src={entry.Source}）";

            // Reached under any rule other than Kangxi, or when the entry has no Kangxi count.
            return new Character(
                InputGlyph: inputGlyph,
                Glyph: inputGlyph,
                Strokes: entry.NormalStrokes,
                Source: StrokeSource.Bundled,
                SourceNote: normalReason,
                IsSurname: isSurname);
        }

        // 5. Unihan unihan_strokes.tsv（画数マスターに未収録の字の参考値）
        var unihan = UnihanStrokeData.Lookup(inputGlyph);
        // Unihan is consulted only when the kanji table has no entry. It applies the same Kangxi
        // preference to its own values, and both branches report Source Unihan, so Source alone
        // does not tell which count was taken.
        if (unihan is not null)
        {
            if (calc.RadicalStroke == RadicalStrokeMode.KangxiIndependent)
            {
                if (unihan.Value.Kangxi is int kx)
                {
                    return new Character(
                        InputGlyph: inputGlyph,
                        Glyph: inputGlyph,
                        Strokes: kx,
                        Source: StrokeSource.Unihan,
                        SourceNote: kx != unihan.Value.Normal
                            ? $"部首独立画数 {kx}画（通常{unihan.Value.Normal}画）"
                            : $"画数 {kx}画",
                        IsSurname: isSurname);
                }
            }

            return new Character(
                InputGlyph: inputGlyph,
                Glyph: inputGlyph,
                Strokes: unihan.Value.Normal,
                Source: StrokeSource.Unihan,
                SourceNote: $"通常画数 {unihan.Value.Normal}画",
                IsSurname: isSurname);
        }

        // 6. 未登録
        warnings.Add($"未登録の文字「{inputGlyph}」: 画数が確定できません。手動画数（override）を指定してください。");

        // The warning is added to the caller's list before returning. Strokes 0 marks an
        // unresolved character, not a real count.
        return new Character(
            InputGlyph: inputGlyph,
            Glyph: inputGlyph,
            Strokes: 0,
            Source: StrokeSource.Unknown,
            SourceNote: "未登録：手動画数を指定してください",
            IsSurname: isSurname);
    }

    /// <summary>
    /// 姓・名それぞれを解決して Character の配列を返す。
    /// </summary>
    public static (IReadOnlyList<Character> Surname, IReadOnlyList<Character> Given) ResolveName(
        NameProfile profile,
        CalculationProfile calc,
        List<string> warnings)
    {
        // Characters are resolved one by one, in order, and all of them share the same warnings
        // list. ToList forces the resolution here, so the warnings are filled before this method
        // returns.
        var surnameChars = profile.SurnameChars
            .Select(c => Resolve(c, isSurname: true, calc, profile.StrokeOverrides, warnings))
            .ToList();

        var givenChars = profile.GivenChars
            .Select(c => Resolve(c, isSurname: false, calc, profile.StrokeOverrides, warnings))
            .ToList();

        return (surnameChars, givenChars);
    }
}
