/*
 * Reports the written PDF's path, byte size, page count, creation time and an optional message.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string? Message);
