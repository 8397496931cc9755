/*
 * Holds a fixed table that pairs each of the five grids with a domain name and a focus label,
 * exposed in the order heaven, earth, person, outer, total.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 5領域（天格・地格・人格・外格・総格）の領域名と注目ラベル。
/// </summary>
public static class DomainReadingMaster
{
    /// <summary>
    /// 人生の順に並べた 5 領域。
    /// </summary>
    public static IReadOnlyList<DomainEntry> InLifeOrder => _entries;

    /// <summary>
    /// Heaven and Outer share a focus label, so a label does not identify a grid uniquely.
    /// </summary>
    private static readonly DomainEntry[] _entries =
    [
        new(GridKind.Heaven, "家庭・家系の領域", "家庭・対人"),
        new(GridKind.Earth, "幼少期の領域", "性格・気質"),
        new(GridKind.Person, "仕事・自分らしさの領域", "適職・仕事"),
        new(GridKind.Outer, "対人の領域", "家庭・対人"),
        new(GridKind.Total, "晩年の領域", "総合運"),
    ];

    /// <summary>格の種類・領域名・注目ラベルの1行。</summary>
    public sealed record DomainEntry(GridKind Kind, string DomainName, string FocusLabel);
}
