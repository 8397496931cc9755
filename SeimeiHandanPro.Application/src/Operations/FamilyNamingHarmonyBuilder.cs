/*
 * Ranks proposed given-name stroke patterns for a family. Each candidate becomes a placeholder
 * chart built from the shared surname and calculation profiles, and the engine scores that chart
 * against every member's chart. Each row keeps those per-member cells with their rounded mean, and
 * rows come back with the best average first.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>名前提案。家族メンバーそれぞれとの候補の相性を並べた行。</summary>
public sealed record FamilyNamingCandidateRow(
    string GivenStrokesLabel,
    NamingCandidate Candidate,
    IReadOnlyList<FamilyNamingScoreCell> MemberScores,
    int AverageScore);

/// <summary>
/// 名前提案タブのスコア行を組む。
/// 各画数候補を仮の命式にし、各メンバーの命式との相性
/// （<see cref="ISeimeiCalculationEngine.Analyze"/> のスコアと運勢）を並べ、平均スコアを求める。
/// </summary>
public static class FamilyNamingHarmonyBuilder
{
    public static IReadOnlyList<FamilyNamingCandidateRow> Build(
        ISeimeiCalculationEngine engine,
        NameProfile surnameProfile,
        CalculationProfile calc,
        IReadOnlyList<NamingCandidate> candidates,
        IReadOnlyList<FamilyNamingMember> members)
    {
        ArgumentNullException.ThrowIfNull(engine);
        ArgumentNullException.ThrowIfNull(surnameProfile);
        ArgumentNullException.ThrowIfNull(calc);
        ArgumentNullException.ThrowIfNull(candidates);
        ArgumentNullException.ThrowIfNull(members);

        var rows = new List<FamilyNamingCandidateRow>();
        var index = 0;
        foreach (var cand in candidates)
        {
            // Counting starts at 1 and follows input order, so each chart name keeps its input
            // number after ranking.
            index++;
            // Strokes [5, 8] give the label "5-8", which is used in both the chart name and the
            // row.
            var givenLabel = string.Join("-", cand.GivenStrokes);
            var candidateChart = NamingCandidateAdapter.ToPlaceholderChart(
                surnameProfile, calc, cand, $"候補{index}（名{givenLabel}画）", SeimeiCalculationEngine.MasterVersion);
            var scoreCells = members.Select(m =>
            {
                var result = engine.Analyze(candidateChart, m.Chart);
                return new FamilyNamingScoreCell(m.DisplayName, result.Score, result.Fortune);
            }).ToList();
            // With no members the average is 0, because Average throws on an empty list. Otherwise
            // Math.Round rounds halves to even, so 72.5 becomes 72.
            var averageScore = scoreCells.Count == 0
                ? 0
                : (int)Math.Round(scoreCells.Average(c => c.Score));
            rows.Add(new FamilyNamingCandidateRow(givenLabel, cand, scoreCells, averageScore));
        }

        // 平均スコア降順（OrderByDescending は安定ソート）。
        return rows.OrderByDescending(r => r.AverageScore).ToList();
    }
}
