/*
 * The Japanese labels of the four axes of the user-defined rule set, for the editor's combo boxes,
 * and the way back from a label to the enum value.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// Each axis lists its values in display order. The first entry is the default that Parse falls
/// back to.
/// </summary>
public static class RuleSetAxisLabels
{
    public static readonly IReadOnlyList<(GlyphStyleMode Value, string Label)> GlyphStyle =
        [(GlyphStyleMode.Kyujitai, "旧字体・正字"), (GlyphStyleMode.Shinjitai, "新字体")];

    public static readonly IReadOnlyList<(RadicalStrokeMode Value, string Label)> RadicalStroke =
        [(RadicalStrokeMode.KangxiIndependent, "部首独立（康熙字典）"), (RadicalStrokeMode.DictionaryNormal, "部首通常（字典の画数）")];

    public static readonly IReadOnlyList<(ReisuMode Value, string Label)> Reisu =
        [(ReisuMode.Enabled, "霊数あり"), (ReisuMode.Disabled, "霊数なし")];

    public static readonly IReadOnlyList<(GaikakuMode Value, string Label)> Gaikaku =
        [(GaikakuMode.TotalMinusPerson, "総格−人格"), (GaikakuMode.HeadPlusTail, "姓の頭字＋名の末字")];

    /// <summary>
    /// Labels keep the axis order, so position i in the result is the label of axis[i].
    /// </summary>
    public static IReadOnlyList<string> Labels<T>(IReadOnlyList<(T Value, string Label)> axis) where T : struct, Enum =>
        axis.Select(x => x.Label).ToList();

    /// <summary>
    /// Throws InvalidOperationException when the value is missing from the axis, because First has
    /// no fallback, unlike Parse.
    /// </summary>
    public static string LabelOf<T>(IReadOnlyList<(T Value, string Label)> axis, T value) where T : struct, Enum =>
        axis.First(x => EqualityComparer<T>.Default.Equals(x.Value, value)).Label;

    /// <summary>ラベルに当たる値。どれにも当たらなければ先頭（既定）の値。</summary>
    public static T Parse<T>(IReadOnlyList<(T Value, string Label)> axis, string label) where T : struct, Enum =>
        axis.FirstOrDefault(x => x.Label == label, axis[0]).Value;
}
