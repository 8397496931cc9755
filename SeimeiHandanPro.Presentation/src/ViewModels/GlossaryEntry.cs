namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// 結果画面 DataGrid の 2 列行。値はモデルの文字列元値をそのまま表示（計算・整形はモデル側）。
/// </summary>
public sealed record MasterRow(string Group, string Label, string Value, string Note);

/// <summary>索引検索結果用（Value=用語, Label=定義＋出典ページ）。</summary>
public sealed record GlossaryEntry(string Label, string Value);
