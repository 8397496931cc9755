/*
 * The backup file (.seimei-pro by default): an outer JSON document that carries the format's magic,
 * and inside it a ZIP, encrypted with AES-256-GCM, that holds the database file under the folder
 * the options name. The ZIP key is derived with HKDF from the magic and a random salt kept in the
 * JSON, so the GCM tag refuses a changed or broken file; the database inside keeps its own
 * encryption key. Restoring replaces the database file once every pooled connection is closed.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Application.Operations;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>バックアップファイルの形式（外側 JSON の識別子・内側 ZIP のフォルダ名・拡張子）。</summary>
public sealed record BackupFormatOptions(string MagicV1, string EmbeddedBackupFolderName, string BackupFileExtension);

/// <summary>
/// The database file path and the format options are fixed per instance; every key, entry name and
/// file name below is derived from them.
/// </summary>
public sealed class EncryptedBackupService(string databasePath, BackupFormatOptions format) : IApplicationBackupService
{
    public const string NotABackupMessage = "この形式のバックアップファイルではありません。";
    public const string BrokenBackupMessage = "バックアップファイルが壊れているため復元できません。";

    /// <summary>
    /// Written into the envelope, checked on restore and used as the HKDF info, so all three must
    /// match.
    /// </summary>
    private const string Cipher = "AES-256-GCM";
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, so the envelope reads back
    /// with the same options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>
    /// Binary fields are stored as Base64 strings; CreatedAt is only written, and restore does not
    /// read it.
    /// </summary>
    private sealed record Envelope(string Magic, DateTimeOffset CreatedAt, string Cipher, string Salt, string Nonce, string Tag, string Payload);

    public async Task<BackupFileInfo> CreateBackupAsync(string destinationFolder, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
        {
            throw new FileNotFoundException("バックアップするデータベースがまだありません。", databasePath);
        }

        byte[] zip;
        // leaveOpen keeps the buffer usable after the archive is disposed; the archive must be
        // disposed before ToArray so the ZIP is complete.
        using (var buffer = new MemoryStream())
        {
            using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
            {
                var entry = archive.CreateEntry(EntryName, CompressionLevel.Optimal);
                // FileShare.ReadWrite lets the copy proceed while the app still has the database
                // open.
                using var source = new FileStream(databasePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var target = entry.Open();
                await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
            }

            zip = buffer.ToArray();
        }

        // A fresh 16-byte salt per backup gives each file its own key.
        var salt = RandomNumberGenerator.GetBytes(16);
        // MaxSize gives a 12-byte nonce and a 16-byte tag for AES-GCM.
        var nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
        var tag = new byte[AesGcm.TagByteSizes.MaxSize];
        // GCM ciphertext has the same length as the plaintext, so the payload buffer matches the
        // ZIP size.
        var payload = new byte[zip.Length];
        using (var aes = new AesGcm(DeriveKey(salt), tag.Length))
        {
            aes.Encrypt(nonce, zip, payload, tag, AssociatedData);
        }

        var createdAt = DateTimeOffset.Now;
        var envelope = new Envelope(format.MagicV1, createdAt, Cipher, Convert.ToBase64String(salt),
            Convert.ToBase64String(nonce), Convert.ToBase64String(tag), Convert.ToBase64String(payload));

        Directory.CreateDirectory(destinationFolder);
        // The name is database stem, timestamp, then the extension after a dot, for example
        // "stem-yyyyMMdd-HHmmss.ext"; the extension option must therefore carry no leading dot.
        var fileName = $"{Path.GetFileNameWithoutExtension(databasePath)}-{createdAt:yyyyMMdd-HHmmss}.{format.BackupFileExtension}";
        var path = Path.Combine(destinationFolder, fileName);
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(envelope, JsonOptions), Encoding.UTF8, cancellationToken).ConfigureAwait(false);
        return new BackupFileInfo(path);
    }

    public async Task RestoreBackupAsync(string backupFilePath, CancellationToken cancellationToken = default)
    {
        Envelope? envelope;
        try
        {
            var json = await File.ReadAllTextAsync(backupFilePath, cancellationToken).ConfigureAwait(false);
            // Only malformed JSON is mapped to "not a backup"; a missing or unreadable file throws
            // its own I/O exception.
            envelope = JsonSerializer.Deserialize<Envelope>(json, JsonOptions);
        }
        catch (JsonException)
        {
            envelope = null;
        }

        if (envelope is null || envelope.Magic != format.MagicV1 || envelope.Cipher != Cipher)
        {
            throw new InvalidDataException(NotABackupMessage);
        }

        byte[] zip;
        try
        {
            // Bad Base64 raises FormatException, a wrong tag length ArgumentException, and a tag
            // mismatch a CryptographicException; all three become the broken-file message.
            var payload = Convert.FromBase64String(envelope.Payload);
            var tag = Convert.FromBase64String(envelope.Tag);
            zip = new byte[payload.Length];
            using var aes = new AesGcm(DeriveKey(Convert.FromBase64String(envelope.Salt)), tag.Length);
            aes.Decrypt(Convert.FromBase64String(envelope.Nonce), payload, tag, zip, AssociatedData);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentException)
        {
            throw new InvalidDataException(BrokenBackupMessage, ex);
        }

        var folder = Path.GetDirectoryName(Path.GetFullPath(databasePath))!;
        Directory.CreateDirectory(folder);
        // The temporary file sits next to the database, so the final move stays on the same volume
        // and the old file is untouched until the ZIP is fully written.
        var temporary = databasePath + ".restoring";
        using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
        {
            // The entry is looked up under the current database's file name, so a backup made for
            // a differently named file is rejected as broken.
            var entry = archive.GetEntry(EntryName) ?? throw new InvalidDataException(BrokenBackupMessage);
            using var source = entry.Open();
            using var target = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None);
            await source.CopyToAsync(target, cancellationToken).ConfigureAwait(false);
        }

        // Pooled connections keep the old file open; close them before it is replaced.
        SqliteConnection.ClearAllPools();
        // Overwrite replaces the old database in one move.
        File.Move(temporary, databasePath, overwrite: true);
    }

    /// <summary>
    /// For example, folder option "backup" and database "data.db" give the entry "backup/data.db".
    /// </summary>
    private string EntryName => format.EmbeddedBackupFolderName + "/" + Path.GetFileName(databasePath);

    /// <summary>
    /// The magic is bound as associated data, so a changed magic fails the tag check even when the
    /// key matches.
    /// </summary>
    private byte[] AssociatedData => Encoding.UTF8.GetBytes(format.MagicV1);

    /// <summary>
    /// A 32-byte key from HKDF-SHA256 with the magic as input key material, the per-file salt as
    /// salt and the cipher name as info.
    /// </summary>
    private byte[] DeriveKey(byte[] salt) =>
        HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(format.MagicV1), 32, salt, Encoding.UTF8.GetBytes(Cipher));
}
