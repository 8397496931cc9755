using System.Text.Json;
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>改名候補 一括比較表 単体モードの結果。</summary>
public sealed record NamingBatchPdfResult(
    string OutputPath,
    long BytesWritten,
    int CandidateCount,
    DateTimeOffset CreatedAt,
    string Message);
