/*
 * Use cases that pass reading text and assistant questions through to two ports, a text polisher
 * and a local AI chat, with no checks or changes of their own. Each use case keeps the port it was
 * built with and forwards the caller's cancellation token, so what happens when no local model is
 * present is decided by the port.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定文を整えた結果。Mode は画面の状態表示に出す。</summary>
public sealed record TextPolishResult(string Text, bool UsedLocalModel, string Mode, IReadOnlyList<string> Notes);

/// <summary>鑑定文を整える（ローカルAI、またはAIなし）。</summary>
public interface ILocalTextPolisher
{
    Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken = default);
}

public sealed class PolishReadingTextUseCase
{
    private readonly ILocalTextPolisher _polisher;

    public PolishReadingTextUseCase(ILocalTextPolisher polisher) => _polisher = polisher;

    /// <summary>
    /// The returned task is the polisher's own, so its exceptions and cancellation reach the caller
    /// as they are.
    /// </summary>
    public Task<TextPolishResult> ExecuteAsync(string text, CancellationToken cancellationToken = default)
        => _polisher.PolishAsync(text, cancellationToken);
}

/// <summary>AIアシスタントとの対話の1発言（利用者側なら IsUser）。</summary>
public sealed record AiChatTurn(bool IsUser, string Text);

/// <summary>AIアシスタントへの質問。History はこの質問より前の対話。</summary>
public sealed record AiAssistantRequest(string SystemPrompt, string Question, IReadOnlyList<AiChatTurn>? History = null);

/// <summary>ローカルAIとの対話。AIが使えないときは案内文を返す。</summary>
public interface ILocalAiChat
{
    Task<string> AskAsync(AiAssistantRequest request, CancellationToken cancellationToken = default);
}

public sealed class AskAiAssistantUseCase
{
    private readonly ILocalAiChat _chat;

    public AskAiAssistantUseCase(ILocalAiChat chat) => _chat = chat;

    public Task<string> ExecuteAsync(AiAssistantRequest request, CancellationToken cancellationToken = default)
        => _chat.AskAsync(request, cancellationToken);
}
