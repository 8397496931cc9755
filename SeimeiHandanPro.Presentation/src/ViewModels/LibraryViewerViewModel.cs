/*
 * Builds a read-only viewer over the premium passage library: the constructor loads every entry
 * once, computes totals and a category list with per-category counts, then shows the first filter
 * result. Category, keyword and related-only filters are reapplied by RefreshEntries whenever any
 * of them changes, and the related set comes from SetChart, which looks up the passages matching
 * the current chart's numbers and patterns. Filtering only narrows the loaded list and never
 * changes passage text.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Text;
using SeimeiHandanPro.Text.Library;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// 文章辞典の閲覧機能（Premium専用）。
/// カテゴリ×検索の絞り込み。「現在の鑑定の該当文だけ」は鍵数の見出しキーから関連文を導く。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>
    /// Sentinel name for the "すべて" item; RefreshEntries skips the category filter when the selected
    /// item carries it.
    /// </summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>カテゴリの表示名。</summary>
    private static readonly Dictionary<string, string> CategoryDisplayNames = new(StringComparer.Ordinal)
    {
        ["人格深読み"] = "人格81数深読み",
        ["総格深読み"] = "総格81数深読み",
        ["陰陽配置深読み"] = "陰陽配置",
        ["地格深読み"] = "地格の要点（幼少期）",
        ["外格深読み"] = "外格の要点（対外運）",
        ["三才パターン深読み"] = "三才パターン",
        ["音の響き深読み"] = "音の響き",
        ["特殊数理深読み"] = "特殊数理",
        ["人生段階深読み"] = "人生段階（五運）",
        ["相性深読み"] = "相性",
        ["命名テーマ深読み"] = "命名テーマ",
    };

    /// <summary>
    /// Sort position for category items; names missing here go after all listed ones.
    /// </summary>
    private static readonly string[] CategoryOrder =
    [
        "人格深読み", "総格深読み", "陰陽配置深読み", "地格深読み", "外格深読み", "三才パターン深読み",
        "音の響き深読み", "特殊数理深読み", "人生段階深読み", "相性深読み", "命名テーマ深読み",
    ];

    private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;
    /// <summary>
    /// Null means no related set, and the related-only filter is then skipped instead of hiding
    /// everything.
    /// </summary>
    private HashSet<PremiumReadingEntry>? _relatedEntries;   // 現在の鑑定に該当する文（null＝鑑定なし）

    public LibraryViewerViewModel()
    {
        // Without premium the list is empty, so totals are zero and only the "すべて" item exists,
        // with count 0.
        _allEntries = AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : [];
        TotalCount = _allEntries.Count;
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        // The "すべて" item is always first, which the constructor relies on when picking the initial
        // selection from Categories[0].
        var cats = new List<LibraryCategoryItem> { new(AllCategoryKey, "すべて", TotalCount) };
        cats.AddRange(_allEntries.GroupBy(e => e.Category, StringComparer.Ordinal)
            .Select(g => new LibraryCategoryItem(g.Key, DisplayName(g.Key), g.Count()))
            .OrderBy(c => CategoryIndex(c.Name)));
        Categories = cats;

        Entries = [];
        // Assigns the backing field, so no change callback fires; the explicit RefreshEntries call
        // that follows fills Entries instead.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    public int TotalCount { get; }
    public int TotalCharCount { get; }
    public string HeaderStats { get; }
    public IReadOnlyList<LibraryCategoryItem> Categories { get; }
    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    [ObservableProperty] private LibraryCategoryItem _selectedCategory = default!;
    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private PremiumReadingEntry? _selectedEntry;
    [ObservableProperty] private bool _hasChart;
    [ObservableProperty] private bool _relatedOnly;
    [ObservableProperty] private int _relatedCount;
    [ObservableProperty] private int _hitCount;

    partial void OnSelectedCategoryChanged(LibraryCategoryItem value) => RefreshEntries();
    partial void OnSearchTextChanged(string value) => RefreshEntries();
    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    /// <summary>最新の鑑定を受け取り「現在の鑑定の該当文だけ」を更新（文章生成はしない＝辞典は文章を変えない）。</summary>
    /// <param name="chart">現在の鑑定（なければ null）。</param>
    public void SetChart(SeimeiChart? chart)
    {
        HasChart = chart is not null;
        // A chart on a non-premium build still sets HasChart, but the related set stays null and
        // RelatedCount becomes 0.
        _relatedEntries = chart is not null && AppEdition.IsPremium ? BuildRelatedEntries(chart) : null;
        RelatedCount = _relatedEntries?.Count ?? 0;
        if (!HasChart)
        {
            // If RelatedOnly was true, this assignment triggers its own refresh, so RefreshEntries
            // can run twice here.
            RelatedOnly = false;   // 鑑定が消えたらカテゴリ表示へ（Entries が空のまま残らないように）
        }
        RefreshEntries();
    }

    private void RefreshEntries()
    {
        var query = _allEntries.AsEnumerable();
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
        {
            query = query.Where(e => e.Category == SelectedCategory.Name);
        }
        // Filters combine with AND; for example, category "相性深読み" plus related-only shows only
        // related passages in that category.
        if (RelatedOnly && _relatedEntries is not null)
        {
            query = query.Where(e => _relatedEntries.Contains(e));
        }

        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            query = query.Where(e =>
                e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // The query is materialised once, so the filter lambdas run once and the count and
        // selection check use the same results.
        var hits = query.ToList();
        Entries.Clear();
        foreach (var entry in hits)
        {
            Entries.Add(entry);
        }
        HitCount = hits.Count;

        // The selection is kept while it is still among the hits. Otherwise it moves to the first
        // hit, or to null when nothing matches.
        if (SelectedEntry is null || !hits.Contains(SelectedEntry))
        {
            SelectedEntry = hits.FirstOrDefault();
        }
    }

    private static string DisplayName(string category)
        => CategoryDisplayNames.TryGetValue(category, out var name) ? name : category;

    private static int CategoryIndex(string category)
    {
        var index = Array.IndexOf(CategoryOrder, category);
        // An unknown category gets int.MaxValue, so it sorts last; OrderBy is stable, so several
        // unknown categories keep their grouping order.
        return index >= 0 ? index : int.MaxValue;
    }

    /// <summary>現在の鑑定が該当する辞典見出しを走査して、その文集合を作る（画面用・文章生成非依存）。</summary>
    private static HashSet<PremiumReadingEntry> BuildRelatedEntries(SeimeiChart chart)
    {
        var set = new HashSet<PremiumReadingEntry>();
        // Lookups may return null when no passage exists for a key, and those results are simply
        // skipped.
        void Add(PremiumReadingEntry? entry) { if (entry is not null) set.Add(entry); }

        var jinkaku = chart.Grids[GridKind.Person];
        var soukaku = chart.Grids[GridKind.Total];
        var chikaku = chart.Grids[GridKind.Earth];
        var gaikaku = chart.Grids[GridKind.Outer];

        Add(JinkakuNumberLibrary.Find(jinkaku.LookupNumber.ToString()));
        Add(SoukakuNumberLibrary.Find(soukaku.LookupNumber.ToString()));
        Add(ChigaiKakuLibrary.FindEarth(chikaku.LookupNumber));
        Add(ChigaiKakuLibrary.FindOuter(gaikaku.LookupNumber));
        Add(SansaiLibrary.Find(chart.Sansai.Pattern));

        var inYou = ProfessionalReadingTextGenerator.ClassifyInYouPattern(chart.InYou.Sequence);
        // Each viewpoint forms a key such as "{pattern}-work", giving up to five passages per
        // yin-yang pattern.
        foreach (var view in InYouViewpoints) Add(InyouLibrary.Find($"{inYou}-{view}"));

        // The given-name reading is used unless it is blank, then the surname reading; a null row
        // adds no sound passages.
        var sound = OtoGogyouLibrary.ClassifyRow(string.IsNullOrWhiteSpace(chart.Input.GivenReading)
            ? chart.Input.SurnameReading
            : chart.Input.GivenReading);
        if (sound is not null)
        {
            foreach (var view in OtoGogyouViewpoints) Add(OtoGogyouLibrary.Find($"{sound}-{view}"));
        }

        foreach (var pattern in TokushuLibrary.DetectPatterns(chart.Grids))
        {
            foreach (var view in TokushuViewpoints) Add(TokushuLibrary.Find($"{pattern}-{view}"));
        }

        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            // Each life stage reads the fortune of the grid with the same kind as the stage.
            Add(LifeStageLibrary.Find(stage.Kind, chart.Grids[stage.Kind].Fortune));
        }

        Add(NamingThemeLibrary.FindForLookupNumber(jinkaku.LookupNumber));
        return set;
    }

    private static readonly string[] InYouViewpoints = ["personality", "work", "social", "family", "growth"];
    private static readonly string[] OtoGogyouViewpoints = ["impression", "nickname", "echo"];
    private static readonly string[] TokushuViewpoints = ["general", "work", "family", "social"];
}
