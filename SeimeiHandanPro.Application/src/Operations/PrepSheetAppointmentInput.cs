using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 次回予約の準備シート PDF に載せる、1 件分の予約入力。
/// </summary>
/// <remarks>
/// <para>
/// 【engine と app の責任分界】 顧客照合と要約文字列の生成はアプリ層が行い、
/// PDF 描画の <see cref="PrepSheetPdfExport"/> は入力の値を並べるだけとする。
/// </para>
/// <para>
/// 【データ存在性】 <see cref="Chart"/> / <see cref="CurrentStatusLine"/> /
/// <see cref="LastReadingSummary"/> / <see cref="LastCockpitNoteSummary"/> はすべて「未照合・履歴なし」を含めて
/// null 許容。
/// </para>
/// <para>
/// 【イミュータブル】 <c>record</c> + <c>init</c> プロパティで、呼び出し側で中身を書き換えられない。
/// </para>
/// </remarks>
/// <param name="CustomerName">突合対象の顧客名。</param>
/// <param name="ScheduledAt">予約日時。<see cref="SeimeiFollowUpEvent.ScheduledAt"/> と同型の値をそのまま渡す。</param>
/// <param name="Theme">予約テーマ文字列。</param>
/// <param name="Status">予約ステータス文字列。</param>
/// <param name="Memo">予約メモ。</param>
/// <param name="Chart">照合済み顧客のチャート。未照合なら null。</param>
/// <param name="CurrentStatusLine">現在運勢の要約。</param>
/// <param name="LastReadingSummary">直近の鑑定履歴の 1 行要約。</param>
/// <param name="LastCockpitNoteSummary">直近メモの 1 行要約。</param>
/// <param name="RecentEvents">直近の予約履歴。null 可。</param>
/// <param name="UnmatchedReason">未照合の理由メモ。省略時は null。</param>
public sealed record PrepSheetAppointmentInput(
    string? CustomerName,
    DateTimeOffset ScheduledAt,
    string? Theme,
    string? Status,
    string? Memo,
    SeimeiChart? Chart,
    string? CurrentStatusLine,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<SeimeiFollowUpEvent>? RecentEvents,
    string? UnmatchedReason = null);
