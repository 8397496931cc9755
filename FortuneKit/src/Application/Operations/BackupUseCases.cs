/*
 * Backing up and restoring the customer database: the port the backup service fills, and the two
 * use cases the shell registers.
 */
namespace FortuneKit.Application.Operations;

/// <summary>作成したバックアップファイル。</summary>
public sealed record BackupFileInfo(string FilePath);

/// <summary>データベースのバックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>フォルダにバックアップファイルを 1 つ作る。</summary>
    Task<BackupFileInfo> CreateBackupAsync(string destinationFolder, CancellationToken cancellationToken = default);

    /// <summary>バックアップファイルの内容でデータベースを置き換える。</summary>
    Task RestoreBackupAsync(string backupFilePath, CancellationToken cancellationToken = default);
}

public sealed class CreateBackupUseCase(IApplicationBackupService backupService)
{
    public Task<BackupFileInfo> ExecuteAsync(string destinationFolder, CancellationToken cancellationToken = default) =>
        backupService.CreateBackupAsync(destinationFolder, cancellationToken);
}

public sealed class RestoreBackupUseCase(IApplicationBackupService backupService)
{
    public Task ExecuteAsync(string backupFilePath, CancellationToken cancellationToken = default) =>
        backupService.RestoreBackupAsync(backupFilePath, cancellationToken);
}
