/*
 * Positional records hold the inputs for a name-change PDF report and describe its outcome: output
 * path, byte count, creation time and message.
 */
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// Profile, trial flag and theme are optional, so callers can pass just the first five values.
/// </summary>
public sealed record DiffReportPdfRequest(
    string CustomerName,
    NameDiffResult Diff,
    DateOnly ReferenceDate,
    bool HasSavedHistory,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record DiffReportPdfResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
