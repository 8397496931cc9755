/*
 * Exercises the rule set catalog, built from the fixed schools plus one user set read from a JSON
 * file, and checks that switching schools changes the computed grids. Each test instance works in
 * its own temporary folder, which is deleted on dispose.
 */
using FortuneKit.Domain;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Rulesets;

namespace SeimeiHandanPro.Tests;

public sealed class RuleSetTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per instance keeps runs apart. The folder is not created here, and Dispose
    /// checks that it exists because a test may never write into it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "seimei-rulesets-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    [Fact]
    public void Catalog_lists_the_built_in_schools_and_the_saved_user_set()
    {
        var store = new JsonUserRuleSetStore(Path.Combine(_dir, "user-ruleset.json"));
        var catalog = new DefaultRuleSetCatalog(store);

        var all = new GetRuleSetsUseCase(catalog).Execute();
        Assert.Equal("SEIMEI_KUMAZAKI", all[0].RuleSetId);
        Assert.Equal(new CalculationProfile("SEIMEI_KUMAZAKI", "熊崎式（標準）"), all[0].Profile);
        Assert.Equal(all.Count, all.Select(r => r.Profile.RulesetSignature).Distinct().Count() + 1); // the unsaved user set copies 熊崎式
        var user = Assert.Single(all, r => r.Editable);
        Assert.Equal("SEIMEI_USER_DEFINED", user.RuleSetId);

        store.Save(new CalculationProfile("SEIMEI_USER_DEFINED", "ユーザー定義", Reisu: ReisuMode.Disabled, Gaikaku: GaikakuMode.HeadPlusTail));

        // The same catalog instance sees the saved profile, so the store's contents are picked up
        // after the catalog was built.
        var saved = catalog.GetRequired("SEIMEI_USER_DEFINED");
        Assert.Equal(ReisuMode.Disabled, saved.Profile.Reisu);
        Assert.Equal(GaikakuMode.HeadPlusTail, saved.Profile.Gaikaku);
        Assert.Equal("SEIMEI_KUMAZAKI", catalog.GetRequired(null).RuleSetId);
        Assert.Throws<KeyNotFoundException>(() => catalog.GetRequired("NO_SUCH_SCHOOL"));
    }

    [Fact]
    public void Each_built_in_school_changes_the_grids_it_is_meant_to_change()
    {
        // Nothing is ever saved to none.json, so only the built-in schools matter here.
        var catalog = new DefaultRuleSetCatalog(new JsonUserRuleSetStore(Path.Combine(_dir, "none.json")));
        var engine = new SeimeiCalculationEngine();
        var name = new NameProfile("林", "太郎", "", "", null, Gender.Male);
        SeimeiChart Chart(string id) => engine.Calculate(name, catalog.GetRequired(id).Profile);

        var kumazaki = Chart("SEIMEI_KUMAZAKI");
        // Turning off 霊数 lowers the heaven grid by exactly one for the one-character surname 林.
        Assert.Equal(kumazaki.Grids.Heaven.Strokes - 1, Chart("SEIMEI_NO_REISU").Grids.Heaven.Strokes);
        Assert.NotEqual(kumazaki.Grids.Outer.Strokes, Chart("SEIMEI_GAIKAKU_HEAD_TAIL").Grids.Outer.Strokes);
        Assert.True(Chart("SEIMEI_SHINJITAI").Grids.Earth.Strokes < kumazaki.Grids.Earth.Strokes); // 郎: 邑 7 画 → 阝 3 画
    }
}
