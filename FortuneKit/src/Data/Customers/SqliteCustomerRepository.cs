/*
 * Customers and reading sessions in the encrypted SQLite database: tables customers and
 * reading_sessions, created on first use. Times are stored as UTC ISO 8601 text, the birth date as
 * yyyy-MM-dd (empty when not entered) and the gender as its number.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>
/// Each method opens its own connection from the factory and disposes it before returning, so calls
/// share no connection or transaction state.
/// </summary>
public sealed class SqliteCustomerRepository(ISqliteConnectionFactory connectionFactory) : ICustomerRepository
{
    /// <summary>
    /// No foreign key links reading_sessions to customers, which is why DeleteAsync removes a
    /// customer's sessions itself; the (customer_id, created_at) index matches the per-customer,
    /// newest-first session lookups below.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS customers (
            id TEXT PRIMARY KEY,
            display_name TEXT NOT NULL,
            kana TEXT NOT NULL,
            birth_date TEXT NOT NULL,
            birth_time TEXT NULL,
            gender INTEGER NOT NULL,
            contact TEXT NOT NULL,
            memo TEXT NOT NULL,
            created_at TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS reading_sessions (
            id TEXT PRIMARY KEY,
            customer_id TEXT NOT NULL,
            rule_set_id TEXT NULL,
            theme TEXT NOT NULL,
            created_at TEXT NOT NULL);
        CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions (customer_id, created_at);
        """;

    /// <summary>
    /// All statements in Schema run in one command, and each uses IF NOT EXISTS, so running it
    /// again on an existing database changes nothing.
    /// </summary>
    public async Task EnsureSchemaAsync(CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var command = connection.Command(Schema);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<CustomerDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The trimmed text drives both the empty check in SQL and the pattern, so input of only
        // spaces lists every customer, paged by limit and offset.
        var text = query.Text.Trim();
        // Backslash is escaped first, otherwise the backslashes added before % and _ would
        // themselves be doubled; with ESCAPE '\' the user's wildcard characters then match
        // literally, so 50%_a becomes %50\%\_a%.
        var pattern = "%" + text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
        // The tenth column is the theme of the customer's latest session, ties on created_at
        // broken by the later-inserted row, and is null when the customer has none; ordering by
        // created_at then rowid keeps LIMIT/OFFSET paging stable.
        using var command = connection.Command(
            """
            SELECT c.id, c.display_name, c.kana, c.birth_date, c.birth_time, c.gender, c.contact, c.memo, c.created_at,
                   (SELECT s.theme FROM reading_sessions s WHERE s.customer_id = c.id
                    ORDER BY s.created_at DESC, s.rowid DESC LIMIT 1)
            FROM customers c
            WHERE @text = '' OR c.display_name LIKE @pattern ESCAPE '\' OR c.kana LIKE @pattern ESCAPE '\'
            ORDER BY c.created_at DESC, c.rowid DESC
            LIMIT @limit OFFSET @offset
            """,
            ("@text", text), ("@pattern", pattern), ("@limit", query.Limit), ("@offset", query.Offset));
        var result = new List<CustomerDto>();
        using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // An empty birth_date is read back as default(DateOnly), the value Fields writes as an
            // empty string, so an unentered birth date round-trips; any other text must be exactly
            // yyyy-MM-dd or ParseExact throws.
            var birthDate = reader.GetString(3);
            // Gender is cast from the stored integer without a range check, and a non-null
            // birth_time must be exactly HH:mm or parsing throws.
            result.Add(new CustomerDto(
                reader.GetString(0),
                reader.GetString(1),
                reader.GetString(2),
                birthDate.Length == 0 ? default : DateOnly.ParseExact(birthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                reader.IsDBNull(4) ? null : TimeOnly.ParseExact(reader.GetString(4), "HH:mm", CultureInfo.InvariantCulture),
                (Gender)reader.GetInt32(5),
                reader.GetString(6),
                reader.GetString(7),
                SqliteValues.ToTime(reader.GetString(8)),
                reader.IsDBNull(9) ? null : reader.GetString(9)));
        }

        return result;
    }

    /// <summary>
    /// Id and creation time come from the DTO; the remaining seven parameters are spread from
    /// Fields, shared with UpdateAsync so both write the same formats.
    /// </summary>
    public async Task InsertAsync(CustomerDto customer, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var command = connection.Command(
            """
            INSERT INTO customers (id, display_name, kana, birth_date, birth_time, gender, contact, memo, created_at)
            VALUES (@id, @name, @kana, @birthDate, @birthTime, @gender, @contact, @memo, @createdAt)
            """,
            [("@id", customer.CustomerId), ("@createdAt", SqliteValues.FromTime(customer.CreatedAt)),
             .. Fields(customer.DisplayName, customer.Kana, customer.BirthDate, customer.BirthTime, customer.Gender, customer.Contact, customer.Memo)]);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the editable fields change; id and created_at stay as inserted, and an id that matches
    /// no row updates nothing without an error, since the affected-row count is ignored.
    /// </summary>
    public async Task UpdateAsync(UpdateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var command = connection.Command(
            """
            UPDATE customers SET display_name = @name, kana = @kana, birth_date = @birthDate, birth_time = @birthTime,
                gender = @gender, contact = @contact, memo = @memo
            WHERE id = @id
            """,
            [("@id", request.CustomerId),
             .. Fields(request.DisplayName, request.Kana, request.BirthDate, request.BirthTime, request.Gender, request.Contact, request.Memo)]);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(string customerId, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The cast is needed because BeginTransactionAsync returns DbTransaction while
        // SqliteCommand.Transaction takes a SqliteTransaction.
        using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // Sessions are deleted before the customer, both in one transaction; if either statement
        // throws, the transaction is disposed uncommitted and neither delete takes effect.
        foreach (var sql in new[] { "DELETE FROM reading_sessions WHERE customer_id = @id", "DELETE FROM customers WHERE id = @id" })
        {
            using var command = connection.Command(sql, ("@id", customerId));
            // Microsoft.Data.Sqlite rejects a command on a connection with a pending transaction
            // unless the command is enlisted in it.
            command.Transaction = transaction;
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The customer id is not checked against customers, since the schema has no foreign key.
    /// </summary>
    public async Task InsertSessionAsync(ReadingSessionDto session, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var command = connection.Command(
            "INSERT INTO reading_sessions (id, customer_id, rule_set_id, theme, created_at) VALUES (@id, @customerId, @ruleSetId, @theme, @createdAt)",
            ("@id", session.SessionId), ("@customerId", session.CustomerId), ("@ruleSetId", session.RuleSetId),
            ("@theme", session.Theme), ("@createdAt", SqliteValues.FromTime(session.CreatedAt)));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Newest sessions first, at most limit of them, with rowid breaking ties between sessions that
    /// have the same stored time.
    /// </summary>
    public async Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default)
    {
        using var connection = await connectionFactory.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var command = connection.Command(
            """
            SELECT id, customer_id, rule_set_id, theme, created_at FROM reading_sessions
            WHERE customer_id = @customerId ORDER BY created_at DESC, rowid DESC LIMIT @limit
            """,
            ("@customerId", customerId), ("@limit", limit));
        var result = new List<ReadingSessionDto>();
        using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            result.Add(new ReadingSessionDto(
                reader.GetString(0),
                reader.GetString(1),
                reader.IsDBNull(2) ? null : reader.GetString(2),
                reader.GetString(3),
                SqliteValues.ToTime(reader.GetString(4))));
        }

        return result;
    }

    /// <summary>
    /// A default(DateOnly) birth date is written as an empty string to satisfy the NOT NULL column,
    /// birth time is written as HH:mm so seconds are dropped, and gender is stored as its integer
    /// value.
    /// </summary>
    private static (string, object?)[] Fields(
        string displayName, string kana, DateOnly birthDate, TimeOnly? birthTime, Gender gender, string contact, string memo) =>
    [
        ("@name", displayName),
        ("@kana", kana),
        ("@birthDate", birthDate == default ? "" : birthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
        ("@birthTime", birthTime?.ToString("HH:mm", CultureInfo.InvariantCulture)),
        ("@gender", (int)gender),
        ("@contact", contact),
        ("@memo", memo),
    ];
}
