/*
 * Shell window that shows one screen at a time in PageHost and follows
 * ShellViewModel.SelectedScreen through its PropertyChanged event. ResolveView maps each screen to
 * a view key, folding ChartDetails into ChartWorkbench and MasterDataManagement into RuleSetSettings, and
 * returns the cached view or creates a new one. ShowScreen then restores the tab position on
 * tabbed views from indices remembered by the Request methods, which navigation may call before or
 * after the switch. At construction the window is sized to the work area, and it can render itself
 * to a PNG file.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Views;
using SeimeiHandanPro.Desktop.Views;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Presentation.ViewModels;
using Wpf.Ui.Controls;

namespace SeimeiHandanPro.Desktop;

public partial class MainWindow : FluentWindow
{
    public static bool UsesNativeWpfUi => true;

    public static bool UsesResponsiveWpfLayout => true;

    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// Holds one view per screen key. A view is created on the first visit and kept for the
    /// window's lifetime, so each screen keeps its controls and state across navigation.
    /// </summary>
    private readonly Dictionary<AppScreen, FrameworkElement> _views = [];
    /// <summary>
    /// Stores the last index passed to the matching Request method, defaulting to 0; selecting a
    /// tab by clicking inside a view does not change these fields.
    /// </summary>
    private int _chartTab;
    private int _practiceTab;
    private int _compatibilityTab;

    public MainWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        // The handler is subscribed first, and then the current screen is shown directly, because
        // the initial SelectedScreen value raises no change event.
        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        ShowScreen(viewModel.SelectedScreen);

        // 初期サイズを作業領域に収める
        ShellWindowHelpers.SizeToWorkArea(this);
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes to SelectedScreen trigger navigation; other property changes are ignored.
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen))
        {
            ShowScreen(_viewModel.SelectedScreen);
        }
    }

    private void ShowScreen(AppScreen screen)
    {
        var view = ResolveView(screen);
        PageHost.Content = view;

        // 表示する画面にタブ展開を連ねる画面なら，保持した位置へ戻す
        if (view is ChartWorkbenchView chart)
        {
            // The screen is passed along with the index so that ChartDetails opens the details tab
            // instead of the remembered index.
            chart.SelectTabFor(screen, _chartTab);
        }

        if (view is PracticeView practice)
        {
            practice.SelectTab(_practiceTab);
        }

        if (view is CompatibilityView compatibility)
        {
            compatibility.SelectTab(_compatibilityTab);
        }

        if (view is RuleSetSettingsView settings)
        {
            // This view hosts both its own screen and MasterDataManagement, so the tab is chosen from
            // the screen alone and no index is remembered for it.
            settings.SelectTabFor(screen);
        }
    }

    /// <summary>
    /// ナビゲーションから，チャート画面内の指定タブを開く。
    /// </summary>
    public void RequestChartTab(int index)
    {
        // The index is stored even while another screen is shown, so the next ShowScreen of the
        // chart applies it. If the chart is already shown, the tab switches immediately.
        _chartTab = index;
        if (PageHost.Content is ChartWorkbenchView chart)
        {
            chart.SelectTab(index);
        }
    }

    public void RequestPracticeTab(int index)
    {
        _practiceTab = index;
        if (PageHost.Content is PracticeView practice)
        {
            practice.SelectTab(index);
        }
    }

    public void RequestCompatibilityTab(int index)
    {
        _compatibilityTab = index;
        if (PageHost.Content is CompatibilityView compatibility)
        {
            compatibility.SelectTab(index);
        }
    }

    private FrameworkElement ResolveView(AppScreen screen)
    {
        // 詳細（ChartDetails）はチャート画面，マスタ管理（MasterDataManagement）はルールセット設定画面のタブとして同居させる。
        var key = screen switch
        {
            AppScreen.ChartDetails => AppScreen.ChartWorkbench,
            AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
            _ => screen,
        };

        // The cached instance is returned unchanged, and ShowScreen still reapplies the tab
        // selection afterwards.
        if (_views.TryGetValue(key, out var existing))
        {
            return existing;
        }

        // Any screen not listed falls back to a new DashboardView cached under that screen's own
        // key, so each such screen gets its own dashboard instance.
        var view = key switch
        {
            AppScreen.FirstRunDiagnostics => (FrameworkElement)new FirstRunView(),
            AppScreen.ManualActivation => new ActivationView(),
            AppScreen.Dashboard => new DashboardView(),
            AppScreen.CustomerManagement => new CustomersView(),
            AppScreen.IntakeExecution => new IntakeView(),
            AppScreen.ChartWorkbench => new ChartWorkbenchView(),
            AppScreen.SansaiInYou => new SansaiInYouView(),
            AppScreen.Naming => new NamingView(),
            AppScreen.BusinessName => new BusinessNameView(),
            AppScreen.Kikkyo81Dictionary => new Kikkyo81DictionaryView(),
            AppScreen.Learning => new LearningView(),
            AppScreen.RuleSetComparison => new RuleSetComparisonView(),
            AppScreen.Compatibility => new CompatibilityView(),
            AppScreen.ReadingTextEditor => new ReadingTextEditorView(),
            AppScreen.PdfReport => new PdfReportView(),
            AppScreen.RuleSetSettings => new RuleSetSettingsView(),
            AppScreen.Practice => new PracticeView(),
            AppScreen.AiAssistant => new AiAssistantView(),
            AppScreen.SocialPost => new SocialPostView(),
            AppScreen.Settings => new SettingsView(),
            AppScreen.ReportStudio => new ReportStudioView(),
            AppScreen.LibraryViewer => new LibraryViewerView(),
            AppScreen.LiveCockpit => new LiveCockpitView(),
            AppScreen.MailReadingPack => new MailReadingPackView(),
            AppScreen.PresentationMode => new PresentationModeView(),
            _ => new DashboardView(),
        };

        _views[key] = view;
        return view;
    }

    public void RenderToPng(string outputPath, double height = 920)
    {
        // Rendering uses a fixed width of 1600 and the given height, which is 920 unless the
        // caller passes another value.
        ShellWindowHelpers.RenderToPng(this, outputPath, 1600, height);
    }
}
