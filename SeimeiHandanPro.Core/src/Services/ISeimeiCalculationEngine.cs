/*
 * Callers reach chart calculation, given-name suggestion from a surname and couple comparison only
 * through this contract; ElementRelationKind names the feed, overcome or same relation between
 * elements.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// Core計算エンジンの入口。
/// UIやJSONから直接計算せず、この契約経由で使う。
/// </summary>
public interface ISeimeiCalculationEngine
{
    SeimeiChart Calculate(NameProfile profile, CalculationProfile calc);

    IReadOnlyList<NamingCandidate> SuggestGivenNames(
        NameProfile surname,
        CalculationProfile calc,
        NamingRequest request);

    SeimeiCompatibilityResult Analyze(SeimeiChart a, SeimeiChart b);
}

public enum ElementRelationKind
{
    Generates,
    Overcomes,
    Same
}
