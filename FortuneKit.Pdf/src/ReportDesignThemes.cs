/*
 * The report's colours: a palette of seven "#RRGGBB" strings, the design theme that carries it
 * with the page colour, and the four standard themes chosen by id.
 */
namespace FortuneKit.Pdf;

/// <summary>鑑定書の配色（見出し・強調・朱・罫線・和紙・墨・薄墨）。</summary>
public sealed record PdfPalette(
    string Navy,
    string Accent,
    string Enji,
    string Line,
    string Washi,
    string Ink,
    string SubInk);

/// <summary>鑑定書のデザインテーマ。<paramref name="Paper"/> はページの地色。</summary>
public sealed record ReportDesignTheme(
    string Id,
    string Label,
    PdfPalette Palette,
    string CoverMotif,
    string Paper,
    bool PremiumOnly);

/// <summary>標準のデザインテーマ（紺・ワイン・深緑・墨）。</summary>
public static class ReportDesignThemes
{
    public static ReportDesignTheme KanpakuNavy { get; } = new(
        "kanpaku-navy", "寛白・紺（標準）",
        new PdfPalette("#1F3A5F", "#B08D57", "#8C2F39", "#D8D2C4", "#F4EFE4", "#1E1E1E", "#555049"),
        "kamon", "#FFFFFF", false);

    public static ReportDesignTheme KanpakuWine { get; } = new(
        "kanpaku-wine", "寛白・ワイン",
        new PdfPalette("#5E2132", "#B08D57", "#8C2F39", "#DCCFCB", "#F6EEEC", "#1E1E1E", "#5A4A4C"),
        "kamon", "#FFFFFF", false);

    public static ReportDesignTheme KanpakuForest { get; } = new(
        "kanpaku-forest", "寛白・深緑",
        new PdfPalette("#234A3A", "#A8925A", "#7E3B2C", "#D2D6C8", "#F0F2E9", "#1E1E1E", "#4F5449"),
        "kamon", "#FFFFFF", false);

    public static ReportDesignTheme KanpakuMono { get; } = new(
        "kanpaku-mono", "寛白・墨",
        new PdfPalette("#2B2B2B", "#7A7A7A", "#5A5A5A", "#D0D0D0", "#F2F2F2", "#111111", "#555555"),
        "kamon", "#FFFFFF", false);

    public static IReadOnlyList<ReportDesignTheme> All { get; } = [KanpakuNavy, KanpakuWine, KanpakuForest, KanpakuMono];

    /// <summary>ID（大文字小文字を区別しない）のテーマ。null・未知の ID は紺。</summary>
    public static ReportDesignTheme Resolve(string? id) =>
        All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase)) ?? KanpakuNavy;
}
