/*
 * One warned grid (凶 or 大凶) that KyokusuAdvisor found, with the life stage it stands for and the
 * advice text.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Services;

public sealed record KyokusuAlert(
    GridKind Kind,
    string StageName,
    int Strokes,
    int LookupNumber,
    Fortune Fortune,
    string Advice)
{
    public string KindName => SeimeiCodes.Kanji(Kind);

    public bool IsSevere => Fortune == Fortune.大凶;
}
