/*
 * The database is one SQLite file encrypted with SQLite3 Multiple Ciphers: every connection is
 * opened with the key from the options (the connection string's Password), so a file written with
 * one key cannot be read with another. Nothing is opened until a connection is asked for.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>データベースファイルのパスと暗号化キー。</summary>
public sealed class SqliteDataOptions(string databasePath, string encryptionKey)
{
    public string DatabasePath { get; } = databasePath;

    public string EncryptionKey { get; } = encryptionKey;
}

/// <summary>暗号化データベースへの接続を開く。</summary>
public interface ISqliteConnectionFactory
{
    Task<SqliteConnection> OpenConnectionAsync(CancellationToken cancellationToken = default);
}

public sealed class SqliteConnectionFactory(SqliteDataOptions options) : ISqliteConnectionFactory
{
    static SqliteConnectionFactory() => SQLitePCL.Batteries_V2.Init();

    public async Task<SqliteConnection> OpenConnectionAsync(CancellationToken cancellationToken = default)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(options.DatabasePath));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = options.DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = options.EncryptionKey,
        }.ToString();
        var connection = new SqliteConnection(connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
}

/// <summary>日時の保存形式（UTC の ISO 8601。文字列の順が時刻の順になる）。</summary>
internal static class SqliteValues
{
    public static string FromTime(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", System.Globalization.CultureInfo.InvariantCulture);

    public static DateTimeOffset ToTime(string text) =>
        DateTimeOffset.Parse(text, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal).ToLocalTime();

    public static SqliteCommand Command(this SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        return command;
    }
}
