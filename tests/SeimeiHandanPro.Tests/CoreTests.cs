/*
 * Pins the stroke counts and grid arithmetic of SeimeiCalculationEngine under the Kumazaki profile
 * and variants made from it with with-expressions. The tests also check the advisors and analyzers
 * that read its charts: compatibility, naming suggestions, business names, kyokusu alerts, name
 * diffs and five-element edges. Each expected number follows from the character strokes given in
 * the comments. Unknown or empty input is expected to give a chart with warnings instead of an
 * exception.
 */
using FortuneKit.Domain;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Tests;

public class CoreTests
{
    private static readonly CalculationProfile Kumazaki = new("SEIMEI_KUMAZAKI", "熊崎式");
    private readonly SeimeiCalculationEngine _engine = new();

    /// <summary>
    /// Only surname, given name and optional stroke overrides are set, and a null profile falls
    /// back to Kumazaki.
    /// </summary>
    private SeimeiChart Chart(string surname, string given, CalculationProfile? calc = null,
        IReadOnlyDictionary<string, int>? overrides = null) =>
        _engine.Calculate(new NameProfile(surname, given, "", "", StrokeOverrides: overrides), calc ?? Kumazaki);

    [Fact]
    public void Calculates_the_five_grids_sansai_and_inyou_for_a_bundled_name()
    {
        var chart = Chart("佐藤", "太郎");

        // 佐7 藤21 (康熙) 太4 郎14 (康熙)
        Assert.Equal([7, 21, 4, 14], chart.AllCharacters.Select(c => c.Strokes));
        // Heaven is 7+21=28 and person is 21+4=25 (last surname plus first given character). Earth
        // is 4+14=18, total is 46, and outer 21 equals 46−25.
        Assert.Equal(28, chart.Grids.Heaven.Strokes);
        Assert.Equal(25, chart.Grids.Person.Strokes);
        Assert.Equal(18, chart.Grids.Earth.Strokes);
        Assert.Equal(21, chart.Grids.Outer.Strokes);
        Assert.Equal(46, chart.Grids.Total.Strokes);
        Assert.Equal(FiveElement.土, chart.Grids.Person.Element);
        Assert.Equal(3, chart.Sansai.Pattern.Length);
        // 7 and 21 are odd while 4 and 14 are even, which gives ○○●●: ○ marks an odd count and ●
        // an even one.
        Assert.Equal("○○●●", chart.InYou.Pattern);
        Assert.NotEqual(Fortune.未確定, chart.OverallFortune);
        Assert.Empty(chart.Warnings);

        // 海 通常9画（氵3＋毎6）
        var plain = Chart("海", "太郎", Kumazaki with { RadicalStroke = RadicalStrokeMode.DictionaryNormal });
        // The with-expression changes only the radical mode and leaves the rest of Kumazaki as it
        // is.
        Assert.Equal(9, plain.SurnameCharacters[0].Strokes);
    }

    [Fact]
    public void Reads_kanji_that_only_the_unihan_table_holds()
    {
        var chart = Chart("菅", "優奈");

        Assert.False(chart.HasUnknownCharacters);
        Assert.All(chart.AllCharacters, c => Assert.Equal(StrokeSource.Unihan, c.Source));
        // 菅 (艸 を 6 画とする康熙の数え方で 14) 優17 奈8
        Assert.Equal([14, 17, 8], chart.AllCharacters.Select(c => c.Strokes));
        Assert.Equal(15, chart.Grids.Heaven.Strokes); // 1字姓に霊数1

        var plain = Chart("菅", "優奈", Kumazaki with { RadicalStroke = RadicalStrokeMode.DictionaryNormal });
        // Under DictionaryNormal 菅 counts 11, three fewer than the Kangxi-style 14.
        Assert.Equal(11, plain.SurnameCharacters[0].Strokes);
    }

    [Fact]
    public void Stroke_override_and_glyph_variant_change_the_strokes()
    {
        // Overriding 藤 to 18 lowers heaven from 28 to 7+18=25 and marks that character as Manual.
        var overridden = Chart("佐藤", "太郎", overrides: new Dictionary<string, int> { ["藤"] = 18 });
        Assert.Equal(StrokeSource.Manual, overridden.SurnameCharacters[1].Source);
        Assert.Equal(25, overridden.Grids.Heaven.Strokes);

        // By default 沢 is counted in its old form 澤, at 16 strokes.
        var kyujitai = Chart("沢", "太郎");
        Assert.Equal("澤", kyujitai.SurnameCharacters[0].Glyph);
        Assert.Equal(16, kyujitai.SurnameCharacters[0].Strokes);

        // In Shinjitai mode the character is no longer sourced as Kyujitai.
        var shinjitai = Chart("沢", "太郎", Kumazaki with { GlyphStyle = GlyphStyleMode.Shinjitai });
        Assert.NotEqual(StrokeSource.Kyujitai, shinjitai.SurnameCharacters[0].Source);
    }

    [Fact]
    public void Rule_set_modes_change_reisu_and_outer_grid()
    {
        // For the one-character surname 森, reisu adds 1 to heaven but does not enter the total, so
        // disabling it lowers heaven by exactly 1 and leaves the total unchanged.
        var withReisu = Chart("森", "優花");
        var withoutReisu = Chart("森", "優花", Kumazaki with { Reisu = ReisuMode.Disabled });
        // HeadPlusTail makes outer the first surname character plus the last given character, 佐7 +
        // 郎14 = 21, which here equals the default outer of 21.
        var headTail = Chart("佐藤", "太郎", Kumazaki with { Gaikaku = GaikakuMode.HeadPlusTail });

        Assert.Equal(withReisu.Grids.Heaven.Strokes - 1, withoutReisu.Grids.Heaven.Strokes);
        Assert.Equal(withReisu.Grids.Total.Strokes, withoutReisu.Grids.Total.Strokes);
        Assert.Equal(7 + 14, headTail.Grids.Outer.Strokes);
        // Changing a rule mode changes the ruleset signature, so charts made under different rules
        // can be told apart.
        Assert.NotEqual(Kumazaki.RulesetSignature, (Kumazaki with { Reisu = ReisuMode.Disabled }).RulesetSignature);
    }

    [Fact]
    public void Unknown_characters_and_empty_names_still_give_a_chart_with_warnings()
    {
        // An emoji has no stroke entry. It counts 0, sets HasUnknownCharacters and adds a warning
        // instead of failing.
        var unknown = Chart("佐藤", "\U0001F600");
        Assert.True(unknown.HasUnknownCharacters);
        Assert.Equal(0, unknown.GivenCharacters[0].Strokes);
        Assert.NotEmpty(unknown.Warnings);

        // A blank given name yields no given characters, and person then equals 21, the strokes of
        // 藤 alone.
        var noGiven = Chart("佐藤", " ");
        Assert.Empty(noGiven.GivenCharacters);
        Assert.Equal(21, noGiven.Grids.Person.Strokes);

        var noSurname = Chart("", "太郎");
        // An empty surname still gives a chart, and the problem is reported as a warning.
        Assert.Contains("姓が空です。氏名を確認してください。", noSurname.Warnings);
    }

    [Fact]
    public void Compatibility_of_two_names()
    {
        var a = Chart("佐藤", "太郎");
        var b = Chart("森", "優花");

        var result = _engine.Analyze(a, b);

        Assert.Same(a, result.A);
        Assert.InRange(result.Score, 0, 100);
        Assert.Contains("佐藤 太郎 と 森 優花", result.Summary);
        // The compatibility result carries exactly six highlights.
        Assert.Equal(6, result.Highlights.Count);
    }

    [Fact]
    public void Naming_candidates_for_a_surname_avoid_warned_grids()
    {
        // The request asks for two given characters and at most five results; the other two
        // positional values are passed as they stand.
        var candidates = _engine.SuggestGivenNames(
            new NameProfile("佐藤", "", "", ""), Kumazaki, new NamingRequest(2, 1, 12, MaxResults: 5));

        Assert.InRange(candidates.Count, 1, 5);
        Assert.All(candidates, c =>
        {
            Assert.Equal(2, c.GivenStrokes.Count);
            Assert.Contains(c.Sansai.Fortune, new[] { Fortune.大吉, Fortune.吉 });
            // Skip(1) leaves the first grid of Grids.All out of the check for 凶 and 大凶.
            Assert.DoesNotContain(c.Grids.All.Skip(1), g => g.Fortune is Fortune.凶 or Fortune.大凶);
        });
        // Candidates are ordered by score, highest first, and ties are allowed.
        Assert.True(candidates.Zip(candidates.Skip(1)).All(p => p.First.Score >= p.Second.Score));

        // A surname whose strokes are unknown yields no candidates at all.
        Assert.Empty(_engine.SuggestGivenNames(new NameProfile("\U0001F600", "", "", ""), Kumazaki, new NamingRequest(1)));
    }

    [Fact]
    public void Business_name_analysis_counts_without_the_corporate_form()
    {
        var shop = BusinessNameAnalyzer.Analyze("山田商店", Kumazaki);
        var company = BusinessNameAnalyzer.Analyze("株式会社山田商店", Kumazaki);
        var counted = BusinessNameAnalyzer.Analyze("株式会社山田商店", Kumazaki, includeCorporateForm: true);

        Assert.Equal(4, shop.CharacterCount);
        Assert.Equal(shop.Characters.Sum(c => c.Strokes), shop.TotalStrokes);
        // Head strokes 3 equal the strokes of 山, the first character.
        Assert.Equal(3, shop.HeadStrokes);
        Assert.False(shop.HasUnknownCharacters);
        Assert.False(shop.BusinessEvaluation.EndsWith('。'));
        // By default 株式会社 is left out of the count and adds a single warning. Counting it raises
        // the length from 4 to 8 characters.
        Assert.Equal(shop.TotalStrokes, company.TotalStrokes);
        Assert.Single(company.Warnings);
        Assert.Equal(8, counted.CharacterCount);
    }

    [Fact]
    public void Kyokusu_alerts_and_name_diff_before_and_after_a_rename()
    {
        // 人格 9 (凶) : 田5 + 四4
        var before = Chart("田", "四郎", overrides: new Dictionary<string, int> { ["四"] = 4 });
        // After the rename, person is 田5 + 太4 = 9, the same as 田5 + 四4 before, so the person row
        // should report no stroke change.
        var after = Chart("田", "太郎");

        var alerts = KyokusuAdvisor.Extract(before);
        Assert.Contains(alerts, a => a.Kind == GridKind.Person && a.KindName == "人格");
        Assert.True(KyokusuAdvisor.HasKyokusu(before));
        Assert.Contains("人格（主運）", KyokusuAdvisor.Summarize(before));

        var diff = NameDiffBuilder.Build(before, after);
        Assert.Equal(before.Grids.Person.Strokes != after.Grids.Person.Strokes, diff.GridRows.Single(r => r.Kind == GridKind.Person).StrokesChanged);
        // Every alert found before the rename is classed as either resolved or remaining.
        Assert.Equal(alerts.Count, diff.ResolvedAlerts.Count + diff.RemainingAlerts.Count);
    }

    [Fact]
    public void Gokaku_correlation_gives_the_two_sansai_edges()
    {
        var chart = Chart("佐藤", "太郎");

        var edges = GokakuCorrelationAdvisor.SansaiEdges(chart);

        Assert.Equal([(GridKind.Heaven, GridKind.Person), (GridKind.Person, GridKind.Earth)], edges.Select(e => (e.From, e.To)));
        // 天格28 (金) と 人格25 (土): 土生金 の相生; 人格25 (土) と 地格18 (金) も相生
        Assert.All(edges, e => Assert.Equal(ElementRelationKind.Generates, e.Relation));
        Assert.Equal("相生", edges[0].Label);
    }
}
