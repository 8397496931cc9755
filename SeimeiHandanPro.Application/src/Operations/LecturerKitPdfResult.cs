/*
 * Immutable outcome of one lecturer handout PDF write, compared by value across all six fields.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCellCount,
    DateTimeOffset CreatedAt,
    string Message);
