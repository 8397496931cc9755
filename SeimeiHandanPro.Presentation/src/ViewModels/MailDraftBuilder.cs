/*
 * Builds a mail draft from reading text. It splits the text into heading and body sections, drops
 * those with blank bodies, and picks sections until their running length reaches a window around a
 * target character count. Each category's priority list holds its own heading substrings followed
 * by the shared core ones. Build tries that list in order, then tops up with the remaining
 * sections in text order. Chosen sections are emitted in their original text order, and unknown
 * input falls back to the first category, general.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeimeiHandanPro.Application.Readings;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// 鑑定本文から、選んだカテゴリ（鑑定対象）に沿った「メール下書き」を作る。
/// 本文をセクション（見出し＋本文）に分け、カテゴリの優先キーワードを見出しに含むセクションから順に、
/// 目標文字数の範囲に収まるよう選んで本文順に並べる。
/// </summary>
public static class MailDraftBuilder
{
    /// <summary>
    /// セクション見出しに含まれていれば「コア」扱いを意味する固定キーワード。各カテゴリの優先キーワードの
    /// 後ろに付け足して、どのカテゴリでもコアセクションを候補にする（見出し文字列の部分一致で判定する）。
    /// </summary>
    private static readonly string[] CoreFillerKeywords =
    [
        "総合（", // 「総合（気性）」「総合（五行）」など読めるスタイルのコア見出し。
        "五格の概要",
        "人格（主運）",
        "五運（年代運）",
        "開運のヒント",
        "三才配置",
        "陰陽配置",
        "性格・気質",
        "総括",
        "鑑定にあたって",
    ];

    // 選択できるカテゴリ（鑑定対象）の一覧。PriorityKeywords はそのカテゴリにとって
    // 「を優先的に本文へ落とし込む読める場所の見出しに含まれる文字列」を並べたもの。
    public static readonly IReadOnlyList<CategoryOption> Categories =
    [
        new("general", "総合", "総合", Prepend(["総合（", "テーマ別の深掘り（総合"], CoreFillerKeywords)),
        new("love", "恋愛・結婚", "恋愛", Prepend(["恋愛・家庭", "テーマ別の深掘り（恋愛"], CoreFillerKeywords)),
        new("work", "仕事・適職", "仕事", Prepend(["仕事・適性", "テーマ別の深掘り（仕事"], CoreFillerKeywords)),
        new("family", "家庭", "家庭", Prepend(["恋愛・家庭", "テーマ別の深掘り（家庭"], CoreFillerKeywords)),
        new("money", "金運", "金運", Prepend(["金運", "テーマ別の深掘り（金運"], CoreFillerKeywords)),
        new("health", "健康", "健康", Prepend(["性格・気質", "テーマ別の深掘り（健康"], CoreFillerKeywords)),
        new("social", "対人", "対人", Prepend(["対人・社会", "テーマ別の深掘り（対人"], CoreFillerKeywords)),
    ];

    /// <summary>
    /// Head entries come first, so headings specific to the category are tried before the shared
    /// core ones; a keyword found in both lists, as with health, just meets sections already used.
    /// </summary>
    private static string[] Prepend(string[] head, string[] tail)
        => head.Concat(tail).ToArray();

    /// <summary>未対応の id が来たら最も包括的な「総合」へフォールバックするための安全策。</summary>
    public static CategoryOption ResolveCategory(string categoryId)
        => Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// <summary>
    /// 外部テキストから鑑定対象カテゴリを解決する。
    /// id の完全一致（大文字小文字を区別しない）→ 表示名・テーマの包含一致 → 最後に「結婚」→「恋愛・結婚」、
    /// 「適職」→「仕事・適職」の別名。それでも解決できないものは「総合」へ返す。
    /// </summary>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Categories[0];
        }

        var t = text.Trim();
        // Ids are compared ignoring case after trimming, so " LOVE " resolves to love.
        var exact = Categories.FirstOrDefault(c => c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        if (exact is not null)
        {
            return exact;
        }

        // Matching runs in both directions and the first category in list order wins: "金運について"
        // contains the theme 金運 and resolves to money, while text containing both 総合 and 金運
        // resolves to general.
        var partial = Categories.FirstOrDefault(c =>
            c.Label.Contains(t, StringComparison.Ordinal) || t.Contains(c.Label, StringComparison.Ordinal) ||
            c.ReadingTheme.Contains(t, StringComparison.Ordinal) || t.Contains(c.ReadingTheme, StringComparison.Ordinal));
        if (partial is not null)
        {
            return partial;
        }
        return t switch
        {
            "結婚" => Categories.First(c => c.Id == "love"),
            "適職" => Categories.First(c => c.Id == "work"),
            _ => Categories[0],
        };
    }

    public static MailDraftResult Build(string readingText, string categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);
        // Sections with blank bodies are removed here, so their headings never reach the draft,
        // and every index below refers to this filtered list.
        List<(string Heading, string Body)> sections = ReadingTextSections.Split(readingText).Where(s => !string.IsNullOrWhiteSpace(s.Body)).ToList();

        // With targetChars 1000 the window is 850 to 1150.
        var lowerBound = (int)Math.Floor(targetChars * 0.85);
        var upperBound = (int)Math.Ceiling(targetChars * 1.15);

        var usedIndex = new HashSet<int>();
        var total = 0;

        // 1) よみたい場所の見出しに含まれている文字列を、本文の前から順に足す。
        foreach (var keyword in category.PriorityKeywords)
        {
            // Checked only between keywords, so one keyword can add several matching sections in a
            // row and overshoot the lower bound, as long as each one stays under the upper bound.
            if (total >= lowerBound)
            {
                break;
            }
            for (var i = 0; i < sections.Count; i++)
            {
                if (usedIndex.Contains(i)) continue;
                // An ordinal substring test on the heading alone; the keyword 総合（ matches both
                // 総合（気性） and 総合（五行）.
                if (!sections[i].Heading.Contains(keyword, StringComparison.Ordinal)) continue;
                AddIfFits(i, ref total, ref usedIndex, sections, upperBound);
            }
        }

        // 2) まだ長さが足りていなければ、残りのセクションを本文順でくわえる（固定フォールバック先）。
        if (total < lowerBound)
        {
            // Rescans from the first section, skipping any that are already used or too long,
            // until the lower bound is reached.
            for (var i = 0; i < sections.Count && total < lowerBound; i++)
            {
                AddIfFits(i, ref total, ref usedIndex, sections, upperBound);
            }
        }

        // Filtering by index restores text order, so a love section picked first still follows any
        // earlier core sections.
        var ordered = sections.Where((_, i) => usedIndex.Contains(i)).ToList();
        var body = string.Join("\n\n", ordered.Select(s => s.Heading + "\n" + s.Body));
        // CharCount is the length of the joined text, which includes the two-character separators
        // that the running total leaves out.
        return new MailDraftResult(body, body.Length, targetChars, lowerBound, upperBound, ordered.Select(s => s.Heading).ToList());

        static void AddIfFits(int i, ref int total, ref HashSet<int> usedIndex, List<(string Heading, string Body)> sections, int upperBound)
        {
            if (usedIndex.Contains(i))
            {
                return;
            }
            var n = SectionLength(sections[i]);
            // When nothing has been chosen yet, any section is accepted: total 0 with n 2000 and
            // upper 1150 still adds it.
            if (total > 0 && total + n > upperBound)
            {
                return;
            }
            usedIndex.Add(i);
            total += n;
        }
    }

    /// <summary>見出し＋本文の長さを文字数で見積もる（改行 1 文字ぶんを見出しと本文の間に入れて数える）。</summary>
    private static int SectionLength((string Heading, string Body) section)
        => section.Heading.Length + 1 + section.Body.Length;

    public sealed record CategoryOption(string Id, string Label, string ReadingTheme, IReadOnlyList<string> PriorityKeywords);

    public sealed record MailDraftResult(
        string Text,
        int CharCount,
        int TargetChars,
        int LowerBound,
        int UpperBound,
        IReadOnlyList<string> UsedHeadings);
}
