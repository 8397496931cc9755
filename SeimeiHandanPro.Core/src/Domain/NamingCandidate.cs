namespace SeimeiHandanPro.Core.Domain;

/// <summary>
/// 候補生成条件
/// </summary>
public sealed record NamingRequest(
    int GivenCharCount,
    int MinStrokePerChar = 1,
    int MaxStrokePerChar = 24,
    bool RequireSansaiKichi = true,
    IReadOnlyList<int>? AvoidNumbers = null,
    int MaxResults = 30);

/// <summary>
/// 候補名
/// </summary>
public sealed record NamingCandidate(
    IReadOnlyList<int> GivenStrokes,
    FiveGrids Grids,
    Sansai Sansai,
    int Score,
    Fortune Overall,
    string Summary);
