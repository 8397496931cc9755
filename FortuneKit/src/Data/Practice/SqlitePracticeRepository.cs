/*
 * Appointments in the encrypted SQLite database: table appointments, created on first use.
 * scheduled_at and created_at are UTC ISO 8601 text, so ranges compare as text.
 */
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Practice;

/// <summary>
/// Each method opens and disposes its own connection, and none of them wraps its statements in a
/// transaction.
/// </summary>
public sealed class SqlitePracticeRepository(ISqliteConnectionFactory connectionFactory) : IPracticeRepository
{
    /// <summary>
    /// The column order here is the order ReadAllAsync reads by position, 0 to 6, and the order of
    /// the VALUES list in InsertAsync, so a change must be made in all three places; created_at is
    /// left out so reads do not return it.
    /// </summary>
    private const string Columns = "id, customer_name, scheduled_at, fee, theme, status, memo";

    public async Task EnsureSchemaAsync(CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // IF NOT EXISTS on both the table and the index makes a repeat call change nothing; the
        // scheduled_at index serves the range and ordering queries.
        using var command = connection.Command(
            """
            CREATE TABLE IF NOT EXISTS appointments (
                id TEXT PRIMARY KEY,
                customer_name TEXT NOT NULL,
                scheduled_at TEXT NOT NULL,
                fee INTEGER NOT NULL,
                theme TEXT NOT NULL,
                status TEXT NOT NULL,
                memo TEXT NOT NULL,
                created_at TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled ON appointments (scheduled_at);
            """);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task InsertAsync(AppointmentDto appointment, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // created_at is stamped with the current time here because the DTO carries no creation
        // time.
        using var command = connection.Command(
            $"INSERT INTO appointments ({Columns}, created_at) VALUES (@id, @name, @at, @fee, @theme, @status, @memo, @createdAt)",
            ("@id", appointment.AppointmentId), ("@name", appointment.CustomerName),
            ("@at", SqliteValues.FromTime(appointment.ScheduledAt)), ("@fee", appointment.Fee),
            ("@theme", appointment.Theme), ("@status", appointment.Status), ("@memo", appointment.Memo),
            ("@createdAt", SqliteValues.FromTime(DateTimeOffset.Now)));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListAsync(int limit, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Latest scheduled first, with rowid breaking ties between appointments at the same time.
        using var command = connection.Command(
            $"SELECT {Columns} FROM appointments ORDER BY scheduled_at DESC, rowid DESC LIMIT @limit",
            ("@limit", limit));
        return await ReadAllAsync(command, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<AppointmentDto>> ListBetweenAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Half-open range: an appointment exactly at to is left out, so consecutive month ranges
        // never count one twice; results come oldest first.
        using var command = connection.Command(
            $"SELECT {Columns} FROM appointments WHERE scheduled_at >= @from AND scheduled_at < @to ORDER BY scheduled_at, rowid",
            ("@from", SqliteValues.FromTime(from)), ("@to", SqliteValues.FromTime(to)));
        return await ReadAllAsync(command, cancellationToken).ConfigureAwait(false);
    }

    public async Task<(int Count, long Revenue)> GetTotalsAsync(DateTimeOffset? from, DateTimeOffset? to, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A null bound turns its condition off: both null counts every appointment, and from alone
        // counts from that moment on; COALESCE turns the NULL that SUM gives for no rows into 0.
        using var command = connection.Command(
            """
            SELECT COUNT(*), COALESCE(SUM(fee), 0) FROM appointments
            WHERE (@from IS NULL OR scheduled_at >= @from) AND (@to IS NULL OR scheduled_at < @to)
            """,
            ("@from", from is { } f ? SqliteValues.FromTime(f) : null), ("@to", to is { } t ? SqliteValues.FromTime(t) : null));
        using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        // COUNT(*) without GROUP BY always returns exactly one row, so the read result is not
        // checked.
        await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
        return (reader.GetInt32(0), reader.GetInt64(1));
    }

    /// <summary>
    /// Reads each row by position in the Columns order; fee is read as Int32 to match
    /// AppointmentDto.Fee.
    /// </summary>
    private static async Task<IReadOnlyList<AppointmentDto>> ReadAllAsync(SqliteCommand command, CancellationToken cancellationToken)
    {
        var result = new List<AppointmentDto>();
        using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            result.Add(new AppointmentDto(
                reader.GetString(0),
                reader.GetString(1),
                SqliteValues.ToTime(reader.GetString(2)),
                reader.GetInt32(3),
                reader.GetString(4),
                reader.GetString(5),
                reader.GetString(6)));
        }

        return result;
    }
}
