namespace SeimeiHandanPro.Presentation.Models;

/// <summary>顧客一覧の1行。</summary>
public sealed record CustomerListItem(
    string CustomerId, string DisplayName, string Kana,
    DateOnly BirthDate, TimeOnly? BirthTime, string GenderLabel, string LastReading);

/// <summary>ルールセットの1行。</summary>
public sealed record RuleSetViewItem(
    string RuleSetId, string DisplayName, string Description, bool Editable);

/// <summary>アラート一覧の1行。</summary>
public sealed record CustomerAlert(string DisplayName, string When, string Detail);

/// <summary>直近の鑑定の1行。</summary>
public sealed record ReadingHistoryRow(string When, string Theme, string RuleSet);

/// <summary>格ごとの表の1行。入力(画数・参照数)と出力(吉凶・五行・陰陽・意味・備考)を出す。</summary>
public sealed record GridRow(
    string KindName, int Strokes, int LookupNumber, string Fortune, string Element, string InYou, string Meaning, string Note);
