/*
 * Records where a rule-set comparison PDF was written, its byte size, page count, creation time
 * and message.
 */
using SeimeiHandanPro.Core.Domain;
using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

public sealed record RuleSetComparisonPdfResult(
    string OutputPath, long BytesWritten, int PageCount, DateTimeOffset CreatedAt, string Message);
