/*
 * The practitioner's profile printed on reports and cards, and its store: one JSON file that holds
 * the profile the practitioner saved. A missing or unreadable file gives the product's default.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィール（屋号・鑑定者名・連絡先・アクセント色・免責文）。</summary>
public sealed record PractitionerProfile(
    string Brand,
    string PractitionerName,
    string Contact,
    string AccentColorHex,
    string Disclaimer);

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    PractitionerProfile Load();

    void Save(PractitionerProfile profile);
}

/// <summary>鑑定者プロフィールをローカル JSON ファイルに保存する。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string _path;
    private readonly PractitionerProfile _defaultProfile;

    public JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile)
    {
        _path = path;
        _defaultProfile = defaultProfile;
    }

    public PractitionerProfile Load()
    {
        try
        {
            if (!File.Exists(_path)) return _defaultProfile;
            return JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(_path), Options)
                   ?? _defaultProfile;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return _defaultProfile;
        }
    }

    public void Save(PractitionerProfile profile)
    {
        var dir = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}
