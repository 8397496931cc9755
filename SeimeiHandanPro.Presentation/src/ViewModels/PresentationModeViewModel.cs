/*
 * Holds the state behind a consultation's presentation screen: the chart presenter, the chosen
 * board theme, the script chapters and a stopwatch-driven elapsed label. SetChart is the entry
 * point. It gates everything on AppEdition.IsPremium, stores the reading text and rebuilds the
 * chapters, which are rebuilt again whenever CourseMinutes changes. Theme and tab changes raise
 * notifications for the derived bool properties so a view can bind visibility to them. The elapsed
 * label only moves when Tick is called from outside, and switching to a different customer id
 * resets the timer.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Presentation.Navigation;

namespace SeimeiHandanPro.Presentation.ViewModels;

public sealed partial class PresentationModeViewModel : ObservableObject
{
    [ObservableProperty] private bool _hasChart;
    [ObservableProperty] private string _customerName = "";
    [ObservableProperty] private ChartPresenter? _presenter;
    [ObservableProperty] private PresentationTheme _selectedTheme = PresentationTheme.GridBoard;

    /// <summary>台本タブを表示しているとき true（盤面タブの下に台本）。</summary>
    [ObservableProperty] private bool _isScriptTab;

    /// <summary>目標コース（概ね分）。<see cref="PresentationScriptBuilder.AvailableCourseMinutes"/> から選ぶ。</summary>
    [ObservableProperty] private int _courseMinutes = 60;

    /// <summary>
    /// Every chapter rebuild sets this back to 0, and SelectChapter ignores indexes outside
    /// ScriptChapters.
    /// </summary>
    [ObservableProperty] private int _selectedChapterIndex;

    public IReadOnlyList<int> CourseOptions => PresentationScriptBuilder.AvailableCourseMinutes;

    /// <summary>経過時間を表示する文字列（タイマー停止中は最終値のまま）。</summary>
    [ObservableProperty] private string _elapsedLabel = "00:00";

    [ObservableProperty] private bool _isTimerRunning;

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } = new[]
    {
        new PresentationThemeOption(PresentationTheme.GridBoard, "五格盤"),
        new PresentationThemeOption(PresentationTheme.SansaiInYouBoard, "三才・陰陽"),
        new PresentationThemeOption(PresentationTheme.LifeStageBoard, "五運（年代運）"),
        new PresentationThemeOption(PresentationTheme.KyokusuBoard, "開運のヒント"),
    };

    public ObservableCollection<ScriptChapter> ScriptChapters { get; } = new();

    /// <summary>
    /// Derived from IsScriptTab, so its change notification is raised by hand in
    /// OnIsScriptTabChanged.
    /// </summary>
    public bool IsPresentTab => !IsScriptTab;

    /// <summary>
    /// These flags have no setters; each is notified from OnSelectedThemeChanged, so a new theme
    /// needs both a flag here and a line there.
    /// </summary>
    public bool IsGridBoardSelected => SelectedTheme == PresentationTheme.GridBoard;
    public bool IsSansaiInYouBoardSelected => SelectedTheme == PresentationTheme.SansaiInYouBoard;
    public bool IsLifeStageBoardSelected => SelectedTheme == PresentationTheme.LifeStageBoard;
    public bool IsKyokusuBoardSelected => SelectedTheme == PresentationTheme.KyokusuBoard;

    /// <summary>
    /// Kept empty outside the premium edition, so RefreshScript yields no chapters there.
    /// </summary>
    private string _readingText = "";
    private string _customerId = "";
    private readonly Stopwatch _stopwatch = new();

    public void SetChart(SeimeiChart chart, string customerId, string readingText)
    {
        // The timer resets only when the customer changes, so calling SetChart again for the same
        // customer keeps the running time.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
            ResetTimer();

        _customerId = customerId;
        // Outside premium the chart is treated as absent: HasChart is false, the name is empty and
        // Presenter is null.
        var effective = AppEdition.IsPremium ? chart : null;
        HasChart = effective is not null;
        CustomerName = effective?.DisplayName ?? "";
        Presenter = effective is null ? null : new ChartPresenter(effective);
        _readingText = AppEdition.IsPremium ? (readingText ?? "") : "";

        // Returns early because RefreshScript would only clear the chapters again.
        if (!AppEdition.IsPremium)
        {
            ScriptChapters.Clear();
            SelectedChapterIndex = 0;
            return;
        }

        RefreshScript();
    }

    partial void OnSelectedThemeChanged(PresentationTheme value)
    {
        OnPropertyChanged(nameof(IsGridBoardSelected));
        OnPropertyChanged(nameof(IsSansaiInYouBoardSelected));
        OnPropertyChanged(nameof(IsLifeStageBoardSelected));
        OnPropertyChanged(nameof(IsKyokusuBoardSelected));
    }

    partial void OnIsScriptTabChanged(bool value)
    {
        OnPropertyChanged(nameof(IsPresentTab));
    }

    /// <summary>
    /// A new course length rebuilds the chapters and jumps back to the first one.
    /// </summary>
    partial void OnCourseMinutesChanged(int value)
    {
        RefreshScript();
    }

    [RelayCommand]
    private void SelectTheme(PresentationTheme theme)
    {
        SelectedTheme = theme;
    }

    [RelayCommand]
    private void SetCourseMinutes(int minutes)
    {
        CourseMinutes = minutes;
    }

    [RelayCommand]
    private void ShowPresentTab()
    {
        IsScriptTab = false;
    }

    [RelayCommand]
    private void ShowScriptTab()
    {
        IsScriptTab = true;
    }

    [RelayCommand]
    private void SelectChapter(int index)
    {
        if (index >= 0 && index < ScriptChapters.Count)
            SelectedChapterIndex = index;
    }

    [RelayCommand]
    private void StartTimer()
    {
        // Returning early leaves the label and IsTimerRunning untouched on a repeated start.
        if (_stopwatch.IsRunning)
            return;
        _stopwatch.Start();
        IsTimerRunning = true;
        // Updates the label at once instead of waiting for the next external Tick.
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        // Writes the final elapsed value, which stays on screen while stopped.
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>一定間隔で呼び、経過時間を表示用に整える。</summary>
    public void Tick()
    {
        // After a reset the stopwatch is stopped with zero elapsed, so the label keeps "00:00".
        if (!_stopwatch.IsRunning && _stopwatch.Elapsed <= TimeSpan.Zero)
            return;
        // Truncates to whole seconds, so 59.9 s shows as "00:59".
        ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    private void RefreshScript()
    {
        ScriptChapters.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            SelectedChapterIndex = 0;
            return;
        }

        foreach (var chapter in PresentationScriptBuilder.Build(_readingText, CourseMinutes))
            ScriptChapters.Add(chapter);
        SelectedChapterIndex = 0;
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is clamped to 0. For example, 125 s gives "02:05" and 3725 s has a
        // nonzero hour part, giving "1:02:05".
        var elapsed = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return elapsed.Hours > 0
            ? elapsed.ToString(@"h\:mm\:ss")
            : elapsed.ToString(@"mm\:ss");
    }
}
