/*
 * Checks the reading text generators against charts from the calculation engine under 熊崎式. It
 * covers the headings of the professional and compatibility readings, which premium passages
 * appear when PremiumReadingLibrary is on, the reading use case end to end, and the SNS card
 * builder. It also checks that every premium library answers each key its callers can form. Tests
 * that depend on the library switch set it through WithPremium, which restores the previous value.
 */
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using SeimeiHandanPro.Text.Library;

namespace SeimeiHandanPro.Tests;

/// <summary>PremiumReadingLibrary.Enabled is process-wide: the tests that read or flip it run alone.</summary>
[CollectionDefinition("PremiumReadingLibrary", DisableParallelization = true)]
public class PremiumReadingLibraryCollection;

[Collection("PremiumReadingLibrary")]
public class TextTests
{
    /// <summary>
    /// Built-in profile created directly rather than through the catalog, so no files are needed.
    /// </summary>
    private static readonly CalculationProfile Kumazaki = new("SEIMEI_KUMAZAKI", "熊崎式");
    private readonly SeimeiCalculationEngine _engine = new();

    private SeimeiChart Chart(string surname, string given, string surnameReading, string givenReading) =>
        _engine.Calculate(new NameProfile(surname, given, surnameReading, givenReading), Kumazaki);

    /// <summary>
    /// The finally block restores the flag even when generation throws, so a failing test cannot
    /// leave it flipped for the next one.
    /// </summary>
    private static string WithPremium(bool enabled, Func<string> generate)
    {
        var before = PremiumReadingLibrary.Enabled;
        PremiumReadingLibrary.Enabled = enabled;
        try { return generate(); }
        finally { PremiumReadingLibrary.Enabled = before; }
    }

    [Fact]
    public void Professional_reading_writes_every_section_for_a_computed_chart()
    {
        var chart = Chart("佐藤", "太郎", "さとう", "たろう");

        // With the library off, only the standard sections are written.
        var text = WithPremium(false, () => new ProfessionalReadingTextGenerator().Generate(chart, "仕事"));

        foreach (var heading in new[]
                 {
                     "【総合（仕事）】", "【五格の概要（天/人/地/外/総の画数と吉凶）】", "【人格（主運）】", "【五運（年代運）】",
                     "【三才配置】", "【陰陽配置】", "【性格・気質】", "【仕事・適性】", "【金運】", "【恋愛・家庭】",
                     "【対人・社会】", "【テーマ別の深掘り（仕事）】", "【総括】", "【鑑定にあたって】",
                 })
        {
            Assert.Contains(heading, text);
        }
        // Line endings are normalised so the check holds whether the generator writes LF or CRLF.
        Assert.StartsWith("【総合（仕事）】\n佐藤 太郎様のお名前を", text.ReplaceLineEndings("\n"));
        Assert.Contains($"人格は{chart.Grids.Person.Strokes}画（{ReadingMaster.FortuneLabel(chart.Grids.Person.Fortune)}）", text);
        Assert.Contains($"三才は{chart.Sansai.Pattern}", text);
        // No deep-read heading appears while the library is off.
        Assert.DoesNotContain("の深読み", text);
    }

    [Fact]
    public void Premium_passages_appear_only_when_the_library_is_enabled()
    {
        var chart = Chart("佐藤", "太郎", "さとう", "たろう");
        var generator = new ProfessionalReadingTextGenerator();

        var on = WithPremium(true, () => generator.Generate(chart, "仕事"));
        var off = WithPremium(false, () => generator.Generate(chart, "仕事"));

        // The premium library keys are built from LookupNumber.
        var person = chart.Grids.Person.LookupNumber;
        var total = chart.Grids.Total.LookupNumber;
        var pattern = ProfessionalReadingTextGenerator.ClassifyInYouPattern(chart.InYou.Sequence);
        // Each passage must be in the premium text and absent from the plain one, showing that the
        // switch alone adds it.
        foreach (var passage in new[]
                 {
                     JinkakuNumberLibrary.Find(person.ToString())!.Body,
                     SoukakuNumberLibrary.Find(total.ToString())!.Body,
                     SansaiLibrary.Find(chart.Sansai.Pattern)!.Body,
                     InyouLibrary.Find($"{pattern}-work")!.Body,
                     LifeStageLibrary.Find(GridKind.Person, chart.Grids.Person.Fortune)!.Body,
                     NamingThemeLibrary.FindForLookupNumber(person)!.Body,
                     OtoGogyouLibrary.Find("タ-echo")!.Body,
                 })
        {
            Assert.Contains(passage, on);
            Assert.DoesNotContain(passage, off);
        }
        // Premium mode adds deep-read headings that name the person number and the chosen theme.
        Assert.Contains($"【人格{person}の深読み　対人・仕事・中年期】", on);
        Assert.Contains("【陰陽配置の深読み　仕事】", on);
    }

    [Fact]
    public void Compatibility_reading_is_written_for_two_charts()
    {
        var a = Chart("佐藤", "太郎", "さとう", "たろう");
        var b = Chart("鈴木", "花子", "すずき", "はなこ");
        // Analyze yields the scores that the compatibility text quotes.
        var result = _engine.Analyze(a, b);
        var generator = new CompatibilityReadingTextGenerator();

        var off = WithPremium(false, () => generator.Generate(a, b, result));
        var on = WithPremium(true, () => generator.Generate(a, b, result));

        Assert.StartsWith("【総合所見（相性）】", off);
        foreach (var heading in new[] { "【人格・総格の相性】", "【天格・地格・外格の相性】", "【三才配置の相性】", "【恋愛・結婚の相性】", "【つきあい方のヒント】", "【鑑定にあたって】" })
        {
            Assert.Contains(heading, off);
        }
        Assert.Contains($"人格の相性はおよそ{result.PersonScore}点", off);
        Assert.Contains("鈴木 花子様", off);
        // The premium compatibility passage is keyed by how the two person-grid elements relate,
        // with -general appended.
        var compat = NameCompatLibrary.Find(NameCompatLibrary.ClassifyRelation(a.Grids.Person.Element, b.Grids.Person.Element) + "-general")!;
        Assert.Contains(compat.Body, on);
        Assert.DoesNotContain(compat.Body, off);
    }

    [Fact]
    public void Execute_reading_use_case_takes_a_request_to_a_chart_and_its_reading()
    {
        // The user rule set file goes in a temporary folder that the finally block deletes.
        var folder = Directory.CreateTempSubdirectory("seimei-text-");
        try
        {
            var useCase = new ExecuteReadingUseCase(
                new SeimeiCalculationEngine(),
                new DefaultRuleSetCatalog(new JsonUserRuleSetStore(Path.Combine(folder.FullName, "user-ruleset.json"))),
                new ProfessionalReadingTextGenerator());

            // The theme 恋愛 appears in both the opening heading and the theme heading.
            var result = useCase.Execute(new ReadingRequest("佐藤", "太郎", "さとう", "たろう", null, "恋愛"));

            Assert.Equal(25, result.Chart.Grids.Person.Strokes);
            Assert.Equal(DefaultRuleSetCatalog.KumazakiId, result.Chart.RuleSetId);
            Assert.StartsWith("【総合（恋愛）】", result.ReadingText);
            Assert.Contains("【テーマ別の深掘り（恋愛）】\n恋愛を深掘りすると", result.ReadingText.ReplaceLineEndings("\n"));
        }
        finally
        {
            folder.Delete(true);
        }
    }

    [Fact]
    public void Sns_content_builder_builds_the_days_cards()
    {
        var date = new DateOnly(2025, 1, 1);
        var chart = Chart("佐藤", "太郎", "さとう", "たろう");

        var kanji = SnsContentBuilder.BuildTodayKanji(date);
        var suri = SnsContentBuilder.BuildSuriIntroduction(date);
        var sansai = SnsContentBuilder.BuildSansaiPoint(chart);

        // The kanji card's meaning comes from the 81-number dictionary entry for its number.
        Assert.Equal((date, 1), (kanji.Date, kanji.Number));
        Assert.Equal(Kikkyo81Dictionary.Lookup(1).Meaning, kanji.Meaning);
        Assert.Equal((date, 41, Kikkyo81Dictionary.Lookup(41).FortuneLabel), (suri.Date, suri.Number, suri.FortuneLabel));
        Assert.Equal(chart.Sansai.Pattern, sansai.Pattern);
        Assert.Equal(ReadingMaster.SansaiTone(chart.Sansai.Fortune), sansai.Tone);
        // This date is the 81st day of its year and gives number 81.
        Assert.Equal(81, SnsContentBuilder.BuildTodayKanji(new DateOnly(2025, 3, 22)).Number);
    }

    [Fact]
    public void Each_library_answers_every_key_its_callers_can_ask()
    {
        // Every number from 1 to 81 must have a person entry, a total entry and a naming-theme
        // entry.
        for (var n = 1; n <= 81; n++)
        {
            Assert.Equal("人格深読み", JinkakuNumberLibrary.Find(n.ToString())?.Category);
            Assert.Equal("総格深読み", SoukakuNumberLibrary.Find(n.ToString())?.Category);
            Assert.NotNull(NamingThemeLibrary.FindForLookupNumber(n));
        }

        var elements = Enum.GetValues<FiveElement>();
        // Every ordered three-element combination must have a 三才 entry, keyed by the element names
        // joined together.
        foreach (var h in elements)
        foreach (var p in elements)
        foreach (var e in elements)
        {
            Assert.NotNull(SansaiLibrary.Find($"{h}{p}{e}"));
        }

        // These sequences, once classified, give the 陰陽 pattern names whose five views must all
        // exist.
        var sequences = new InYouKind[][]
        {
            [InYouKind.陽, InYouKind.陽, InYouKind.陽], [InYouKind.陰, InYouKind.陰],
            [InYouKind.陽, InYouKind.陰, InYouKind.陽], [InYouKind.陽, InYouKind.陽, InYouKind.陰, InYouKind.陰],
        };
        foreach (var pattern in sequences.Select(ProfessionalReadingTextGenerator.ClassifyInYouPattern))
        foreach (var view in new[] { "personality", "work", "social", "family", "growth" })
        {
            Assert.NotNull(InyouLibrary.Find($"{pattern}-{view}"));
        }

        // Each life stage must have an entry for every fortune that the 81-number master uses.
        foreach (var stage in LifeStageMaster.InLifeOrder)
        foreach (var fortune in Kikkyo81Master.All.Select(k => k.Fortune).Distinct())
        {
            Assert.NotNull(LifeStageLibrary.Find(stage.Kind, fortune));
        }

        foreach (var a in elements)
        foreach (var b in elements)
        {
            Assert.NotNull(NameCompatLibrary.Find(NameCompatLibrary.ClassifyRelation(a, b) + "-general"));
        }
        // Relations depend on order: 木 to 火 feeds and the reverse is fed; 木 to 土 overcomes and the
        // reverse is overcome; equal elements are same.
        Assert.Equal(["feeds", "fed", "overcomes", "overcome", "same"],
            new[] { (FiveElement.木, FiveElement.火), (FiveElement.火, FiveElement.木), (FiveElement.木, FiveElement.土), (FiveElement.土, FiveElement.木), (FiveElement.水, FiveElement.水) }
                .Select(x => NameCompatLibrary.ClassifyRelation(x.Item1, x.Item2)));

        var all = PremiumReadingLibrary.AllEntries().ToList();
        // Distinct keeps first occurrences, so this also fixes the order in which the categories
        // are listed.
        Assert.Equal(
            ["人格深読み", "総格深読み", "陰陽配置深読み", "地格深読み", "外格深読み", "三才パターン深読み",
             "音の響き深読み", "特殊数理深読み", "人生段階深読み", "相性深読み", "命名テーマ深読み"],
            all.Select(x => x.Category).Distinct());
        // No two entries share both a category and a key.
        Assert.Equal(all.Count, all.Select(x => (x.Category, x.Key)).Distinct().Count());
    }
}
