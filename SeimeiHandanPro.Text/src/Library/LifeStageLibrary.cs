/*
 * Builds one deep reading for each life stage of LifeStageMaster crossed with each grade a grid can
 * take from the 81-number table (5 × 5), once, when the class is first used. Each text joins the
 * stage's role and age band with the ReadingMaster wording for the grade and the grid's time note.
 * Find takes the grid kind and grade together; the key is their names joined by a hyphen.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Text.Library;

/// <summary>人生段階（五運）×吉凶の深読みライブラリ（25件）。</summary>
public static class LifeStageLibrary
{
    /// <summary>格の吉凶として現れる5区分。</summary>
    private static readonly Fortune[] Fortunes = { Fortune.大吉, Fortune.吉, Fortune.半吉, Fortune.凶, Fortune.大凶 };

    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>25件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>格（人生段階）と吉凶で深読みエントリーを引く。</summary>
    public static PremiumReadingEntry? Find(GridKind kind, Fortune fortune) =>
        All.FirstOrDefault(e => e.Key == $"{kind}-{fortune}");

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            foreach (var f in Fortunes)
            {
                var body = $"{stage.StageName}（{stage.AgeBand}）は、{stage.Role}です。" +
                           $"{stage.StageName}を映す{SeimeiCodes.Kanji(stage.Kind)}が{ReadingMaster.FortuneLabel(f)}のとき、{ReadingMaster.FortuneTone(f)}。" +
                           $"{ReadingMaster.GridTimeNote(stage.Kind)}。" +
                           $"{stage.StageName}では、{ReadingMaster.FortuneAdvice(f)}。";
                list.Add(new PremiumReadingEntry("人生段階深読み", $"{stage.Kind}-{f}", $"{stage.StageName}×{f}の深読み（{stage.AgeBand}）", body));
            }
        }
        return list;
    }
}
