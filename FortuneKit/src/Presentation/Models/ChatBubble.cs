/*
 * Holds one chat bubble's data: who spoke, whether it is the greeting, and its text.
 */
namespace FortuneKit.Presentation.Models;

/// <summary>AIアシスタント画面の吹き出し 1 つ。</summary>
public sealed class ChatBubble
{
    /// <summary>利用者の発言なら true、アシスタントの回答なら false。</summary>
    public bool IsUser { get; init; }

    /// <summary>起動時のあいさつ。</summary>
    public bool IsWelcome { get; init; }

    public string Text { get; init; } = "";
}
