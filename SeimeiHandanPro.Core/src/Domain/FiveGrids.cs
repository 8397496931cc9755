/*
 * Records that hold computed name-fortune results: five grids that can be looked up by kind, the
 * element and yin-yang harmony results, and a chart that combines them with the input, the rule
 * profile and the characters.
 */
namespace SeimeiHandanPro.Core.Domain;

public sealed record FiveGrids(
    GridValue Heaven,
    GridValue Person,
    GridValue Earth,
    GridValue Outer,
    GridValue Total)
{
    public IReadOnlyList<GridValue> All => [Heaven, Person, Earth, Outer, Total];

    /// <summary>
    /// Searches All from Heaven to Total and returns the first grid with the given kind; it throws
    /// if no grid has that kind.
    /// </summary>
    public GridValue this[GridKind kind] => All.First(g => g.Kind == kind);
}

public sealed record Sansai(
    FiveElement Heaven,
    FiveElement Person,
    FiveElement Earth,
    Fortune Fortune,
    string Pattern,
    string Note);

public sealed record InYouLayout(
    IReadOnlyList<InYouKind> Sequence,
    string Pattern,
    Fortune Fortune,
    string Note);

public sealed record SeimeiChart(
    NameProfile Input,
    CalculationProfile Profile,
    IReadOnlyList<Character> SurnameCharacters,
    IReadOnlyList<Character> GivenCharacters,
    FiveGrids Grids,
    Sansai Sansai,
    InYouLayout InYou,
    int TotalStrokes,
    Fortune OverallFortune,
    IReadOnlyList<string> Warnings,
    string MasterVersion)
{
    public IEnumerable<Character> AllCharacters => SurnameCharacters.Concat(GivenCharacters);

    public string RuleSetId => Profile.RuleSetId;

    public string DisplayName => Input.DisplayName;

    /// <summary>
    /// True when any surname or given character is unknown, and false when both lists are empty.
    /// </summary>
    public bool HasUnknownCharacters => AllCharacters.Any(c => c.IsUnknown);
}
