/*
 * Splits a reading into headed sections, drops those with blank bodies, and gives each remaining
 * section to the first of four fixed chapters whose heading fragments it contains, keeping reading
 * order. Each chapter gets a minute budget from the course length. Each section keeps its body
 * unchanged and gains its first sentence as a cue. Sections whose headings match no fragment
 * appear in no chapter.
 */
namespace SeimeiHandanPro.Application.Readings;

/// <summary>講義・発声台本の 1 章。</summary>
public sealed record ScriptChapter(
    ScriptChapterKind Kind,
    string Label,
    int MinutesBudget,
    IReadOnlyList<ScriptSection> Sections);

/// <summary>
/// 鑑定フルテキストを「講義・発声台本」の章（講義の区切り）に分解する。
/// <para>
/// 紹介時間に応じた章の時間配分を決め、各章へ該当する
/// <see cref="ReadingTextSections"/> の節を振り分ける。鑑定の結論を変えず、
/// 鑑定フルテキストと同じ文面のまま並べ替えるだけである。
/// </para>
/// </summary>
public static class PresentationScriptBuilder
{
    /// <summary>章の割り当て順と対象集合。先にマッチした章へ採番する。</summary>
    private static readonly (ScriptChapterKind Kind, string Label, string[] Matchers)[] Chapters =
    [
        (
            ScriptChapterKind.GridIntroduction,
            "五格の紹介",
            [
                "総合（",
                "五格の概要",
                "人格（主運）"
            ]
        ),
        (
            ScriptChapterKind.SansaiInYou,
            "三才・陰陽",
            [
                "三才配置",
                "陰陽配置"
            ]
        ),
        (
            ScriptChapterKind.ThemeDeepDive,
            "テーマ深読み",
            [
                "深読み",
                "深掘り",
                "五運（年代運）",
                "性格・気質",
                "仕事・適性",
                "金運",
                "恋愛・家庭",
                "対人・社会"
            ]
        ),
        (
            ScriptChapterKind.Summary,
            "まとめ",
            [
                "開運のヒント",
                "総括",
                "鑑定にあたって"
            ]
        )
    ];

    /// <summary>
    /// 紹介時間（分）ごとの章の目標時間（分）。
    /// </summary>
    private static readonly Dictionary<int, Dictionary<ScriptChapterKind, int>> MinuteBudgets = new()
    {
        [30] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.GridIntroduction] = 10,
            [ScriptChapterKind.SansaiInYou] = 7,
            [ScriptChapterKind.ThemeDeepDive] = 8,
            [ScriptChapterKind.Summary] = 5
        },
        [60] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.GridIntroduction] = 18,
            [ScriptChapterKind.SansaiInYou] = 14,
            [ScriptChapterKind.ThemeDeepDive] = 18,
            [ScriptChapterKind.Summary] = 10
        }
    };

    /// <summary>時間配分が定義された紹介分数（分）。昇順。</summary>
    public static IReadOnlyList<int> AvailableCourseMinutes { get; } = [.. MinuteBudgets.Keys.OrderBy(minutes => minutes)];

    /// <summary>
    /// Always returns four chapters in the fixed order, even when a chapter gets no sections; an
    /// empty chapter still carries its minute budget.
    /// </summary>
    public static IReadOnlyList<ScriptChapter> Build(string readingText, int courseMinutes)
    {
        // The used set records positions in this list, so the list must not change while chapters
        // are filled.
        var sections = ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // Only 30 and 60 have budgets. Any other length, such as 45, falls back to the 60-minute
        // split of 18, 14, 18 and 10 minutes.
        var budgets = MinuteBudgets.TryGetValue(courseMinutes, out var perChapter)
            ? perChapter
            : MinuteBudgets[60];

        var chapters = new List<ScriptChapter>(Chapters.Length);
        // Holds the indexes already given to a chapter, so a heading that matches several chapters
        // goes only to the first. For example, a heading containing both 人格（主運） and 深読み lands in
        // 五格の紹介, not テーマ深読み.
        var used = new HashSet<int>();

        foreach (var (kind, label, matchers) in Chapters)
        {
            var chapterSections = new List<ScriptSection>();
            for (var i = 0; i < sections.Count; i++)
            {
                if (used.Contains(i))
                {
                    continue;
                }

                var heading = sections[i].Heading;
                // Matching is an ordinal substring test on the trimmed heading, brackets included,
                // so a fragment need not sit at the start.
                if (matchers.Any(m => heading.Contains(m, StringComparison.Ordinal)))
                {
                    used.Add(i);
                    chapterSections.Add(new ScriptSection(
                        sections[i].Heading,
                        sections[i].Body,
                        FirstSentence(sections[i].Body)));
                }
            }

            chapters.Add(new ScriptChapter(
                kind,
                label,
                budgets.GetValueOrDefault(kind),
                chapterSections));
        }

        return chapters;
    }

    private static string FirstSentence(string body)
    {
        var index = body.IndexOfAny(['。', '\n']);
        // Cuts after the first 。 or newline. For the body 吉数です。詳しくは the index is 4, so the cue is
        // 吉数です。. With no such character, or one at position 0, the whole body is the cue.
        return index > 0 ? body[..(index + 1)] : body;
    }
}
