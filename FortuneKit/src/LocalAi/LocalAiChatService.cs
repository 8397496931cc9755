/*
 * Answers an assistant question through the local llama-server. Earlier turns are replayed as user
 * or assistant messages between the request's system prompt and the new question. Unavailability,
 * a failure that is not a cancellation, or a blank reply all return the configured unavailable
 * message rather than throwing.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>
/// ローカルAI（llama-server）でAIアシスタントの質問に答える。AIが使えないとき、失敗したとき、返答が空のときは案内文を返す。
/// </summary>
public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly LlamaServerHost _host;
    private readonly string _unavailableMessage;

    public LocalAiChatService(LlamaServerHost host, string unavailableMessage)
    {
        _host = host;
        _unavailableMessage = unavailableMessage;
    }

    public async Task<string> AskAsync(AiAssistantRequest request, CancellationToken cancellationToken = default)
    {
        if (!_host.IsAvailable())
            return _unavailableMessage;

        var messages = new List<LlamaChatMessage> { new("system", request.SystemPrompt) };
        // A null History is treated as having no earlier turns.
        foreach (var turn in request.History ?? [])
            messages.Add(new(turn.IsUser ? "user" : "assistant", turn.Text));
        messages.Add(new("user", request.Question));

        try
        {
            var reply = await _host.CompleteChatAsync(messages, temperature: 0.3, maxTokens: 1024, cancellationToken).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(reply) ? _unavailableMessage : reply.Trim();
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return _unavailableMessage;
        }
    }
}
