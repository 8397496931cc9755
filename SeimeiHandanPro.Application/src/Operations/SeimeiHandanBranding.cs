/*
 * Supplies the fallback practitioner profile that the exporters and text builders use whenever a
 * request's Profile is null, through request.Profile ?? DefaultProfile.
 */
using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 本製品の既定のブランド。鑑定者プロフィールが未保存のときに鑑定書・カードへ載せる。
/// </summary>
public static class SeimeiHandanBranding
{
    /// <summary>
    /// PractitionerName and Contact are empty, so the text sign-offs, which drop blank parts, print
    /// the brand alone.
    /// </summary>
    public static PractitionerProfile DefaultProfile { get; } = new(
        Brand: "姓名判断プロ",
        PractitionerName: "",
        Contact: "",
        AccentColorHex: "#22406B",
        Disclaimer:
            "・本鑑定は姓名判断（熊崎式・五格法）に基づく傾向の整理であり、将来の結果を保証するものではありません。\n" +
            "・医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");
}
