/*
 * Carries the data in and out of a family compatibility PDF: the request holds each member's chart
 * plus ready-made pair results, and the result reports the written file.
 */
using SeimeiHandanPro.Core.Domain;
using System.Security.Cryptography;
using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

public sealed record FamilyCompatibilityMember(string DisplayName, SeimeiChart Chart);

/// <summary>
/// A pair is stored as two name strings with its result and grade, not as references to member
/// records.
/// </summary>
public sealed record FamilyCompatibilityPair(string NameA, string NameB, SeimeiCompatibilityResult Result, string Grade);

public sealed record FamilyCompatibilityPdfRequest(
    string FamilyName,
    IReadOnlyList<FamilyCompatibilityMember> Members,
    IReadOnlyList<FamilyCompatibilityPair> Pairs,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record FamilyCompatibilityPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string Message);
