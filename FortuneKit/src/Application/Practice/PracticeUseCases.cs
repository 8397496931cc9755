/*
 * The appointment and revenue use cases the shell and the CLI call.
 */
namespace FortuneKit.Application.Practice;

public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) =>
        repository.EnsureSchemaAsync(cancellationToken);
}

public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public async Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request, CancellationToken cancellationToken = default)
    {
        // Each appointment gets a new GUID in "N" form, 32 hex digits with no hyphens, and the
        // request's fields are copied as given, with no checks on fee or status.
        var appointment = new AppointmentDto(
            Guid.NewGuid().ToString("N"), request.CustomerName, request.ScheduledAt, request.Fee,
            request.Theme, request.Status, request.Memo);
        // The DTO is returned only after the insert finishes, so a failed insert throws and gives
        // the caller no appointment.
        await repository.InsertAsync(appointment, cancellationToken).ConfigureAwait(false);
        return appointment;
    }
}

/// <summary>予約を日時の新しい順に返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit, CancellationToken cancellationToken = default) =>
        repository.ListAsync(limit, cancellationToken);
}

/// <summary>今月（ローカル時刻）の件数と売上、通算の件数と売上、今から先の予約数。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now;
        var monthStart = MonthStart(now, 0);
        // Three separate queries: the month is the half-open range from this month's first day to
        // next month's first day, the total has no bounds, and upcoming counts appointments at or
        // after this moment with no end.
        var month = await repository.GetTotalsAsync(monthStart, MonthStart(now, 1), cancellationToken).ConfigureAwait(false);
        var total = await repository.GetTotalsAsync(null, null, cancellationToken).ConfigureAwait(false);
        var upcoming = await repository.GetTotalsAsync(now, null, cancellationToken).ConfigureAwait(false);
        return new RevenueSummaryDto(month.Count, month.Revenue, total.Count, total.Revenue, upcoming.Count);
    }

    internal static DateTimeOffset MonthStart(DateTimeOffset now, int monthsAhead)
    {
        // Building from now's year and month at local midnight and then adding months lets
        // AddMonths carry the year: in December with monthsAhead 1 the result is January 1 of the
        // next year, and in January with -2 it is November 1 of the previous year.
        var local = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(monthsAhead);
        // The offset is the local one for that day, which can differ from now's offset across a
        // daylight-saving change.
        return new DateTimeOffset(local);
    }
}

/// <summary>今月までの直近 months か月の月別売上（古い月から。予約のない月は 0 件）。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months, CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.Now.ToLocalTime();
        // For months 3 the range starts on the first day of two months ago and ends before the
        // first day of next month, so it covers exactly three calendar months including this one.
        var from = GetRevenueSummaryUseCase.MonthStart(now, 1 - months);
        var appointments = await repository
            .ListBetweenAsync(from, GetRevenueSummaryUseCase.MonthStart(now, 1), cancellationToken).ConfigureAwait(false);
        // Appointments are grouped by their local-time month string, the same yyyy/MM key the
        // sequence below builds.
        var byMonth = appointments.ToLookup(a => a.ScheduledAt.LocalDateTime.ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture));
        // Looking up a month with no appointments yields an empty group, giving 0 count and 0
        // revenue; fees are summed as long so many fees cannot overflow int, and months of 0 or
        // less give an empty list.
        return Enumerable.Range(0, Math.Max(months, 0))
            .Select(i => from.LocalDateTime.AddMonths(i).ToString("yyyy/MM", System.Globalization.CultureInfo.InvariantCulture))
            .Select(key => new MonthlyRevenueDto(key, byMonth[key].Count(), byMonth[key].Sum(a => (long)a.Fee)))
            .ToList();
    }
}
