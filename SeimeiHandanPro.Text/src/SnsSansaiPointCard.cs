namespace SeimeiHandanPro.Text;

/// <summary>
/// SNS 用の三才ポイントカードに載せる内容。
/// </summary>
public sealed record SnsSansaiPointCard(
    string Pattern,
    string FortuneLabel,
    string RelationHeavenPerson,
    string RelationPersonEarth,
    string Tone);
