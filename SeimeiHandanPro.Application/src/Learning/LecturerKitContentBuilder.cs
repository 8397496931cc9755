/*
 * Builds the lecturer kit's worksheet and quiz from one sample chart. The beginner kit covers the
 * stroke counts and the person grid (人格); the intermediate kit covers all five grids, the
 * 81-number lookup and the three talents (三才). The first step, the stroke counts, is the worked
 * example and keeps its result; every later step is masked, so the students' sheet leaves its
 * conclusion blank while the rule and the derivation stay printed.
 */
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Learning;

/// <summary>講師キットの穴埋めワークシートと練習問題を組む。</summary>
public static class LecturerKitContentBuilder
{
    private static readonly string[] ChoiceLabels = ["ア", "イ", "ウ", "エ"];

    public static IReadOnlyList<LecturerKitStepDto> BuildSteps(SeimeiChart chart, LecturerKitLevel level)
    {
        var explained = CalculationExplainer.Explain(chart);
        var steps = level == LecturerKitLevel.Intermediate
            ? explained.Take(4).ToList()
            : [explained[0], PersonStep(chart), PersonFortuneStep(chart)];
        return steps
            .Select((s, i) => new LecturerKitStepDto((i + 1).ToString(), s.Title, s.Rule, s.Derivation, s.Result, IsMasked: i > 0))
            .ToList();
    }

    public static IReadOnlyList<LecturerKitQuizDto> BuildQuiz(SeimeiChart chart, LecturerKitLevel level)
    {
        var g = chart.Grids;
        var quiz = new List<LecturerKitQuizDto>
        {
            StrokeQuestion(1, g.Person, "人格は姓の末字と名の頭字の画数を足して求めます。"),
            FortuneQuestion(2, g.Person),
        };
        if (level == LecturerKitLevel.Intermediate)
        {
            quiz.Add(StrokeQuestion(3, g.Total, "総格は姓名すべての画数の合計です（霊数は加えません）。"));
            quiz.Add(StrokeQuestion(4, g.Earth, "地格は名の画数の合計です（1字名は流派により霊数1を補います）。"));
            quiz.Add(SansaiQuestion(5, chart.Sansai));
        }

        return quiz;
    }

    private static CalculationStep PersonStep(SeimeiChart chart)
    {
        var tail = chart.SurnameCharacters.Count > 0 ? chart.SurnameCharacters[^1].Strokes : 0;
        var head = chart.GivenCharacters.Count > 0 ? chart.GivenCharacters[0].Strokes : 0;
        return new CalculationStep(2, "人格を求める", "人格（主運）は姓の末字と名の頭字の画数の和です。霊数は加えません。",
            $"人格＝{tail}＋{head}", $"人格 {chart.Grids.Person.Strokes}画");
    }

    private static CalculationStep PersonFortuneStep(SeimeiChart chart)
    {
        var p = chart.Grids.Person;
        return new CalculationStep(3, "人格の吉凶を読む", "人格の画数を 81 数理に当てはめて吉凶を読みます。",
            $"人格 {p.Strokes}画 → {p.LookupNumber}番", $"{p.Fortune}（{p.Meaning}）");
    }

    private static LecturerKitQuizDto StrokeQuestion(int no, GridValue grid, string explanation)
    {
        var correct = grid.Strokes;
        var options = new[] { correct, correct + 1, correct + 2, correct > 1 ? correct - 1 : correct + 3 };
        return Question(no, $"この名前の{grid.KindName}は何画でしょう？",
            options.Select(o => $"{o}画").ToList(), $"{correct}画", explanation);
    }

    private static LecturerKitQuizDto FortuneQuestion(int no, GridValue grid)
    {
        var correct = grid.Fortune.ToString();
        var options = new[] { Fortune.大吉, Fortune.吉, Fortune.半吉, Fortune.凶, Fortune.大凶 }
            .Select(f => f.ToString())
            .Where(f => f != correct)
            .Take(3)
            .Prepend(correct)
            .ToList();
        return Question(no, $"{grid.KindName} {grid.Strokes}画の吉凶はどれでしょう？", options, correct,
            $"{grid.Strokes}画は 81 数理で「{grid.Meaning}」とされ、{correct}です。");
    }

    private static LecturerKitQuizDto SansaiQuestion(int no, Sansai sansai)
    {
        var correct = sansai.Pattern;
        var shifted = new[] { 1, 2, 3 }
            .Select(k => string.Concat(new[] { sansai.Heaven, sansai.Person, sansai.Earth }
                .Select(e => (FiveElement)(((int)e + k) % 5))))
            .ToList();
        return Question(no, "この名前の三才配置（天・人・地の五行）はどれでしょう？", [correct, .. shifted], correct,
            $"天格・人格・地格の一の位から五行を出すと {correct} となり、{sansai.Fortune}です。");
    }

    /// <summary>
    /// The correct option is placed by the question number, so answers move around the four
    /// positions from question to question.
    /// </summary>
    private static LecturerKitQuizDto Question(int no, string question, IReadOnlyList<string> options, string answer, string explanation)
    {
        var shift = (no - 1) % options.Count;
        var ordered = options.Skip(options.Count - shift).Concat(options.Take(options.Count - shift)).ToList();
        var choices = ordered
            .Select((text, i) => new LecturerKitQuizChoiceDto(ChoiceLabels[i], text, text == answer))
            .ToList();
        var label = choices.First(c => c.IsCorrect).Label;
        return new LecturerKitQuizDto(no.ToString(), question, choices, $"{label}　{answer}", explanation);
    }
}
