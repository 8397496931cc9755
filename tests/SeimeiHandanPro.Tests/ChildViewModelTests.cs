/*
 * Drives the shell's child view models through their commands and then reads the JSON stores in
 * the application folder to check what was written. Every test starts from the sample customer 佐藤
 * 太郎 (stored as C-SAMPLE) and the chart the harness sets up. The Environment collection keeps
 * these tests from running in parallel with the other tests in that collection.
 */
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Presentation.ViewModels;

namespace SeimeiHandanPro.Tests;

/// <summary>The shell's child view models, reached through a shell wired as the program wires it (in trial).</summary>
[Collection("Environment")]
public sealed class ChildViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for every test, so each test gets its own harness and no
    /// stored file carries over to the next test.
    /// </summary>
    private readonly ShellHarness _harness = new();

    private ShellViewModel Shell => _harness.Shell;

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void LiveCockpit_SavesListsAndDeletesANoteForTheCustomer()
    {
        var cockpit = Shell.Cockpit;
        Assert.Equal("佐藤 太郎", cockpit.CustomerName);

        // The surrounding spaces are trimmed when the note is saved.
        cockpit.NoteText = " 仕事運について質問あり ";
        cockpit.SaveNoteToHistoryCommand.Execute(null);
        var note = Assert.Single(cockpit.NoteHistory);
        Assert.Equal("仕事運について質問あり", note.Text);
        // A separate store instance reads the file, which shows that the note reached disk and not
        // only the in-memory list.
        Assert.Single(new JsonCockpitNoteStore(_harness.AppFile("cockpit-notes.json")).Load("C-SAMPLE"));

        cockpit.SelectedNote = note;
        cockpit.DeleteSelectedNoteCommand.Execute(null);

        // Deleting asks for confirmation exactly once, as counted by the harness's confirm
        // service, and the deletion then goes ahead.
        Assert.Equal(1, _harness.Confirm.Asked);
        Assert.Empty(cockpit.NoteHistory);
        Assert.Empty(new JsonCockpitNoteStore(_harness.AppFile("cockpit-notes.json")).Load("C-SAMPLE"));
    }

    [Fact]
    public void MailReadingPack_DraftsForTheChart_AndSavesTheTemplates()
    {
        var pack = Shell.MailPack;

        pack.GenerateDraftCommand.Execute(null);
        // The greeting keeps its {customerName} placeholder, and it is saved unexpanded.
        pack.GreetingTemplate = "{customerName} 様\nいつもありがとうございます。";
        pack.SaveTemplatesCommand.Execute(null);

        Assert.Equal("佐藤 太郎", pack.Addressee);
        Assert.False(string.IsNullOrWhiteSpace(pack.DraftText));
        Assert.True(pack.CharCount > 0);
        Assert.Equal("{customerName} 様\nいつもありがとうございます。",
            new JsonMailTemplateStore(_harness.AppFile("mail-templates.json")).Load().Greeting);
    }

    [Fact]
    public void PresentationMode_ShowsTheBoardsAndAScriptForTheChart()
    {
        var mode = Shell.PresentationMode;
        Assert.True(mode.HasChart);
        // The presenter shows the same chart as the shell's last calculation, compared here
        // through the person grid's strokes.
        Assert.Equal(Shell.LastChart!.Grids.Person.Strokes, mode.Presenter!.Chart.Grids.Person.Strokes);
        Assert.NotEmpty(mode.ScriptChapters);

        // Choosing the kyokusu board deselects the grid board, and switching to the script tab
        // leaves the present tab.
        mode.SelectThemeCommand.Execute(PresentationTheme.KyokusuBoard);
        mode.ShowScriptTabCommand.Execute(null);

        Assert.True(mode.IsKyokusuBoardSelected);
        Assert.False(mode.IsGridBoardSelected);
        Assert.False(mode.IsPresentTab);
    }

    [Fact]
    public void LibraryViewer_FiltersByCategoryAndWord()
    {
        var library = Shell.Library;
        var category = library.Categories[1];

        // Selecting a category must leave exactly as many entries as that category's count, all of
        // that category.
        library.SelectedCategory = category;
        Assert.Equal(category.Count, library.Entries.Count);
        Assert.All(library.Entries, e => Assert.Equal(category.Name, e.Category));

        // The word is taken from an entry title, so at least one hit is certain; a match may be in
        // the title or the body.
        var word = library.Entries[0].Title;
        library.SearchText = word;
        Assert.NotEmpty(library.Entries);
        Assert.All(library.Entries, e => Assert.True(e.Title.Contains(word) || e.Body.Contains(word)));
        Assert.Equal(library.Entries.Count, library.HitCount);
    }

    [Fact]
    public void ReportStudio_SavesTheChapterLayout_AndResetsIt()
    {
        var studio = Shell.ReportStudio;
        var store = new JsonReportLayoutStore(_harness.AppFile("report-layout.json"));
        var narrative = studio.StandardChapters.Single(c => c.Key == "narrative");

        // Narrative is disabled and moved up one place, so it is saved second to last. After a
        // reset it is back in last place and every chapter is enabled.
        narrative.IsEnabled = false;
        studio.MoveUpCommand.Execute(narrative);
        studio.CustomChapterTitle = "ご挨拶";
        studio.SaveCommand.Execute(null);

        var saved = store.Load()!;
        Assert.Equal(new ReportChapterSetting("narrative", false), saved.StandardChapters![^2]);
        Assert.Equal("ご挨拶", saved.CustomChapterTitle);
        Assert.Equal(studio.LifetimeChapters.Count, saved.LifetimeChapters!.Count);

        studio.ResetCommand.Execute(null);

        var reset = store.Load()!;
        Assert.Equal("narrative", reset.StandardChapters![^1].Key);
        Assert.All(reset.StandardChapters.Concat(reset.LifetimeChapters!), c => Assert.True(c.Enabled));
        Assert.Equal("", reset.CustomChapterTitle);
    }
}
