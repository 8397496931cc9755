/*
 * Stores instructor notes per customer in one JSON file that maps customer IDs to note lists.
 * Every public operation reads the whole file and changes the map in memory. Where something
 * changed, it rewrites the whole file through a temporary file. Notes saved without an ID get a
 * stable one derived from their content on every read, so update and delete by ID also work on
 * them.
 */
namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 講師用鑑定メモ（占術判断コクピット）の 1 件。
/// </summary>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");

/// <summary>
/// 講師用鑑定メモをお客様単位でローカル JSON ファイルに保存する。
/// </summary>
public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, and indenting keeps
    /// the file readable by hand.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Options = new(System.Text.Json.JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private string _path;

    public JsonCockpitNoteStore(string path)
    {
        _path = path;
    }

    public IReadOnlyList<CockpitNoteEntry> Load(string customerId)
    {
        var all = ReadAll();
        // An unknown customer yields an empty list, not an error.
        return all.GetValueOrDefault(customerId, new List<CockpitNoteEntry>());
    }

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        var all = ReadAll();
        var notes = all.TryGetValue(customerId, out var existing)
            ? new List<CockpitNoteEntry>(existing)
            : new List<CockpitNoteEntry>();
        notes.Add(EnsureId(entry));
        all[customerId] = notes;
        WriteAll(all);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        var all = ReadAll();
        if (!all.TryGetValue(customerId, out var existing))
        {
            // Unlike Delete, Update throws when the customer or the entry ID is absent, so a
            // failed edit is reported to the caller.
            throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        }

        var notes = existing.Select(EnsureId).ToList();
        var index = notes.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0)
        {
            throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        }

        notes[index] = EnsureId(entry);
        all[customerId] = notes;
        WriteAll(all);
    }

    public void Delete(string customerId, string entryId)
    {
        var all = ReadAll();
        if (!all.TryGetValue(customerId, out var existing))
        {
            return;
        }

        all[customerId] = existing.Select(EnsureId).Where(x => x.EntryId != entryId).ToList();
        // Removing a customer's last note also removes the customer key, so the file holds no
        // empty lists.
        if (all[customerId].Count == 0)
        {
            all.Remove(customerId);
        }

        WriteAll(all);
    }

    public void DeleteAll(string customerId)
    {
        var all = ReadAll();
        // Nothing is written when the customer had no notes.
        if (!all.Remove(customerId))
        {
            return;
        }

        WriteAll(all);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        if (!File.Exists(_path))
        {
            return new Dictionary<string, List<CockpitNoteEntry>>();
        }

        try
        {
            return (System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(_path), Options)
                    ?? new Dictionary<string, List<CockpitNoteEntry>>())
                .ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList());
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or IOException or UnauthorizedAccessException)
        {
            // An unreadable or malformed file is reported instead of being treated as empty, so no
            // later write replaces the stored notes.
            throw new InvalidDataException($"鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: {_path}", ex);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        // Path.GetDirectoryName returns null for a root path, which is rejected here.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        var tempPath = _path + ".tmp";
        File.WriteAllText(tempPath, System.Text.Json.JsonSerializer.Serialize(map, Options));
        // The JSON goes to a .tmp file first and is then moved over the target, so the old file
        // stays untouched if serialising or writing fails.
        File.Move(tempPath, _path, overwrite: true);
    }

    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(entry.EntryId))
        {
            return entry;
        }

        // The hash covers the round-trip timestamp and every field, so the same note gets the same
        // ID on every read.
        var raw = $"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}";
        var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(raw))).ToLowerInvariant();
        // The ID is the S-legacy- prefix followed by the first 20 lower-case hex characters of the
        // SHA-256 hash.
        return entry with { EntryId = "S-legacy-" + hash[..20] };
    }
}
