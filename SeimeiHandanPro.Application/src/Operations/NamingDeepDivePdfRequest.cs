/*
 * Immutable input for one deep-dive PDF, listing the candidate names, each paired with its
 * yin-yang layout.
 */
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// Profile, IsTrial and DesignThemeId are optional, defaulting to null, false and null.
/// </summary>
public sealed record NamingDeepDivePdfRequest(
    string Surname,
    int GivenCharCount,
    IReadOnlyList<NamingDeepDivePdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>候補 1 件分の深掘り行（候補 + 陰陽配列）。</summary>
public sealed record NamingDeepDivePdfEntry(
    NamingCandidate Candidate,
    InYouLayout InYou);
