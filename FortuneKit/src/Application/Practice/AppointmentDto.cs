namespace FortuneKit.Application.Practice;

/// <summary>鑑定予約 1 件（お客様名・日時・料金・テーマ・状態・メモ）。</summary>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);
