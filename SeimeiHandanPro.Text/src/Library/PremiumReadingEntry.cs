/*
 * One passage of the premium reading libraries: the category it is listed under, the key it is
 * looked up by within that category, its heading and its text. A record, so the library viewer can
 * hold passages in a set and compare them by value.
 */
namespace SeimeiHandanPro.Text.Library;

/// <summary>研究版の深読み文1本（カテゴリ・キー・見出し・本文）。</summary>
public sealed record PremiumReadingEntry(string Category, string Key, string Title, string Body);
