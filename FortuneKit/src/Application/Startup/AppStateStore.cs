/*
 * The small per-user app state (app-state.json): whether the first-run check is done, the last
 * PDF folder, whether to ask for the PDF folder each time and the report design theme. A missing
 * or unreadable file gives the defaults; saving creates the folder.
 */
using System.Text.Json;

namespace FortuneKit.Application.Startup;

/// <summary>アプリの状態（初回診断の完了・前回のPDF保存先・毎回保存先を聞くか・デザインテーマ）。</summary>
public sealed record AppStateData(
    bool FirstRunCompleted = false,
    string? LastPdfFolder = null,
    bool AskPdfLocationEachTime = false,
    string? DesignThemeId = null);

public interface IAppStateStore
{
    AppStateData Load();

    void Save(AppStateData state);

    void SetLastPdfFolder(string folder);
}

public sealed class JsonAppStateStore(string path) : IAppStateStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public AppStateData Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<AppStateData>(File.ReadAllText(path), JsonOptions) ?? new AppStateData()
                : new AppStateData();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return new AppStateData();
        }
    }

    public void Save(AppStateData state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(state, JsonOptions));
    }

    public void SetLastPdfFolder(string folder) => Save(Load() with { LastPdfFolder = folder });
}
