/*
 * Lists the script chapters in script order and holds one section's heading, body and opening cue.
 */
namespace SeimeiHandanPro.Application.Readings;

/// <summary>講義・発声台本の章の種類（台本での並び順）。</summary>
public enum ScriptChapterKind
{
    GridIntroduction,
    SansaiInYou,
    ThemeDeepDive,
    Summary,
}

/// <summary>台本の 1 節（見出し・本文・話し始めのきっかけとなる最初の一文）。</summary>
public sealed record ScriptSection(string Heading, string Body, string Cue);
