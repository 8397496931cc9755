/*
 * Stores one computed grid, and its kanji label is looked up from the kind on each read.
 */
using FortuneKit.Domain;

namespace SeimeiHandanPro.Core.Domain;

public sealed record GridValue(
    GridKind Kind,
    int Strokes,
    int LookupNumber,
    Fortune Fortune,
    FiveElement Element,
    InYouKind InYou,
    string Meaning,
    string Note)
{
    public string KindName => SeimeiCodes.Kanji(Kind);
}
