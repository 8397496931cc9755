/*
 * Resolves a PDF report design theme by identifier, checking the two premium-only themes
 * case-insensitively first and handing any unmatched id, null included, to
 * ReportDesignThemes.Resolve.
 */
using FortuneKit.Pdf;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// 命心判断PROの<b>プレミアム限定</b>PDFデザインテーマ。
/// 未知のテーマ ID は標準テーマの解決へ委ねる。
/// </summary>
public static class SeimeiHandanProPremiumDesignThemes
{
    private const bool IsPremiumBuild = true;

    /// <summary>プレミアム限定テーマを優先して解決し、該当が無ければ標準テーマへ委ねる。</summary>
    public static ReportDesignTheme Resolve(string? id)
        => PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase))
           ?? ReportDesignThemes.Resolve(id);

    /// <summary>墨×朱（プレミアム）。</summary>
    public static ReportDesignTheme SumiShu { get; } = new(
        Id: "sumi-shu",
        Label: "墨朱（墨×朱・プレミアム限定）",
        Palette: new PdfPalette("#1F1F1F", "#B23B23", "#8C2F1F",
            "#D6D0C4", "#EDEAE2", "#141414", "#454540"),
        CoverMotif: "",
        Paper: "#F5F3EE",
        PremiumOnly: true);

    /// <summary>生成り×藍（プレミアム）。</summary>
    public static ReportDesignTheme KinariAi { get; } = new(
        Id: "kinari-ai",
        Label: "生成り藍（生成り×藍・プレミアム限定）",
        Palette: new PdfPalette("#22406B", "#5C7A9E", "#2E4F7C",
            "#DCD3BE", "#F7F1E1", "#1C2333", "#4A5568"),
        CoverMotif: "",
        Paper: "#FAF5E9",
        PremiumOnly: true);

    /// <summary>
    /// Must stay below SumiShu and KinariAi, because static initializers run in textual order.
    /// Placed above them, this list would capture nulls, and Resolve would throw when reading t.Id.
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } =
    [
        SumiShu,
        KinariAi,
    ];
}
