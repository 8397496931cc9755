/*
 * Checks that reading text splits into sections at 【…】 headings, and that the presentation script
 * builder hands those sections to timed chapters with minute budgets and short cues taken from
 * each body.
 */
using SeimeiHandanPro.Application.Readings;

namespace SeimeiHandanPro.Tests;

public class ReadingsTests
{
    /// <summary>
    /// Text before the first heading is dropped, the first line has a CRLF ending, 【金運】 has an
    /// empty body and 【付録】 fits no chapter.
    /// </summary>
    private const string Reading =
        "前置きは捨てられる\r\n" +
        "【総合（鑑定の要点）】\n要点です。続きます。\n" +
        "【三才配置】\n木火土の流れです。\n" +
        "【人格（主運）の深読み】\n主運の話。\n" +
        "【金運】\n\n" +
        "【総括】\nまとめの一文\n二行目\n" +
        "【付録】\nどの章にも入らない。\n";

    [Fact]
    public void Reading_text_splits_into_headed_sections()
    {
        var sections = ReadingTextSections.Split(Reading).ToList();

        Assert.Equal(["【総合（鑑定の要点）】", "【三才配置】", "【人格（主運）の深読み】", "【金運】", "【総括】", "【付録】"], sections.Select(s => s.Heading));
        Assert.Equal("要点です。続きます。", sections[0].Body);
        // The empty 【金運】 still yields a section, with an empty body.
        Assert.Equal("", sections[3].Body);
        Assert.Empty(ReadingTextSections.Split("見出しのない文"));
    }

    [Fact]
    public void Presentation_script_gives_each_section_to_the_first_matching_chapter()
    {
        var chapters = PresentationScriptBuilder.Build(Reading, 30);

        Assert.Equal([ScriptChapterKind.GridIntroduction, ScriptChapterKind.SansaiInYou, ScriptChapterKind.ThemeDeepDive, ScriptChapterKind.Summary],
            chapters.Select(c => c.Kind));
        Assert.Equal([10, 7, 8, 5], chapters.Select(c => c.MinutesBudget));
        Assert.Equal(["【総合（鑑定の要点）】", "【人格（主運）の深読み】"], chapters[0].Sections.Select(s => s.Heading));
        Assert.Empty(chapters[2].Sections); // 金運 has no body
        // A cue is the body's first sentence up to 。, or, when the first line has none, that line
        // with its newline.
        Assert.Equal("要点です。", chapters[0].Sections[0].Cue);
        Assert.Equal("まとめの一文\n", chapters[3].Sections[0].Cue);
        Assert.Equal([18, 14, 18, 10], PresentationScriptBuilder.Build(Reading, 45).Select(c => c.MinutesBudget));
    }
}
