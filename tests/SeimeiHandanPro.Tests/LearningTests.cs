/*
 * Tests the learning helpers against one chart for 林 太郎 made with the Kumazaki profile. The
 * helpers are CalculationExplainer's six numbered steps and grounding text, and
 * LecturerKitContentBuilder's worksheet steps and quizzes at beginner and intermediate level. Most
 * expected strings are built from the chart's own strokes, fortunes and sansai pattern. Only the
 * surname's 8 strokes and the added 霊数 of 1 appear as literal numbers.
 */
using FortuneKit.Domain;
using SeimeiHandanPro.Application.Learning;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Tests;

public class LearningTests
{
    /// <summary>
    /// The chart is static, so all three tests check their helpers against the same calculated
    /// numbers.
    /// </summary>
    private static readonly SeimeiChart Chart = new SeimeiCalculationEngine().Calculate(
        new NameProfile("林", "太郎", "はやし", "たろう", null, Gender.Male), new CalculationProfile("SEIMEI_KUMAZAKI", "熊崎式（標準）"));

    [Fact]
    public void Explainer_walks_the_six_steps_with_the_charts_numbers()
    {
        var steps = CalculationExplainer.Explain(Chart);
        var g = Chart.Grids;

        // Steps are numbered from 1, not from 0.
        Assert.Equal([1, 2, 3, 4, 5, 6], steps.Select(s => s.Index));
        Assert.Contains("「林」8画", steps[0].Derivation);
        // 林 is a one-character surname, and the derivation for 天格 adds a 霊数 of 1 to its 8 strokes
        // before giving the chart's heaven count.
        Assert.Contains($"天格＝姓の合計＋霊数 ＝ 8＋1 ＝ {g.Heaven.Strokes}画", steps[1].Derivation);
        Assert.Equal($"天格{g.Heaven.Strokes}・人格{g.Person.Strokes}・地格{g.Earth.Strokes}・外格{g.Outer.Strokes}・総格{g.Total.Strokes}", steps[1].Result);
        Assert.Equal($"三才 {Chart.Sansai.Pattern}（{Chart.Sansai.Fortune}）", steps[3].Result);
        Assert.Equal($"総合 {Chart.OverallFortune}", steps[5].Result);

        // The grounding text has one line per step joined by '\n'. It therefore splits into six
        // lines, and the last one ends with the overall fortune.
        var grounding = CalculationExplainer.ToGroundingText(Chart).Split('\n');
        Assert.Equal(6, grounding.Length);
        Assert.EndsWith($"→ 総合 {Chart.OverallFortune}", grounding[5]);
    }

    [Fact]
    public void Lecturer_kit_masks_every_step_after_the_worked_example()
    {
        var beginner = LecturerKitContentBuilder.BuildSteps(Chart, LecturerKitLevel.Beginner);
        // Step numbers are strings; at beginner level the kit has three steps.
        Assert.Equal(["1", "2", "3"], beginner.Select(s => s.No));
        // Only the first step, the worked example, is shown; every later step is masked for the
        // student to fill in.
        Assert.Equal([false, true, true], beginner.Select(s => s.IsMasked));
        // A masked step still carries its result, here the 人格 strokes, so the answer is available
        // to the lecturer.
        Assert.Equal($"人格 {Chart.Grids.Person.Strokes}画", beginner[1].Result);

        var intermediate = LecturerKitContentBuilder.BuildSteps(Chart, LecturerKitLevel.Intermediate);
        Assert.Equal(4, intermediate.Count);
        // The intermediate level adds a fourth step, 三才, and keeps the first step as the only
        // unmasked one, so three are masked.
        Assert.Equal(3, intermediate.Count(s => s.IsMasked));
        Assert.Equal("三才の流れを見る", intermediate[3].Title);
    }

    [Fact]
    public void Lecturer_kit_quiz_has_one_right_answer_per_question()
    {
        var beginner = LecturerKitContentBuilder.BuildQuiz(Chart, LecturerKitLevel.Beginner);
        var intermediate = LecturerKitContentBuilder.BuildQuiz(Chart, LecturerKitLevel.Intermediate);

        Assert.Equal(2, beginner.Count);
        Assert.Equal(5, intermediate.Count);
        Assert.All(intermediate, q =>
        {
            // Every intermediate question offers four choices with four different texts, so no
            // distractor repeats the answer.
            Assert.Equal(4, q.Choices.Select(c => c.Text).Distinct().Count());
            var right = Assert.Single(q.Choices, c => c.IsCorrect);
            // AnswerText joins the correct choice's label and text with a full-width space.
            Assert.Equal($"{right.Label}　{right.Text}", q.AnswerText);
        });
        // The first beginner question asks for the 人格 stroke count, and its correct choice carries
        // the 画 suffix.
        Assert.Equal($"{Chart.Grids.Person.Strokes}画", beginner[0].Choices.Single(c => c.IsCorrect).Text);
        // The fifth intermediate question asks for the chart's 三才 pattern.
        Assert.Equal(Chart.Sansai.Pattern, intermediate[4].Choices.Single(c => c.IsCorrect).Text);
    }
}
