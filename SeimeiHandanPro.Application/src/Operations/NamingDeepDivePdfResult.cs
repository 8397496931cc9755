/*
 * Immutable outcome of one deep-dive PDF write, giving path, size, page count and candidate count.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record NamingDeepDivePdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CandidateCount,
    DateTimeOffset CreatedAt,
    string Message);
