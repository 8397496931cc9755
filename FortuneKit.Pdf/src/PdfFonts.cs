/*
 * Font registration for the reports. The bundled font files are registered when they are there;
 * without them an installed Japanese TrueType font is registered instead (Debian's
 * fonts-ipaexfont-mincho, Windows' Yu Mincho). Bold is simulated where the font has none.
 */
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

public static class PdfFonts
{
    private static readonly object Gate = new();
    private static readonly HashSet<string> Registered = new(StringComparer.Ordinal);

    private static IEnumerable<string> InstalledFallbacks()
    {
        yield return "/usr/share/fonts/opentype/ipaexfont-mincho/ipaexm.ttf";
        yield return "/usr/share/fonts/truetype/bizud-mincho/BIZUDMincho-Regular.ttf";
        yield return "/usr/share/fonts/opentype/ipafont-mincho/ipam.ttf";
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (windows.Length > 0) yield return Path.Combine(windows, "yumin.ttf");
    }

    /// <summary>
    /// <paramref name="fontsDirectory"/> の <paramref name="fileNames"/> のうち在るものを登録する（何度呼んでも 1 回）。
    /// 1 つも無ければ、インストール済みの日本語フォントを登録する。
    /// </summary>
    public static void EnsureRegistered(string family, string fontsDirectory, IReadOnlyList<string> fileNames)
    {
        lock (Gate)
        {
            if (Registered.Contains(family)) return;
            var files = fileNames.Select(f => Path.Combine(fontsDirectory, f)).Where(File.Exists).ToList();
            if (files.Count == 0 && InstalledFallbacks().FirstOrDefault(File.Exists) is { } fallback) files.Add(fallback);
            foreach (var file in files)
            {
                using var stream = File.OpenRead(file);
                FontManager.RegisterFont(stream);
            }
            Registered.Add(family);
        }
    }
}
