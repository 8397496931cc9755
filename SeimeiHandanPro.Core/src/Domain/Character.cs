/*
 * Yin-yang and element are derived from the stroke count each time they are read and are never
 * stored.
 */
using FortuneKit.Domain;

namespace SeimeiHandanPro.Core.Domain;

/// <summary>文字正規化と画数解決の単位。入力字形と正規化後の字形、画数とその出典を保持する。</summary>
public sealed record Character(
    string InputGlyph,
    string Glyph,
    int Strokes,
    StrokeSource Source,
    string SourceNote,
    bool IsSurname = false)
{
    public InYouKind InYou => SeimeiCodes.InYouOf(Strokes);
    public FiveElement Element => SeimeiCodes.ElementOf(Strokes);
    /// <summary>
    /// InYou and Element are still computed for characters whose source is unknown.
    /// </summary>
    public bool IsUnknown => Source == StrokeSource.Unknown;
}
