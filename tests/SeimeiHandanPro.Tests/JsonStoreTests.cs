/*
 * Tests the JSON-file stores for cockpit notes, mail templates, report layout, practitioner
 * profile and user rule set. Each test writes into its own temporary folder, then opens a fresh
 * store on the same path to show the data survives a new instance. Each test also pins what Load
 * returns before anything is saved: an empty list, the default template set, null, or the default
 * profile passed in. Dispose deletes the folder after every test.
 */
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Tests;

public sealed class JsonStoreTests : IDisposable
{
    /// <summary>
    /// The Guid suffix gives every test instance its own folder, so tests running in parallel never
    /// touch each other's files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "seimei-stores-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // The existence check keeps Dispose from throwing when a test never caused the folder to
        // be created.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// Files sit one level below _dir in "sub", which no test creates. Saving therefore has to
    /// create missing parent folders, and loading has to cope with a folder that is not there yet.
    /// </summary>
    private string PathOf(string name) => Path.Combine(_dir, "sub", name);

    [Fact]
    public void Cockpit_notes_are_appended_updated_and_deleted_per_customer()
    {
        var store = new JsonCockpitNoteStore(PathOf("cockpit-notes.json"));
        Assert.Empty(store.Load("c1"));

        store.Append("c1", new CockpitNoteEntry(DateTimeOffset.Now, "総合", 30, "初回メモ", "n1"));
        store.Append("c1", new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 45, "ID なしのメモ"));
        // Update finds the note by its id "n1" and replaces it in place, so the reload keeps the
        // original order: the rewritten text first, the id-less note second.
        store.Update("c1", new CockpitNoteEntry(DateTimeOffset.Now, "総合", 40, "書き直し", "n1"));

        var reopened = new JsonCockpitNoteStore(PathOf("cockpit-notes.json"));
        var notes = reopened.Load("c1");
        Assert.Equal(["書き直し", "ID なしのメモ"], notes.Select(n => n.Text));
        Assert.StartsWith("S-legacy-", notes[1].EntryId);

        reopened.Delete("c1", notes[1].EntryId);
        Assert.Single(reopened.Load("c1"));
        // Updating under customer "c2", which holds no note with this id, throws instead of adding
        // the note.
        Assert.Throws<InvalidOperationException>(() => reopened.Update("c2", notes[0]));
    }

    [Fact]
    public void Mail_templates_round_trip_and_fall_back_to_the_defaults()
    {
        var store = new JsonMailTemplateStore(PathOf("mail-templates.json"));
        // Assert.Same shows that, with no file, Load hands back the default instance itself rather
        // than an equal copy.
        Assert.Same(MailTemplateSet.Default, store.Load());

        store.Save(new MailTemplateSet("{customerName} 様 こんにちは", "敬具", "免責"));

        // Record equality compares the three strings, so a different store instance must read back
        // every field unchanged.
        Assert.Equal(new MailTemplateSet("{customerName} 様 こんにちは", "敬具", "免責"), new JsonMailTemplateStore(PathOf("mail-templates.json")).Load());
    }

    [Fact]
    public void Report_layout_round_trips_and_is_null_until_saved()
    {
        var store = new JsonReportLayoutStore(PathOf("report-layout.json"));
        Assert.Null(store.Load());

        store.Save(new ReportLayoutSettings(
            [new ReportChapterSetting("chart", false), new ReportChapterSetting("basic-info", true)],
            null, "ご挨拶", "本文"));

        // The null-forgiving operator is safe here because the layout has just been saved.
        var loaded = new JsonReportLayoutStore(PathOf("report-layout.json")).Load()!;
        Assert.Equal([new ReportChapterSetting("chart", false), new ReportChapterSetting("basic-info", true)], loaded.StandardChapters!);
        // A null chapter list is written and read back as null, not turned into an empty list.
        Assert.Null(loaded.LifetimeChapters);
        Assert.Equal("ご挨拶", loaded.CustomChapterTitle);
    }

    [Fact]
    public void Practitioner_profile_round_trips_and_a_missing_or_corrupt_file_gives_the_default()
    {
        var path = PathOf("practitioner-profile.json");
        var store = new JsonPractitionerProfileStore(path, SeimeiHandanBranding.DefaultProfile);
        Assert.Same(SeimeiHandanBranding.DefaultProfile, store.Load());

        var mine = SeimeiHandanBranding.DefaultProfile with { Brand = "鑑定所 朱", PractitionerName = "山田 花子", Contact = "hanako@example.jp" };
        store.Save(mine);
        Assert.Equal(mine, new JsonPractitionerProfileStore(path, SeimeiHandanBranding.DefaultProfile).Load());

        // The same store instance returns the default after the file is corrupted. Load therefore
        // rereads the file on every call instead of returning the profile it saved, and it treats
        // unparseable JSON as if no file existed.
        File.WriteAllText(path, "{ not json");
        Assert.Same(SeimeiHandanBranding.DefaultProfile, store.Load());
    }

    [Fact]
    public void User_rule_set_round_trips_and_is_null_until_saved()
    {
        var store = new JsonUserRuleSetStore(PathOf("user-ruleset.json"));
        Assert.Null(store.Load());

        var profile = new CalculationProfile("SEIMEI_USER_DEFINED", "ユーザー定義",
            GlyphStyleMode.Shinjitai, RadicalStrokeMode.DictionaryNormal, ReisuMode.Disabled, GaikakuMode.HeadPlusTail);
        store.Save(profile);

        // Equality here covers the id, the display name and all four mode enums, so the enum
        // values must survive the JSON round trip.
        Assert.Equal(profile, new JsonUserRuleSetStore(PathOf("user-ruleset.json")).Load());
    }
}
