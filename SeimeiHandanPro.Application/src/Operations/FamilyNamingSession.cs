/*
 * Plain records that pair family members with their charts, and each member with a score and
 * fortune.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 家族で同時に鑑定する命名のメンバーと、その採点結果。
/// </summary>
public sealed record FamilyNamingMember(string DisplayName, SeimeiChart Chart);

public sealed record FamilyNamingScoreCell(string MemberName, int Score, Fortune Fortune);
