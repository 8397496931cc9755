/*
 * The switch and the index of the premium reading libraries. Enabled is set once at start from the
 * edition and read by the reading generators before they add any deep-reading passage; AllEntries
 * walks every library in the order of the library viewer's category list.
 */
namespace SeimeiHandanPro.Text.Library;

/// <summary>研究版の深読みライブラリ全体（有効フラグと全エントリー）。</summary>
public static class PremiumReadingLibrary
{
    /// <summary>研究版の深読みを鑑定文に加えるか（起動時に版から設定）。</summary>
    public static bool Enabled { get; set; }

    /// <summary>全ライブラリのエントリー（辞典画面のカテゴリ順）。</summary>
    public static IEnumerable<PremiumReadingEntry> AllEntries() =>
        JinkakuNumberLibrary.Entries
            .Concat(SoukakuNumberLibrary.Entries)
            .Concat(InyouLibrary.Entries)
            .Concat(ChigaiKakuLibrary.Entries)
            .Concat(SansaiLibrary.Entries)
            .Concat(OtoGogyouLibrary.Entries)
            .Concat(TokushuLibrary.Entries)
            .Concat(LifeStageLibrary.Entries)
            .Concat(NameCompatLibrary.Entries)
            .Concat(NamingThemeLibrary.Entries);
}
