/*
 * What every page of a report shares: the practitioner's profile, the trial flag with its two
 * texts, the font family and the design theme with its palette.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>鑑定書の全ページが共有する設定。</summary>
/// <param name="Profile">鑑定者プロフィール（フッター・結びに載せる）。</param>
/// <param name="IsTrial">体験版なら各ページに透かしを入れ、見出しに接頭辞を付ける。</param>
/// <param name="FontName">登録したフォントのファミリー名。</param>
/// <param name="Theme">デザインテーマ。</param>
/// <param name="TrialWatermark">体験版のページに入れる透かしの文字。</param>
/// <param name="TrialPrefix">体験版の見出しの前に付ける文字。</param>
public sealed record PdfReportContext(
    PractitionerProfile Profile,
    bool IsTrial,
    string FontName,
    ReportDesignTheme Theme,
    string TrialWatermark,
    string TrialPrefix)
{
    /// <summary>テーマの配色。</summary>
    public PdfPalette Palette => Theme.Palette;
}
