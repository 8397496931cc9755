/*
 * Builds a social post from a fixed template without AI: the trimmed summary or a built-in tip
 * picked by date, a fixed closing line, and the hashtags, with one default tag when there are no
 * seeds. Its DateHeading and RemoveForbiddenTerms helpers are shared with the llama-server
 * generator.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>
/// AIを使わずにSNS投稿文の下書きを作る：日付の見出し、話題（鑑定の要約、無ければ日付で選ぶ姓名判断の豆知識）、
/// 結びの一文、ハッシュタグ。投稿に載せない語は伏せ字にする。
/// </summary>
public sealed class OfflineSocialPostComposer : ISocialPostGenerator
{
    private static readonly string[] GeneralTopics =
    [
        "人格は「主運」とも呼ばれ、その人の中心となる性格や才能を表すとされます。",
        "総格は名前全体の画数の合計で、人生全体の流れを読むときの目安になります。",
        "三才は天格・人格・地格の五行の組み合わせで、心と体のバランスを見る手がかりです。",
        "陰陽は画数の奇数・偶数の並びで、名前全体の釣り合いを見る指標です。",
        "外格は家族以外の人との関わりや、周りからの印象の傾向を表すとされます。",
    ];

    public Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        var topic = string.IsNullOrWhiteSpace(request.TopicSummary)
            ? GeneralTopics[request.Date.DayOfYear % GeneralTopics.Length]
            : request.TopicSummary.Trim();
        var hashtags = request.HashtagSeeds.Count > 0 ? string.Join(" ", request.HashtagSeeds) : "#姓名判断";
        var text = $"""
            【{DateHeading(request.Date)}の姓名判断メモ】
            {topic}
            名前は毎日いちばん多く呼ばれる言葉。画数や響きに込められた意味を知ると、自分らしい一歩が見えてきます。
            {hashtags}
            """;
        return Task.FromResult(new SocialPostResult(
            RemoveForbiddenTerms(text, request.ForbiddenTerms), false, "テンプレートから投稿文の下書きを作りました（AI未使用）。"));
    }

    /// <summary>
    /// DayOfWeek numbers Sunday as 0, so the seven-character string must begin with Sunday.
    /// </summary>
    internal static string DateHeading(DateOnly date) => $"{date.Month}月{date.Day}日（{"日月火水木金土"[(int)date.DayOfWeek]}）";

    /// <summary>投稿に載せない語を、長いものから順に「○○」に置き換える。</summary>
    internal static string RemoveForbiddenTerms(string text, IReadOnlyList<string> forbiddenTerms)
    {
        // Longer terms go first so that a term containing a shorter one is masked whole; with "AB"
        // and "ABC", "ABC" becomes ○○ instead of ○○C. Blank terms are skipped because Replace
        // rejects an empty search string.
        foreach (var term in forbiddenTerms.Where(t => !string.IsNullOrWhiteSpace(t)).OrderByDescending(t => t.Length))
            text = text.Replace(term, "○○", StringComparison.Ordinal);
        return text;
    }
}
