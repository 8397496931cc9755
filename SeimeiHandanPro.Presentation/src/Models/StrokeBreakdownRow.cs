namespace SeimeiHandanPro.Presentation.Models;

/// <summary>画数確認パネルの 1 字ぶんの行（位置＝姓1/名2 など・採用字・画数・内訳式・参考値か）。</summary>
public sealed record StrokeBreakdownRow(string Position, string Glyph, int TotalStrokes, string Formula, bool IsReference);
