/*
 * Drives a live consultation screen. SetChart takes a customer's computed chart and reading text,
 * fills the summary lines, and rebuilds the reading sections filtered by theme and the customer's
 * note history. Changing SelectedTheme runs the section filter again over the stored reading text,
 * which ReadingTextSections splits into heading and body pairs. A stopwatch times the session, and
 * its whole elapsed seconds are stamped onto notes saved through ICockpitNoteStore. Editing a note
 * takes two steps, BeginEditSelectedNote then UpdateSelectedNote, linked by EditingEntryId. The
 * chart display and every store action are gated on AppEdition.IsPremium.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Presentation.Navigation;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット。読み物生成の ON/OFF は持たず、
/// 計算済み結果を「関心軸ごとに読む台」。ノートは顧客ごとに ICockpitNoteStore へ保存する。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly ICockpitNoteStore _noteStore;
    private readonly IConfirmationDialog? _confirmationDialog;
    private SeimeiChart? _chart;
    /// <summary>
    /// The customer id and reading text from the last SetChart call are kept here, and
    /// RefreshSections and the note commands read them instead of taking parameters.
    /// </summary>
    private string _customerId = "";
    /// <summary>
    /// The stopwatch is reset only when the customer changes, a note is saved or ResetTimer runs,
    /// so changing the theme does not restart it.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();
    private string _readingText = "";

    /// <summary>関心軸テーマのフィルタ語（読み物の見出し部分一致で絞る）。</summary>
    private static readonly (string Label, string[] Headings)[] ThemeFilters = new (string, string[])[]
    {
        ("総合", new[] { "総合（", "五格の概要", "人格（主運）", "五運（年代運）", "開運のヒント", "総括", "鑑定にあたって" }),
        ("恋愛", new[] { "恋愛・家庭", "陰陽配置", "テーマ別の深掘り（恋愛" }),
        ("結婚", new[] { "恋愛・家庭", "陰陽配置", "テーマ別の深掘り（結婚" }),
        ("仕事", new[] { "仕事・適性", "人格（主運）", "外格", "テーマ別の深掘り（仕事" }),
        ("健康", new[] { "性格・気質", "地格", "テーマ別の深掘り（健康" }),
        ("金運", new[] { "金運", "総格", "テーマ別の深掘り（金運" }),
    };

    /// <summary>
    /// When confirmationDialog is null, DeleteSelectedNote deletes without asking.
    /// </summary>
    public LiveCockpitViewModel(ICockpitNoteStore noteStore, IConfirmationDialog? confirmationDialog = null)
    {
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;

        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new ObservableCollection<CockpitReadingSection>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Sets the backing field directly to the first theme, so no change notification is raised
        // and RefreshSections does not run during construction.
        _selectedTheme = ThemeLabels[0];
    }

    public IReadOnlyList<string> ThemeLabels { get; }
    public ObservableCollection<CockpitReadingSection> Sections { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    public void SetChart(SeimeiChart? chart, string customerId, string readingText)
    {
        // Only a different customer id, compared ordinally, clears the timer, draft note, edit
        // target and selection. Running the reading again for the same customer keeps them.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }
        // Outside the premium edition the chart and reading text are dropped, so later
        // RefreshSections calls add nothing.
        _chart = AppEdition.IsPremium ? chart : null;
        _customerId = customerId;
        _readingText = AppEdition.IsPremium ? (readingText ?? "") : "";
        // HasChart follows the chart that was passed in even in the non-premium case, while the
        // lines below are blanked.
        HasChart = chart is not null;

        if (chart is null || !AppEdition.IsPremium)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            ReadingLine = "";
            GridLine = "";
            SansaiLine = "";
            InYouLine = "";
            OverallLine = "";
            HasKyokusuAlerts = false;
            KyokusuLine = "";
            Sections.Clear();
        }
        else
        {
            // Summary text comes from ChartPresenter labels. GridLine joins three of them with a
            // middle dot, and SummaryLine puts the customer name and 様 in front.
            var p = new ChartPresenter(chart);
            CustomerName = chart.DisplayName;
            ReadingLine = p.ReadingLabel;
            GridLine = $"{p.PersonLabel}・{p.TotalLabel}・{p.OuterLabel}";
            SansaiLine = p.SansaiLabel;
            InYouLine = p.InYouLabel;
            OverallLine = p.OverallLabel;
            HasKyokusuAlerts = p.HasKyokusu;
            KyokusuLine = p.KyokusuSummary;
            SummaryLine = $"{CustomerName} 様　{GridLine}";
            RefreshSections();
        }
        // The note history reloads on every call, even for the same customer.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so picking the current
    /// theme again does not rebuild Sections.
    /// </summary>
    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    /// <summary>
    /// 読み物の段を、選択テーマの見出し語に該当する段だけ出す（本文が空の段は出さない）。
    /// </summary>
    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }
        // An unknown label makes FirstOrDefault return a default tuple whose Headings is null, so
        // the first theme's headings are used instead.
        var headings = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Headings ?? ThemeFilters[0].Headings;
        foreach (var (heading, body) in ReadingTextSections.Split(_readingText))
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                continue;
            }
            // A section is kept when its heading contains any filter word as an ordinal substring.
            // Under 仕事, a heading containing テーマ別の深掘り（仕事 matches, but one containing テーマ別の深掘り（恋愛
            // does not. A heading such as 恋愛・家庭 can appear under several themes.
            if (!headings.Any(k => heading.Contains(k, StringComparison.Ordinal)))
            {
                continue;
            }
            Sections.Add(new CockpitReadingSection(heading, body));
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            // The history is listed newest first. Each item keeps the raw entry fields for
            // editing, plus a display string of local time, theme, formatted duration and text.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            // If loading fails, the history stays empty because it was cleared above, and only the
            // status message reports it.
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    // --- 鑑定時間タイマー ---

    [ObservableProperty]
    private bool _isTimerRunning;

    [RelayCommand]
    private void StartTimer()
    {
        // Starting a stopwatch that is already running is ignored. Otherwise Tick refreshes the
        // label straight away.
        if (_stopwatch.IsRunning)
        {
            return;
        }
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stop keeps the elapsed time, so a later StartTimer resumes from it.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>時間表示を現在値に合わせて更新する。</summary>
    public void Tick()
    {
        // A reset stopwatch that has not been started leaves the label as it is. Seconds are
        // truncated, so 61.9 seconds shows 01:01.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        // The checks run in order (edition, customer, non-blank text), and each failure only sets
        // NoteStatus.
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            // The entry records the current time, the selected theme, the whole elapsed seconds
            // and the trimmed text, with an id of N- followed by a GUID in 32 hex digits.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // After a successful append the timer resets, so the next note times a fresh stretch.
            ResetTimer();
            RefreshNoteHistory();
            // This status is set after RefreshNoteHistory because that method overwrites
            // NoteStatus with its count message.
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }

        // The selected note is copied into the editor. Setting SelectedTheme also refilters the
        // reading sections to the note's theme. Nothing is stored until UpdateSelectedNote runs.
        EditingEntryId = SelectedNote.EntryId;
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // The target is looked up in the loaded NoteHistory rather than the store, so its original
        // SavedAt and ElapsedSeconds are kept and only the theme and text change.
        var existing = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (existing is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            // The entry keeps its EntryId, which the store uses to find the record to replace.
            _noteStore.Update(_customerId, new CockpitNoteEntry(
                existing.SavedAt,
                SelectedTheme,
                existing.ElapsedSeconds,
                NoteText.Trim(),
                existing.EntryId));
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // A declined confirmation returns without changing NoteStatus.
        if (_confirmationDialog is not null
            && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }

        try
        {
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            // Any draft and edit target are cleared, since the deleted note may be the one being
            // edited.
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is clamped to zero. Under an hour the result is mm:ss, so 125 gives
        // 02:05. From an hour up it is h:mm:ss, so 3725 gives 1:02:05.
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return ts.Hours > 0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"mm\:ss");
    }

    // --- 顧客サマリ表示 ---

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = "";

    /// <summary>
    /// Matches the text SetChart shows when no premium chart is present.
    /// </summary>
    [ObservableProperty]
    private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";

    [ObservableProperty]
    private string _readingLine = "";

    [ObservableProperty]
    private string _gridLine = "";

    [ObservableProperty]
    private string _sansaiLine = "";

    [ObservableProperty]
    private string _inYouLine = "";

    [ObservableProperty]
    private string _overallLine = "";

    [ObservableProperty]
    private bool _hasKyokusuAlerts;

    [ObservableProperty]
    private string _kyokusuLine = "";

    // --- フィルタ・メモ ---

    [ObservableProperty]
    private string _selectedTheme;

    [ObservableProperty]
    private string _noteText = "";

    [ObservableProperty]
    private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty]
    private CockpitNoteListItem? _selectedNote;

    /// <summary>
    /// This is non-empty only between BeginEditSelectedNote and a save, update, delete or customer
    /// change, and UpdateSelectedNote refuses to run without it.
    /// </summary>
    [ObservableProperty]
    private string _editingEntryId = "";

    /// <summary>
    /// Matches FormatElapsed(0), which ResetTimer writes back.
    /// </summary>
    [ObservableProperty]
    private string _elapsedLabel = "00:00";
}
