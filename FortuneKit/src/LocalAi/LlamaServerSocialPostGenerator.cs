/*
 * Drafts a social post through the local llama-server, and hands the request to the injected
 * fallback generator when the host reports it is unavailable, the chat call fails, or the reply is
 * blank. The user prompt holds the date heading, the trimmed topic (or a default tip about the
 * five grids when the topic is blank) and the hashtag seeds. The AI reply is masked with the same
 * helper that OfflineSocialPostComposer uses for its template.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>
/// ローカルAI（llama-server）でSNS投稿文の下書きを作る。AIが使えないとき、失敗したとき、返答が空のときは fallback に任せる。
/// 返答から投稿に載せない語を伏せ字にする。
/// </summary>
public sealed class LlamaServerSocialPostGenerator : ISocialPostGenerator
{
    private const string SystemPrompt =
        "あなたは姓名判断の鑑定士がSNSに載せる短い投稿文を書く日本語のアシスタントです。" +
        "与えられた日付と話題をもとに、140字前後の親しみやすい敬体の投稿文を1つだけ書いてください。" +
        "人名・名前の読み・個人を特定できる情報は書かないこと。運勢の断定や誇張はしないこと。" +
        "最後の行に、ハッシュタグ候補から選んだハッシュタグを付けること。出力は投稿文のみとすること。";

    private readonly LlamaServerHost _host;
    private readonly ISocialPostGenerator _fallback;

    public LlamaServerSocialPostGenerator(LlamaServerHost host, ISocialPostGenerator fallback)
    {
        _host = host;
        _fallback = fallback;
    }

    public async Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
    {
        if (!_host.IsAvailable())
            return await _fallback.GenerateAsync(request, cancellationToken).ConfigureAwait(false);

        var prompt = $"""
            日付：{OfflineSocialPostComposer.DateHeading(request.Date)}
            話題：{(string.IsNullOrWhiteSpace(request.TopicSummary) ? "姓名判断の基本（五格・画数）についての豆知識" : request.TopicSummary.Trim())}
            ハッシュタグ候補：{string.Join(" ", request.HashtagSeeds)}
            """;
        string reply;
        try
        {
            reply = await _host.CompleteChatAsync(
                [new("system", SystemPrompt), new("user", prompt)],
                temperature: 0.8,
                maxTokens: 400,
                cancellationToken).ConfigureAwait(false);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            // A failure that is not a cancellation becomes an empty reply, so it reaches the
            // fallback path below. When the token is cancelled, the filter lets the exception
            // propagate.
            reply = "";
        }

        // The reply is trimmed before the length check, so a reply made only of whitespace counts
        // as empty.
        reply = OfflineSocialPostComposer.RemoveForbiddenTerms(reply.Trim(), request.ForbiddenTerms);
        if (reply.Length > 0)
            return new SocialPostResult(reply, true, "ローカルAIで投稿文の下書きを作りました。");

        var offline = await _fallback.GenerateAsync(request, cancellationToken).ConfigureAwait(false);
        // Only Status is rewritten, to show that the local AI was tried first; the fallback's text
        // and flag are kept.
        return offline with { Status = "ローカルAIで作れなかったため、" + offline.Status };
    }
}
