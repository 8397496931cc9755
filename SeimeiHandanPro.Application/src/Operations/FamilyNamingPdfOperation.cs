using System.Collections.Generic;
using System.Text.Json;
using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>家族分散命名 PDF の入力 (生データ + 集計済み行)。</summary>
public sealed record FamilyNamingPdfRequest(
    string Surname,
    IReadOnlyList<FamilyNamingMember> Members,
    IReadOnlyList<FamilyNamingCandidateRow> Rows,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>家族分散命名 PDF の結果。</summary>
public sealed record FamilyNamingPdfResult(
    string OutputPath,
    long BytesWritten,
    int MemberCount,
    int CandidateCount,
    DateTimeOffset CreatedAt,
    string Message);
