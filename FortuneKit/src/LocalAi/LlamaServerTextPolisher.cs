/*
 * Polishes a reading text with the local llama-server at a low temperature. It defers to the
 * fallback polisher when the host is unavailable, the call fails without cancellation, or the
 * trimmed reply is empty. A successful result notes the model file name. A fallback result keeps
 * the offline output, but prefixes its Mode and puts the reason first in Notes.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>
/// ローカルAI（llama-server）で鑑定文を整える。AIが使えないとき、失敗したとき、返答が空のときは fallback に任せる。
/// </summary>
public sealed class LlamaServerTextPolisher : ILocalTextPolisher
{
    private readonly LlamaServerHost _host;
    private readonly string _systemPrompt;
    private readonly ILocalTextPolisher _fallback;

    public LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, ILocalTextPolisher fallback)
    {
        _host = host;
        _systemPrompt = systemPrompt;
        _fallback = fallback;
    }

    public async Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        if (!_host.IsAvailable())
            return await _fallback.PolishAsync(text, cancellationToken).ConfigureAwait(false);

        string reply;
        try
        {
            // The token limit follows the input length: 100 characters give 200, raised to the
            // floor of 256; 1000 give 2000; 3000 give 6000, capped at 4096.
            reply = (await _host.CompleteChatAsync(
                [new("system", _systemPrompt), new("user", text)],
                temperature: 0.2,
                maxTokens: Math.Clamp(text.Length * 2, 256, 4096),
                cancellationToken).ConfigureAwait(false)).Trim();
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The exception message becomes the leading note of the fallback result.
            return await FallBackAsync(text, ex.Message, cancellationToken).ConfigureAwait(false);
        }

        if (reply.Length == 0)
            return await FallBackAsync(text, "ローカルAIの返答が空でした。", cancellationToken).ConfigureAwait(false);

        return new TextPolishResult(reply, true, "ローカルAIで整えました。", [$"モデル: {Path.GetFileName(_host.ModelPath)}"]);
    }

    private async Task<TextPolishResult> FallBackAsync(string text, string reason, CancellationToken cancellationToken)
    {
        var offline = await _fallback.PolishAsync(text, cancellationToken).ConfigureAwait(false);
        return offline with
        {
            Mode = "ローカルAIで整えられなかったため、" + offline.Mode,
            Notes = [reason, .. offline.Notes],
        };
    }
}
