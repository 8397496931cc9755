/*
 * Stroke counts are mapped to a five-element and a yin-or-yang value, and element pairs are tested
 * against the feeding and overcoming cycles; the helpers keep no state, so call order does not
 * matter.
 */
namespace SeimeiHandanPro.Core.Domain;

public enum GridKind
{
    Heaven, Person, Earth, Outer, Total
}

public enum FiveElement
{
    木, 火, 土, 金, 水
}

public enum InYouKind
{
    陽,
    陰
}

public enum Fortune
{
    大吉,
    吉,
    半吉,
    凶,
    大凶,
    未確定
}

public enum GaikakuMode
{
    TotalMinusPerson,
    HeadPlusTail
}

public enum GlyphStyleMode
{
    Kyujitai,
    Shinjitai
}

public enum Kikkyo81Mode
{
    Standard
}

public enum RadicalStrokeMode
{
    KangxiIndependent,
    DictionaryNormal
}

public enum ReisuMode
{
    Enabled,
    Disabled
}

public enum StrokeSource
{
    Bundled,
    Kyujitai,
    Radical,
    Kana,
    Unihan,
    Manual,
    Unknown
}

public static class SeimeiCodes
{
    public static readonly IReadOnlyList<GridKind> AllGrids =
        [GridKind.Heaven, GridKind.Person, GridKind.Earth, GridKind.Outer, GridKind.Total];

    public static string Kanji(this GridKind kind) => kind switch
    {
        GridKind.Heaven => "天格",
        GridKind.Person => "人格",
        GridKind.Earth => "地格",
        GridKind.Outer => "外格",
        GridKind.Total => "総格",
        _ => kind.ToString()
    };

    public static string Kanji(this FiveElement element) => element.ToString();

    public static FiveElement ElementOf(int strokes)
    {
        // The double modulo keeps the last digit in 0..9 for negative counts too: -3 gives 7, so
        // 金; 13 gives 3, so 火; 0 and 10 fall to 水.
        var mod = ((strokes % 10) + 10) % 10;

        return mod switch
        {
            1 or 2 => FiveElement.木,
            3 or 4 => FiveElement.火,
            5 or 6 => FiveElement.土,
            7 or 8 => FiveElement.金,
            _ => FiveElement.水
        };
    }

    public static InYouKind InYouOf(int strokes)
    {
        // A negative odd count leaves remainder -1 in C#, so it is classed 陰, not 陽.
        return strokes % 2 == 1 ? InYouKind.陽 : InYouKind.陰;
    }

    public static bool Generates(this FiveElement a, FiveElement b)
    {
        // Only the listed direction matches: 木 feeds 火, but 火.Generates(木) is false and an element
        // never feeds itself.
        return (a, b) is
            (FiveElement.木, FiveElement.火) or
            (FiveElement.火, FiveElement.土) or
            (FiveElement.土, FiveElement.金) or
            (FiveElement.金, FiveElement.水) or
            (FiveElement.水, FiveElement.木);
    }

    public static bool Overcomes(this FiveElement a, FiveElement b)
    {
        // Equal elements never overcome each other, so callers must test equality separately.
        return (a, b) is
            (FiveElement.木, FiveElement.土) or
            (FiveElement.土, FiveElement.水) or
            (FiveElement.水, FiveElement.火) or
            (FiveElement.火, FiveElement.金) or
            (FiveElement.金, FiveElement.木);
    }
}
