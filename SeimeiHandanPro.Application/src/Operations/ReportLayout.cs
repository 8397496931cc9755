/*
 * The practitioner's layout of the standard and lifetime reports: the order of the chapters and
 * whether each is printed, plus an optional chapter of the practitioner's own. The JSON store
 * keeps it in one file; with no file, or one that cannot be read, there is no layout and the
 * exporters print every chapter in their own order.
 */
using System.Text.Json;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>鑑定書の章 1 つ（章キーと、印刷するか）。</summary>
public sealed record ReportChapterSetting(string Key, bool Enabled);

/// <summary>鑑定書スタジオで決めた章の並びと独自章。</summary>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting>? StandardChapters,
    IReadOnlyList<ReportChapterSetting>? LifetimeChapters,
    string? CustomChapterTitle,
    string? CustomChapterBody);

/// <summary>鑑定書レイアウトの保存先。未保存なら null。</summary>
public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();

    void Save(ReportLayoutSettings settings);
}

/// <summary>鑑定書レイアウトをローカル JSON ファイルに保存する。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    public ReportLayoutSettings? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            return JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        var dir = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        var tempPath = _path + ".tmp";
        File.WriteAllText(tempPath, JsonSerializer.Serialize(settings, Options));
        File.Move(tempPath, _path, overwrite: true);
    }
}
