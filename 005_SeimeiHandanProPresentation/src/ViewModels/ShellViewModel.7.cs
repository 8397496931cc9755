using CommunityToolkit.Mvvm.ComponentModel;

using FortuneKit.Diagnostics;
using FortuneKit.Presentation.ViewModels;

using SeimeiHandanPro.Core.Domain.FourPillars;
using SeimeiHandanPro.Core.Domain.Kyusei;
using SeimeiHandanPro.Core.Domain.Nine;
using SeimeiHandanPro.Core.Domain.Reading;
using SeimeiHandanPro.Presentation.Settings;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// 鑑定結果 ViewModel 本体。
/// </summary>
/// <remarks>
/// FortuneShellViewModelBase を継承し、共通領域を基底に委譲する。
/// </remarks>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Gets or sets ReadingEditorText.
    /// </summary>
    [ObservableProperty]
    public partial string ReadingEditorText { get; set; } = "";

    /// <summary>
    /// Gets or sets Presenter.
    /// </summary>
    [ObservableProperty]
    public partial ChartPresenter? Presenter { get; set; }

    /// <summary>
    /// Gets or sets SelectedNavItem.
    /// </summary>
    [ObservableProperty]
    private Navigation.NavItem? _selectedNavItem;

    /// <summary>
    /// 姓。
    /// </summary>
    [ObservableProperty]
    public partial string NamingSurname { get; set; } = "";

    /// <summary>
    /// 名の文字数。
    /// </summary>
    [ObservableProperty]
    public partial int NamingGivenCharCount { get; set; } = 1;

    /// <summary>
    /// 候補の最小画数。
    /// </summary>
    [ObservableProperty]
    public partial int NamingMinStroke { get; set; } = 1;

    /// <summary>
    /// 候補の最大画数。
    /// </summary>
    [ObservableProperty]
    public partial int NamingMaxStroke { get; set; } = 100;

    /// <summary>
    /// 三才配置を必須にするか。
    /// </summary>
    [ObservableProperty]
    public partial bool NamingRequireSansai { get; set; } = true;

    /// <summary>
    /// 避ける数字。
    /// </summary>
    [ObservableProperty]
    public partial string NamingAvoidNumbersText { get; set; } = "";

    /// <summary>
    /// 命名判断の実行状態。
    /// </summary>
    [ObservableProperty]
    public partial string NamingStatus { get; set; } = "";

    /// <summary>
    /// 事業名の文字列。
    /// </summary>
    [ObservableProperty]
    public partial string BusinessName { get; set; } = "";

    /// <summary>
    /// 法人格を含んで判定するか。
    /// </summary>
    [ObservableProperty]
    public partial bool BusinessIncludeCorporateForm { get; set; }

    /// <summary>
    /// 事業名判断の実行状態。
    /// </summary>
    [ObservableProperty]
    public partial string BusinessStatus { get; set; } = "";

    /// <summary>
    /// 事業名判断の公開見出し。
    /// </summary>
    [ObservableProperty]
    public partial string BusinessHeadline { get; set; } = "事業名・想い";

    /// <summary>
    /// 事業名判断の総合所見。
    /// </summary>
    [ObservableProperty]
    public partial string BusinessEvaluation { get; set; } = "";

    /// <summary>
    /// 事業名判断の補足。
    /// </summary>
    [ObservableProperty]
    public partial string BusinessSupplement { get; set; } = "旧アプリの事業名感情相性・社名判断・三才配置確率表示を、固定 lookup ではなく正篇ルール駆動で再定義しています。";

    /// <summary>
    /// 局数表示本文。
    /// </summary>
    [ObservableProperty]
    public partial string KyokusuSummary { get; set; } = "";

    /// <summary>
    /// 局数に抵触があるか。
    /// </summary>
    [ObservableProperty]
    public partial bool HasKyokusuAlerts { get; set; }

    /// <summary>
    /// 81日表を検索する年月。
    /// </summary>
    [ObservableProperty]
    public partial string Kikkyo81Query { get; set; } = "";

    /// <summary>
    /// 81日表の表示本文。
    /// </summary>
    [ObservableProperty]
    public partial string Kikkyo81Status { get; set; } = "";

    /// <summary>
    /// 学習モードの見出し。
    /// </summary>
    [ObservableProperty]
    public partial string LearningHeadline { get; set; } = "学習モード";

    /// <summary>
    /// 入力画面を通常モードから学習モードへ変更しているか。
    /// </summary>
    [ObservableProperty]
    public partial bool IsLearningMode { get; set; }

    /// <summary>
    /// 予約名。
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentName { get; set; } = "";

    /// <summary>
    /// 予約日。
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentDate { get; set; } = "";

    /// <summary>
    /// 面談料。
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentFee { get; set; } = "";

    /// <summary>
    /// 相談テーマ。
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentTheme { get; set; } = "";

    /// <summary>
    /// 収支集計表示本文。
    /// </summary>
    [ObservableProperty]
    public partial string RevenueSummaryText { get; set; } = "";

    /// <summary>
    /// グループごとの収支集計表示本文。
    /// </summary>
    [ObservableProperty]
    public partial string GroupSummary { get; set; } = "";

    /// <summary>
    /// 鑑定履歴欄の状態表示。
    /// </summary>
    [ObservableProperty]
    public partial string ReadingHistoryStatus { get; set; } = "";

    /// <summary>
    /// 一括入力 CSV パス。
    /// </summary>
    [ObservableProperty]
    public partial string BatchCsvPath { get; set; } = "";

    /// <summary>
    /// 一括入力実行状態。
    /// </summary>
    [ObservableProperty]
    public partial string BatchStatus { get; set; } = "";

    /// <summary>
    /// 通知本文。
    /// </summary>
    [ObservableProperty]
    public partial string AlertSummary { get; set; } = "";


    /// <summary>
    /// Gets or sets MailDraftText.
    /// </summary>
    [ObservableProperty]
    public partial string MailDraftText { get; set; } = "";

    /// <summary>
    /// Gets or sets JsonExportStatus.
    /// </summary>
    [ObservableProperty]
    public partial string JsonExportStatus { get; set; } = "";
}
