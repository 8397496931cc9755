// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
// Fonts: the app registers TrueType files; PDFsharp's font resolver serves them by weight and
// simulates bold where no heavy enough face is registered. With none registered, an installed
// Japanese TrueType font is taken (Debian fonts-ipaexfont-mincho, or Windows' Yu Mincho).
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace QuestPDF.Drawing;

public static class FontManager
{
    /// <summary>Registers a TrueType font; its weight is read from the font (OS/2 usWeightClass).</summary>
    public static void RegisterFont(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        FontRegistry.Add(copy.ToArray());
    }
}

internal sealed class FontRegistry : IFontResolver
{
    private const string Prefix = "QuestPDF#";
    private static readonly object Gate = new();
    private static readonly List<(int Weight, byte[] Data)> Faces = [];
    private static readonly Dictionary<(int, string), double> Widths = [];
    private static XGraphics? measure;
    private static bool installed;

    private static IEnumerable<string> KnownFiles()
    {
        yield return "/usr/share/fonts/opentype/ipaexfont-mincho/ipaexm.ttf";
        yield return "/usr/share/fonts/truetype/bizud-mincho/BIZUDMincho-Regular.ttf";
        yield return "/usr/share/fonts/opentype/ipafont-mincho/ipam.ttf";
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (windows.Length > 0) yield return Path.Combine(windows, "yumin.ttf");
    }

    public static string Family(int weight) => Prefix + weight;

    public static void Add(byte[] data)
    {
        lock (Gate)
        {
            Faces.Add((ReadWeight(data), data));
            Widths.Clear();
        }
    }

    /// <summary>Sets PDFsharp's resolver once and makes sure there is a font to serve.</summary>
    public static void Install()
    {
        lock (Gate)
        {
            if (!installed)
            {
                GlobalFontSettings.FontResolver = new FontRegistry();
                installed = true;
            }
            if (Faces.Count > 0) return;
            var file = KnownFiles().FirstOrDefault(File.Exists) ?? FindJapaneseFont()
                ?? throw new InvalidOperationException(
                    "No font registered and no Japanese TrueType font found; install fonts-ipaexfont-mincho (Debian) or register one with FontManager.RegisterFont.");
            Faces.Add((400, File.ReadAllBytes(file)));
        }
    }

    private static string? FindJapaneseFont()
    {
        var name = new Regex("ipa|mincho|gothic|takao|bizud|japan", RegexOptions.IgnoreCase);
        return new[] { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) }
            .Where(d => d.Length > 0 && Directory.Exists(d))
            .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories))
            .Order(StringComparer.Ordinal)
            .FirstOrDefault(f => name.IsMatch(Path.GetFileName(f)));
    }

    /// <summary>Width of <paramref name="text"/> at 1 pt in the face serving <paramref name="weight"/>.</summary>
    public static double EmWidth(string text, int weight)
    {
        lock (Gate)
        {
            var sum = 0d;
            for (var i = 0; i < text.Length; i++)
            {
                var glyph = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? text.Substring(i++, 2) : text[i].ToString();
                if (!Widths.TryGetValue((weight, glyph), out var width))
                {
                    measure ??= XGraphics.CreateMeasureContext(new XSize(595, 842), XGraphicsUnit.Point, XPageDirection.Downwards);
                    Widths[(weight, glyph)] = width = measure.MeasureString(glyph, new XFont(Family(weight), 100, XFontStyleEx.Regular)).Width / 100;
                }
                sum += width;
            }
            return sum;
        }
    }

    /// <summary>usWeightClass of the OS/2 table (400 when the font has none).</summary>
    private static int ReadWeight(byte[] font)
    {
        int U16(int at) => at + 2 <= font.Length ? font[at] << 8 | font[at + 1] : 0;
        int U32(int at) => U16(at) << 16 | U16(at + 2);
        var start = font.Length > 16 && font[0] == 't' && font[1] == 't' && font[2] == 'c' && font[3] == 'f' ? U32(12) : 0;
        for (var i = 0; i < U16(start + 4); i++)
        {
            var record = start + 12 + 16 * i;
            if (record + 16 <= font.Length && font[record] == 'O' && font[record + 1] == 'S' && font[record + 2] == '/' && font[record + 3] == '2')
                return U16(U32(record + 8) + 4) is var w and > 0 ? w : 400;
        }
        return 400;
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var weight = familyName.StartsWith(Prefix, StringComparison.Ordinal) && int.TryParse(familyName[Prefix.Length..], out var w) ? w : 400;
        if (bold) weight = Math.Max(weight, 700);
        lock (Gate)
        {
            if (Faces.Count == 0) return null;
            // The heaviest face not heavier than asked for, else the lightest one.
            var index = Enumerable.Range(0, Faces.Count).Where(i => Faces[i].Weight <= weight).OrderByDescending(i => Faces[i].Weight).DefaultIfEmpty(-1).First();
            if (index < 0) index = Enumerable.Range(0, Faces.Count).MinBy(i => Faces[i].Weight);
            return new FontResolverInfo("QuestPDF-face-" + index, weight - Faces[index].Weight >= 200, false);
        }
    }

    public byte[]? GetFont(string faceName)
    {
        lock (Gate)
            return int.TryParse(faceName["QuestPDF-face-".Length..], out var i) && i < Faces.Count ? Faces[i].Data : null;
    }
}
