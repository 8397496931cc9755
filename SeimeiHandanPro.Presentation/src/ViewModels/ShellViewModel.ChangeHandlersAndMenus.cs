/*
 * Partial shell view-model that turns property changes into chart recomputation and navigation.
 * Every intake edit, rule-set change and customer change ends in RecomputeChart. Navigate checks
 * AppScreenPolicy before it changes the screen, and the static tables hold the edition and trial
 * menus and the glossary and learning keywords.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application;
using SeimeiHandanPro.Core;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
#pragma warning disable IDE0005
using CommunityToolkit.Mvvm.ComponentModel;
#pragma warning restore IDE0005

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Runs only when the generated setter sees a new value, so the reassignments below re-enter
    /// this handler once with the replacement screen.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // While the app is locked, every screen request is redirected to ManualActivation, and
        // that redirect then passes this check on re-entry.
        if (IsLocked && value != AppScreen.ManualActivation) {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        // Screens not allowed for the edition fall back to the Dashboard instead of being
        // rejected, so the selection always lands somewhere valid.
        if (!AppScreenPolicy.IsAllowed(value)) {
            SelectedScreen = AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        // Keeps the nav list's selection in step with a screen change that did not come from the
        // nav list.
        SyncNavSelection();
    }

    /// <summary>
    /// Selecting a customer reloads the intake from that customer, recomputes the chart and reloads
    /// the reading history, in that order, so the chart and history reflect the newly applied
    /// intake values.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        // The delete command caches its CanExecute result, so it must be told that the selection
        // changed.
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        RecomputeChart();
        RefreshReadingHistory();
    }

    partial void OnSelectedRuleSetIdChanged(string? value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    /// <summary>
    /// Each intake field below recomputes the chart on every change, so typing a name recomputes
    /// once per edit.
    /// </summary>
    partial void OnIntakeSurnameChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGivenNameChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeSurnameReadingChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGivenReadingChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeStrokeOverridesTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeBirthDateTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGenderTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // A selection made while _isSyncingNav is set is ignored, so mirroring the screen into the
        // nav list cannot feed back into SelectedScreen; clearing the nav selection to null never
        // changes the screen.
        if (_isSyncingNav || value is null) {
            return;
        }

        SelectedScreen = value.Screen;
    }

    partial void OnKikkyo81QueryChanged(string value)
    {
        LoadKikkyo81Dictionary(value);
    }

    /// <summary>
    /// Only updates the status text; the question-answering path reads IsLearningMode itself when
    /// building a request.
    /// </summary>
    partial void OnIsLearningModeChanged(bool value)
    {
        StatusMessage = value
            ? "学習モード（教えてモード）をオンにしました。AIが根拠（式・ルール）を示して段階的に説明します。"
            : "学習モードをオフにしました。";
    }

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        // Unlike OnSelectedScreenChanged, a disallowed target leaves the current screen unchanged
        // and only sets a message.
        if (!AppScreenPolicy.IsAllowed(screen)) {
            StatusMessage = "この版ではアクセスできない画面です。";
            return;
        }

        SelectedScreen = screen;
    }

    /// <summary>
    /// The full menu, in display order; the third NavItem argument is an empty string for every
    /// entry.
    /// </summary>
    private static readonly IReadOnlyList<NavItem> EditionNavItems =
    [
        new NavItem(AppScreen.Dashboard, "ダッシュボード", ""),
        new NavItem(AppScreen.CustomerManagement, "顧客管理", ""),
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "結果（五格盤）", ""),
        new NavItem(AppScreen.SansaiInYou, "三才・陰陽", ""),
        new NavItem(AppScreen.Naming, "命名サポート", ""),
        new NavItem(AppScreen.BusinessName, "会社名・屋号鑑定", ""),
        new NavItem(AppScreen.Kikkyo81Dictionary, "81数理事典", ""),
        new NavItem(AppScreen.Learning, "学習・計算の根拠", ""),
        new NavItem(AppScreen.RuleSetComparison, "流派比較", ""),
        new NavItem(AppScreen.Compatibility, "相性鑑定", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", ""),
        new NavItem(AppScreen.PdfReport, "PDF出力", ""),
        new NavItem(AppScreen.Practice, "予約・売上", ""),
        new NavItem(AppScreen.RuleSetSettings, "流派・マスタ", ""),
        new NavItem(AppScreen.AiAssistant, "AIアシスタント", ""),
        new NavItem(AppScreen.SocialPost, "SNS投稿下書き", ""),
        new NavItem(AppScreen.Settings, "設定", ""),
    ];

    /// <summary>
    /// A reduced menu of four screens; it includes Settings, which the full list also ends with.
    /// </summary>
    private static readonly IReadOnlyList<NavItem> TrialNavItems =
    [
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "結果（五格盤）", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", ""),
        new NavItem(AppScreen.Settings, "設定", ""),
    ];

    /// <summary>
    /// Glossary terms for core concepts, kept as fixed data in this order.
    /// </summary>
    private static readonly string[] CoreGlossaryTerms =
    [
        "五格", "天格", "人格", "地格", "外格", "総格", "三才", "陰陽", "81数理", "霊数", "命名サポート", "部首独立画数",
    ];

    /// <summary>
    /// Keywords about stroke counting and the five-grid calculation, stored as fixed data.
    /// </summary>
    private static readonly string[] LearningKeywords =
    [
        "なぜ", "画数", "部首", "独立", "旧字", "正字", "霊数", "五格", "天格", "人格", "地格", "外格", "総格",
        "81数理", "数理", "三才", "五行", "陰陽", "相生", "相剋", "手順", "計算", "康熙",
    ];
}
