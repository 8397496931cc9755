/*
 * Turns a request for a social post draft into a call on the generator port and returns the draft
 * it produces. The use case keeps the generator it was given and forwards the request and
 * cancellation token unchanged, doing no filtering of its own, so any check against ForbiddenTerms
 * happens in the generator.
 */
namespace FortuneKit.Application.Operations;

/// <summary>
/// SNS投稿文の依頼。TopicSummary は話題にする鑑定の要約（無ければ null）、
/// ForbiddenTerms は投稿文に載せない語（お客様の氏名など）。
/// </summary>
public sealed record SocialPostRequest(
    DateOnly Date,
    string? TopicSummary,
    IReadOnlyList<string> HashtagSeeds,
    IReadOnlyList<string> ForbiddenTerms);

/// <summary>SNS投稿文の下書き。Status は画面の状態表示に出す。</summary>
public sealed record SocialPostResult(string Text, bool UsedLocalModel, string Status);

public interface ISocialPostGenerator
{
    Task<SocialPostResult> GenerateAsync(SocialPostRequest request, CancellationToken cancellationToken = default);
}

public sealed class GenerateSocialPostUseCase
{
    private readonly ISocialPostGenerator _generator;

    public GenerateSocialPostUseCase(ISocialPostGenerator generator) => _generator = generator;

    public Task<SocialPostResult> ExecuteAsync(SocialPostRequest request, CancellationToken cancellationToken = default)
        => _generator.GenerateAsync(request, cancellationToken);
}
