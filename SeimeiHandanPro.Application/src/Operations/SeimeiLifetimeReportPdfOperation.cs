using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>姓名判断（フル版）の 10 ページ PDF 出力リクエスト。</summary>
/// <param name="Chart">姓名 + 生年月日から計算した姓名判断チャート。</param>
/// <param name="RuleSetName">5 格計算の流派名（RuleSetCatalog.AllNames の何れか）。</param>
/// <param name="OutputDirectory">PDF 出力先ディレクトリ。null / 空 = %USERPROFILE%\Documents\SeimeiHandanPro。</param>
/// <param name="SummaryLines">上位 N 件の品格線スコア DTO（任意）。</param>
/// <param name="NamingCandidates">姓名候補ランキング結果（任意、IsTrial=false 時のみ有効）。</param>
/// <param name="ChartSvgs">姓名 5 格の SVG 画像群（P4 用、5 枚）。未指定時は Document 側で空配列にフォールバック。</param>
/// <param name="Profile">占者プロフィール（介在者 = 宛先）。null 時はデフォルト値。</param>
/// <param name="IsTrial">true なら第 3〜9 章をロック警告ページに差し替える。</param>
/// <param name="DesignThemeId">デザインテーマ ID（"kanpaku-navy" / "kanpaku-wine" / "kanpaku-forest" / "kanpaku-mono"）。null 時はデフォルト。</param>
public sealed record SeimeiLifetimeReportPdfRequest(
    SeimeiChart Chart,
    string RuleSetName,
    string OutputDirectory,
    IReadOnlyList<ReadingLineDto>? SummaryLines,
    IReadOnlyList<NamingCandidate>? NamingCandidates,
    IReadOnlyList<string>? ChartSvgs = null,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>姓名判断（フル版）PDF 出力結果。</summary>
public sealed record SeimeiLifetimeReportPdfResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
