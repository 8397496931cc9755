/*
 * Holds two compared charts with their overall score and grade, per-grid and sansai sub-scores,
 * highlights and a summary.
 */
namespace SeimeiHandanPro.Core.Domain;

public sealed record SeimeiCompatibilityResult(
    SeimeiChart A,
    SeimeiChart B,
    int Score,
    Fortune Fortune,
    IReadOnlyList<string> Highlights,
    string Summary,
    int PersonScore,
    int TotalScore,
    int HeavenScore,
    int EarthScore,
    int OuterScore,
    int SansaiScore);
