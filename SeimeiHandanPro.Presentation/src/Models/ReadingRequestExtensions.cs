using SeimeiHandanPro.Application.Readings;

namespace SeimeiHandanPro.Presentation.Models;

/// <summary>
/// <see cref="ReadingRequest"/> の表示用派生値。
/// <para>
/// 表示名 = 姓+名(フルネーム)。
/// 名が無い入力でも破綻しないよう、姓だけの場合は姓だけを返す。
/// </para>
/// </summary>
public static class ReadingRequestExtensions
{
    /// <summary>表示名(「姓 名」のフルネーム。名が無ければ姓のみ)。</summary>
    public static string DisplayName(this ReadingRequest r) =>
        string.IsNullOrWhiteSpace(r.GivenName)
            ? r.Surname.Trim()
            : r.Surname.Trim() + " " + r.GivenName.Trim();
}
