/*
 * Tests EncryptedBackupService against a real SQLite database in a per-test temporary folder. One
 * test checks that a backup restores the earlier data over later changes. The other checks that
 * restore refuses a file with another magic or a tampered payload. The constructor gives every
 * test a fresh folder, and Dispose clears the connection pools before deleting it.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using FortuneKit.Security;
using Microsoft.Data.Sqlite;

namespace SeimeiHandanPro.Tests;

public sealed class BackupTests : IDisposable
{
    // SeimeiHandanAppPlatform.BackupFormat.
    private static readonly BackupFormatOptions Format = new(
        MagicV1: "SEIMEI_BACKUP_V1", EmbeddedBackupFolderName: "SeimeiProBackup", BackupFileExtension: "seimei-pro");

    private readonly string _dir = Directory.CreateTempSubdirectory("seimei-backup-").FullName;
    private readonly SqliteDataOptions _options;
    private readonly SqliteCustomerRepository _customers;
    private readonly EncryptedBackupService _backup;

    public BackupTests()
    {
        // The backup service gets the same database path as the repository, so it saves and
        // replaces the very file the customers live in.
        _options = new SqliteDataOptions(Path.Combine(_dir, "Data", "seimei-pro.db"), "TESTKEY");
        _customers = new SqliteCustomerRepository(new SqliteConnectionFactory(_options));
        _backup = new EncryptedBackupService(_options.DatabasePath, Format);
    }

    public void Dispose()
    {
        // Pooled connections can keep the database file open, so the pools are cleared before the
        // folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// An empty search term with a limit of 100 is used here to list every stored customer.
    /// </summary>
    private async Task<string[]> NamesAsync() =>
        [.. (await new SearchCustomersUseCase(_customers).ExecuteAsync(new CustomerSearchQuery("", 100, 0))).Select(c => c.DisplayName)];

    private Task<CustomerDto> AddAsync(string name) =>
        new CreateCustomerUseCase(_customers).ExecuteAsync(new CreateCustomerRequest(name, "", default, null, Gender.Unspecified, "", ""));

    [Fact]
    public async Task Backup_ThenChange_ThenRestore_BringsTheFirstDataBack()
    {
        await new InitializeCustomerStoreUseCase(_customers).ExecuteAsync();
        var first = await AddAsync("佐藤 太郎");

        // The order matters: the backup holds only 佐藤, then 佐藤 is deleted and 鈴木 added. A working
        // restore therefore leaves exactly 佐藤.
        var file = await new CreateBackupUseCase(_backup).ExecuteAsync(Path.Combine(_dir, "backups"));
        await new DeleteCustomerUseCase(_customers).ExecuteAsync(first.CustomerId);
        await AddAsync("鈴木 花子");
        await new RestoreBackupUseCase(_backup).ExecuteAsync(file.FilePath);

        Assert.EndsWith(".seimei-pro", file.FilePath);
        // The backup file is JSON that carries a readable magic property next to the payload.
        using var outer = JsonDocument.Parse(File.ReadAllText(file.FilePath));
        Assert.Equal("SEIMEI_BACKUP_V1", outer.RootElement.GetProperty("magic").GetString());
        Assert.Equal(["佐藤 太郎"], await NamesAsync());
    }

    [Fact]
    public async Task Restore_RefusesAFileWithoutTheMagic_OrWithAChangedPayload()
    {
        await new InitializeCustomerStoreUseCase(_customers).ExecuteAsync();
        await AddAsync("佐藤 太郎");
        var file = (await _backup.CreateBackupAsync(Path.Combine(_dir, "backups"))).FilePath;
        var json = File.ReadAllText(file);
        var noMagic = Path.Combine(_dir, "other.seimei-pro");
        // Replacing the magic string gives a file that must be refused as not a backup.
        File.WriteAllText(noMagic, json.Replace("SEIMEI_BACKUP_V1", "OTHER_BACKUP_V1"));
        var outer = JsonNode.Parse(json)!;
        var payload = Convert.FromBase64String((string)outer["payload"]!);
        // Flipping the lowest bit of the last payload byte keeps the JSON valid but must fail the
        // payload check.
        payload[^1] ^= 1;
        outer["payload"] = Convert.ToBase64String(payload);
        var changed = Path.Combine(_dir, "changed.seimei-pro");
        File.WriteAllText(changed, outer.ToJsonString());

        var refused = await Assert.ThrowsAsync<InvalidDataException>(() => _backup.RestoreBackupAsync(noMagic));
        var broken = await Assert.ThrowsAsync<InvalidDataException>(() => _backup.RestoreBackupAsync(changed));

        Assert.Equal(EncryptedBackupService.NotABackupMessage, refused.Message);
        Assert.Equal(EncryptedBackupService.BrokenBackupMessage, broken.Message);
        // Both refused restores leave the current data as it was.
        Assert.Equal(["佐藤 太郎"], await NamesAsync());
    }
}
