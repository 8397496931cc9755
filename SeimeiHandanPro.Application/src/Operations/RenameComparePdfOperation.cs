using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>改名前後比較 PDF の入力。</summary>
public sealed record RenameComparePdfRequest(
    NameDiffResult Diff,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>改名前後比較 PDF の結果。</summary>
public sealed record RenameComparePdfResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
