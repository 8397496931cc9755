/*
 * Appointments and the revenue figures built from them: the records the shell and the CLI use and
 * the store they go through. Months are counted in local time.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の新規登録。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>売上集計（今月・通算・今後の予約）。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>1 か月分の売上（Month は yyyy/MM）。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);

/// <summary>予約の保存先。</summary>
public interface IPracticeRepository
{
    /// <summary>表がなければ作る（何度呼んでもよい）。</summary>
    Task EnsureSchemaAsync(CancellationToken cancellationToken = default);

    Task InsertAsync(AppointmentDto appointment, CancellationToken cancellationToken = default);

    /// <summary>予約日時の新しい順に最大 limit 件。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken = default);

    /// <summary>from 以上 to 未満の予約を日時順に返す。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListBetweenAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);

    /// <summary>from 以上 to 未満（null は制限なし）の件数と料金合計。</summary>
    Task<(int Count, long Revenue)> GetTotalsAsync(DateTimeOffset? from, DateTimeOffset? to, CancellationToken cancellationToken = default);
}
