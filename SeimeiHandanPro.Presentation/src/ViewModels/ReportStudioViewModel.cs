/*
 * The report studio: the practitioner chooses which chapters of the standard and the lifetime
 * report are printed and in what order, and may add a chapter of their own. The layout is read
 * from IReportLayoutStore once, edited in the two chapter lists, and written back by Save; Reset
 * returns to every chapter in the exporters' own order and saves that. The chapter keys are the
 * ones the PDF exporters look up.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>鑑定書スタジオ（章の取捨・並び順・独自章）。</summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    /// <summary>
    /// Default chapters of the standard report, in default order. Keys must be unique within the
    /// array, because Fill builds a dictionary from them and ToDictionary throws on a duplicate;
    /// Fill re-enables a Fixed chapter whatever was stored.
    /// </summary>
    private static readonly (string Key, string Name, string Description, bool Fixed)[] StandardDefaults =
    [
        ("basic-info", "基本情報", "お名前・流派・テーマ", true),
        ("grid-table", "五格の数理", "天格・人格・地格・外格・総格と81数理の吉凶", false),
        ("sansai-inyou-table", "三才・陰陽の配置", "三才（天人地の五行）と陰陽の並び", false),
        ("life-stage-table", "五運（年代運）", "五格を人生の時期に対応させた運勢", false),
        ("chart", "五格盤の図", "五格盤・三才・陰陽の図", false),
        ("gokaku-correlation", "五格の相関図", "格どうしのつながり", false),
        ("suuri81-guide", "81数理ガイド", "盤面に現れた数理の解説", false),
        ("sansai-guide", "三才ガイド", "三才の五行の流れ", false),
        ("domain-reading", "領域リーディング", "仕事・家庭・性格などの領域ごとの読み", false),
        ("narrative", "鑑定本文", "鑑定文の全文", false),
    ];

    /// <summary>
    /// Several keys here also appear in the standard list, which is fine because each list is
    /// filled and saved on its own.
    /// </summary>
    private static readonly (string Key, string Name, string Description, bool Fixed)[] LifetimeDefaults =
    [
        ("overview-table", "一生の見取り図", "五格・三才・陰陽の要約", true),
        ("overview-chart", "見取り図の図", "五格盤の図", false),
        ("gokaku-correlation", "五格の相関図", "格どうしのつながり", false),
        ("suuri81-guide", "81数理ガイド", "盤面に現れた数理の解説", false),
        ("sansai-guide", "三才ガイド", "三才の五行の流れ", false),
        ("domain-reading", "領域リーディング", "領域ごとの読み", false),
        ("life-stage-table", "人生五段階（五運）総覧", "地格・人格・外格・総格・天格と人生の時期", false),
        ("early-earth", "初年運（地格）", "地格の深読み", false),
        ("main-person", "主運（人格）", "人格の深読み", false),
        ("support-outer", "助運（外格）", "外格の深読み", false),
        ("later-total", "晩年運（総格）", "総格の深読み", false),
        ("ancestral-heaven", "祖運と家系（天格）", "天格の深読み", false),
        ("stroke-guide", "画数と五格の計算ガイド", "数え方と式", false),
        ("kaiun-naming", "開運・命名・改名", "凶数への指針と吉数の候補", false),
        ("premium-deep-dive", "深読み統合ページ", "プロ限定の深読み", false),
    ];

    private readonly IReportLayoutStore _store;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        // A null settings object means nothing is stored: both lists get every default chapter,
        // enabled, and the custom chapter starts empty.
        var settings = store.Load();
        Fill(StandardChapters, StandardDefaults, settings?.StandardChapters);
        Fill(LifetimeChapters, LifetimeDefaults, settings?.LifetimeChapters);
        // The backing fields are set directly in the constructor, which bypasses the generated
        // setters and their change notifications.
        _customChapterTitle = settings?.CustomChapterTitle ?? "";
        _customChapterBody = settings?.CustomChapterBody ?? "";
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; } = [];

    public ObservableCollection<ReportChapterItem> LifetimeChapters { get; } = [];

    [ObservableProperty]
    private string _customChapterTitle;

    [ObservableProperty]
    private string _customChapterBody;

    [ObservableProperty]
    private string _status = "出す章にチェックを入れ、並び順を整えて「保存」を押してください。";

    /// <summary>
    /// Stored chapters come first in their stored order; chapters the settings do not name follow
    /// in the default order, enabled. Fixed chapters are always enabled.
    /// </summary>
    private static void Fill(
        ObservableCollection<ReportChapterItem> target,
        (string Key, string Name, string Description, bool Fixed)[] defaults,
        IReadOnlyList<ReportChapterSetting>? stored)
    {
        target.Clear();
        // Entries are removed as they are matched, so after the stored loop the dictionary holds
        // only the chapters the settings did not name.
        var byKey = defaults.ToDictionary(d => d.Key);
        foreach (var s in stored ?? [])
        {
            // A stored key that is no longer a default, or a repeat of a key already used, is
            // skipped. Example: stored [chart off, basic-info off] gives chart unchecked, then
            // basic-info checked because it is Fixed, then grid-table and the rest in default
            // order, all checked.
            if (!byKey.Remove(s.Key, out var d)) continue;
            target.Add(new ReportChapterItem(d.Key, d.Name, d.Description, s.Enabled || d.Fixed, d.Fixed));
        }
        foreach (var d in defaults.Where(d => byKey.ContainsKey(d.Key)))
        {
            target.Add(new ReportChapterItem(d.Key, d.Name, d.Description, true, d.Fixed));
        }
    }

    [RelayCommand]
    private void MoveUp(ReportChapterItem? item) => Move(item, -1);

    [RelayCommand]
    private void MoveDown(ReportChapterItem? item) => Move(item, +1);

    /// <summary>
    /// Works on whichever list holds the item. An item in neither list gets index -1 from
    /// LifetimeChapters and is ignored. Moving the first item up or the last item down does
    /// nothing: index 0 with delta -1 gives next -1.
    /// </summary>
    private void Move(ReportChapterItem? item, int delta)
    {
        if (item is null) return;
        var list = StandardChapters.Contains(item) ? StandardChapters : LifetimeChapters;
        var index = list.IndexOf(item);
        var next = index + delta;
        if (index < 0 || next < 0 || next >= list.Count) return;
        list.Move(index, next);
    }

    [RelayCommand]
    private void Save()
    {
        // Order is taken from the collections as they stand, so the stored order is the printed
        // order. Both custom fields are trimmed, so a whitespace-only title is stored as empty.
        _store.Save(new ReportLayoutSettings(
            StandardChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
            LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
            CustomChapterTitle.Trim(),
            CustomChapterBody.Trim()));
        Status = $"鑑定書の章立てを保存しました（{DateTime.Now:HH:mm}）。次に作るPDFから反映されます。";
    }

    /// <summary>すべての章を標準の並び順で出し、独自章を外して保存する。</summary>
    [RelayCommand]
    private void Reset()
    {
        // Passing null stored settings gives every chapter, enabled, in default order. Save runs
        // before the final status assignment, so the reset message replaces Save's timestamped
        // one.
        Fill(StandardChapters, StandardDefaults, null);
        Fill(LifetimeChapters, LifetimeDefaults, null);
        CustomChapterTitle = "";
        CustomChapterBody = "";
        Save();
        Status = "章立てを標準に戻しました。";
    }
}
