using System.Collections.Generic;

namespace SeimeiHandanPro.Presentation.Models;

/// <summary>異体字選択肢の表示モデルです。</summary>
public sealed record VariantOption(bool IsSurname, int CharIndex, string Glyph, int Strokes, string Display);

/// <summary>結果概要画面のキャラクター行 UI モデル。</summary>
public sealed record CharacterRow(string Position, string InputGlyph, string Glyph, int Strokes, string Element,
                                  string InYou, string Source, string SourceNote, bool IsUnknown,
                                  IReadOnlyList<VariantOption> Variants)
{
    /// <summary>異体字候補があるか。</summary>
    public bool HasVariants => Variants.Count > 0;
}

/// <summary>姓名判断結果画面の候補行。</summary>
public sealed record NamingCandidateRow(string Strokes, int Heaven, int Person, int Earth, int Outer, int Total,
                                        string Sansai, int Score, string Overall, string Summary);

/// <summary>セット間比較画面の行。</summary>
public sealed record RuleSetComparisonRow(string DisplayName, int Heaven, int Person, int Earth, int Outer,
                                          int Total, string Overall, string DifferenceMemo);
