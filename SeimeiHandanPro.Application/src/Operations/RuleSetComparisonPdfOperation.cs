using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>ルールセット比較 PDF のリクエスト。</summary>
public sealed record RuleSetComparisonPdfRequest(
    string CustomerName,
    IReadOnlyList<RuleSetComparisonPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>比較PDFに出す1ルールセット行。</summary>
public sealed record RuleSetComparisonPdfEntry(
    string RuleSetId,
    string DisplayName,
    int Heaven,
    int Person,
    int Earth,
    int Outer,
    int Total,
    string Overall,
    string DifferenceMemo);
