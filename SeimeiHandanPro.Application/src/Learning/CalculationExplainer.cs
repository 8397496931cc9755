/*
 * Explains how a computed chart came about, in six steps with the chart's own numbers: the stroke
 * count of each character, the five grids, the 81-number lookup, the three-talent (sansai)
 * elements, the yin-yang layout and the overall judgement. Nothing is recalculated: every number
 * is read from the chart, and the spiritual number (reisu) is the difference between a grid and
 * the character sum it rests on.
 */
using System.Text;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Learning;

/// <summary>計算の手順 1 つ（番号・見出し・規則・この鑑定での導出・結論）。</summary>
public sealed record CalculationStep(int Index, string Title, string Rule, string Derivation, string Result);

/// <summary>命式の計算過程を、その鑑定の実際の数値で手順ごとに説明する。</summary>
public static class CalculationExplainer
{
    /// <summary>
    /// The steps come back in a fixed order with indices 1 to 6; each helper reads only from the
    /// chart.
    /// </summary>
    public static IReadOnlyList<CalculationStep> Explain(SeimeiChart chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        return
        [
            StrokeStep(chart),
            GridStep(chart),
            Kikkyo81Step(chart),
            SansaiStep(chart),
            InYouStep(chart),
            OverallStep(chart),
        ];
    }

    /// <summary>AI への根拠として渡す、同じ手順の平文。</summary>
    public static string ToGroundingText(SeimeiChart chart)
    {
        var sb = new StringBuilder();
        foreach (var step in Explain(chart))
        {
            // Multi-line derivations are joined with " / " so each step stays on one line.
            sb.AppendLine($"手順{step.Index} {step.Title}：{step.Derivation.Replace("\n", " / ")} → {step.Result}");
        }

        // TrimEnd removes the newline after the last step.
        return sb.ToString().TrimEnd();
    }

    private static CalculationStep StrokeStep(SeimeiChart chart)
    {
        // Each character gets one line, with its source note in brackets only when the note is not
        // blank.
        var lines = chart.AllCharacters
            .Select(c => $"{(c.IsSurname ? "姓" : "名")}「{Glyph(c)}」{c.Strokes}画" + (string.IsNullOrWhiteSpace(c.SourceNote) ? "" : $"（{c.SourceNote}）"));
        return new CalculationStep(
            1,
            "各字の画数を確定する",
            $"採用流派「{chart.Profile.DisplayName}」の字体・部首の数え方で、姓名の各字の画数を決めます。",
            string.Join("\n", lines),
            $"姓 {Sum(chart.SurnameCharacters)}画・名 {Sum(chart.GivenCharacters)}画（合計 {chart.TotalStrokes}画）");
    }

    private static CalculationStep GridStep(SeimeiChart chart)
    {
        var g = chart.Grids;
        var surname = Sum(chart.SurnameCharacters);
        var given = Sum(chart.GivenCharacters);
        // The spirit number is the part of the grid beyond its character sum: a one-character
        // surname of 5 strokes with a heaven grid of 6 gives 1.
        var heavenReisu = g.Heaven.Strokes - surname;
        var earthReisu = g.Earth.Strokes - given;
        // An empty surname or given name counts as 0 strokes in the person-grid line.
        var tail = chart.SurnameCharacters.Count > 0 ? chart.SurnameCharacters[^1].Strokes : 0;
        var head = chart.GivenCharacters.Count > 0 ? chart.GivenCharacters[0].Strokes : 0;
        // In the total-based form the printed minuend adds back both spirit numbers: total 30,
        // heaven spirit number 1 and person 20 print "31−20".
        var outer = chart.Profile.Gaikaku == GaikakuMode.HeadPlusTail
            ? $"外格＝姓頭＋名尾 ＝ {g.Outer.Strokes}画"
            : $"外格＝総格{(heavenReisu + earthReisu > 0 ? "（霊数込み）" : "")}−人格 ＝ {g.Total.Strokes + heavenReisu + earthReisu}−{g.Person.Strokes} ＝ {g.Outer.Strokes}画";
        // Plus and Reisu print only positive spirit numbers, so a plain sum shows no "+0".
        var derivation = string.Join("\n",
            $"天格＝姓の合計{Reisu(heavenReisu)} ＝ {surname}{Plus(heavenReisu)} ＝ {g.Heaven.Strokes}画",
            $"人格＝姓の末字＋名の頭字 ＝ {tail}＋{head} ＝ {g.Person.Strokes}画",
            $"地格＝名の合計{Reisu(earthReisu)} ＝ {given}{Plus(earthReisu)} ＝ {g.Earth.Strokes}画",
            outer,
            $"総格＝姓名すべての合計 ＝ {surname}＋{given} ＝ {g.Total.Strokes}画");
        return new CalculationStep(
            2,
            "五格を求める",
            "天格＝姓の合計、人格＝姓の末字＋名の頭字、地格＝名の合計、総格＝姓名の合計、外格は流派の式で求めます。1字の姓・名には流派により霊数1を補います（総格には加えません）。",
            derivation,
            $"天格{g.Heaven.Strokes}・人格{g.Person.Strokes}・地格{g.Earth.Strokes}・外格{g.Outer.Strokes}・総格{g.Total.Strokes}");
    }

    private static CalculationStep Kikkyo81Step(SeimeiChart chart)
    {
        // The arrow and lookup number appear only when the lookup number differs from the strokes.
        var lines = chart.Grids.All.Select(v =>
            $"{v.KindName} {v.Strokes}画" + (v.LookupNumber != v.Strokes ? $" → {v.LookupNumber}番" : "") + $"：{v.Fortune}（{v.Meaning}）");
        return new CalculationStep(
            3,
            "81数理で吉凶を読む",
            "各格の画数を 1〜81 の数理に当てはめて吉凶を読みます。81 を超える数は 80 を引いて畳みます。",
            string.Join("\n", lines),
            $"人格 {chart.Grids.Person.Fortune}・総格 {chart.Grids.Total.Fortune}");
    }

    private static CalculationStep SansaiStep(SeimeiChart chart)
    {
        var g = chart.Grids;
        var s = chart.Sansai;
        return new CalculationStep(
            4,
            "三才の流れを見る",
            "天格・人格・地格の一の位から五行（1,2木／3,4火／5,6土／7,8金／9,0水）を出し、天→人→地の相生・相剋を見ます。",
            $"天格{g.Heaven.Strokes}→{s.Heaven}、人格{g.Person.Strokes}→{s.Person}、地格{g.Earth.Strokes}→{s.Earth}\n{s.Note}",
            $"三才 {s.Pattern}（{s.Fortune}）");
    }

    private static CalculationStep InYouStep(SeimeiChart chart)
    {
        var chars = chart.AllCharacters
            .Select(c => $"「{Glyph(c)}」{c.Strokes}画＝{(c.InYou == InYouKind.陽 ? "陽○" : "陰●")}");
        return new CalculationStep(
            5,
            "陰陽の配置を見る",
            "各字の画数が奇数なら陽○、偶数なら陰●とし、偏らず適度に交互かを見ます。",
            string.Join("、", chars) + $"\n{chart.InYou.Note}",
            $"陰陽 {chart.InYou.Pattern}（{chart.InYou.Fortune}）");
    }

    private static CalculationStep OverallStep(SeimeiChart chart)
    {
        var g = chart.Grids;
        // The weights are printed text only; the overall fortune is read from the chart.
        return new CalculationStep(
            6,
            "総合判定",
            "人格（主運）を最も重く、総格・三才を次に、外格・地格を補助に加重して総合の吉凶を出します。天格は家系の参考として加えません。",
            $"人格 {g.Person.Fortune}×3、総格 {g.Total.Fortune}×2、三才 {chart.Sansai.Fortune}×2、外格 {g.Outer.Fortune}×1、地格 {g.Earth.Fortune}×1",
            $"総合 {chart.OverallFortune}");
    }

    /// <summary>
    /// An empty list sums to 0.
    /// </summary>
    private static int Sum(IReadOnlyList<Character> characters) => characters.Sum(c => c.Strokes);

    /// <summary>
    /// Falls back to the glyph as typed when no glyph was resolved.
    /// </summary>
    private static string Glyph(Character c) => string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph;

    private static string Reisu(int reisu) => reisu > 0 ? "＋霊数" : "";

    /// <summary>
    /// For example, a spirit number of 1 prints "＋1", and 0 prints nothing.
    /// </summary>
    private static string Plus(int reisu) => reisu > 0 ? $"＋{reisu}" : "";
}
