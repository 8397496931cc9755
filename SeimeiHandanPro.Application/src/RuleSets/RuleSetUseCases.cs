/*
 * The rule-set list for the shell and the JSON store of the user-defined rule set. The store keeps
 * one calculation profile in a file under the user's local application data, or at the path given;
 * a missing or unreadable file means nothing is saved.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Rulesets;

namespace SeimeiHandanPro.Application.RuleSets;

/// <summary>選べる流派の一覧を返す。</summary>
public sealed class GetRuleSetsUseCase
{
    private readonly IRuleSetCatalog _catalog;

    public GetRuleSetsUseCase(IRuleSetCatalog catalog) => _catalog = catalog;

    public IReadOnlyList<RuleSetDescriptor> Execute() => _catalog.GetAll();
}

/// <summary>ユーザー定義流派をローカル JSON ファイルに保存する。</summary>
public sealed class JsonUserRuleSetStore : IUserRuleSetStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    private readonly string _path;

    /// <summary>保存先を省略すると %LOCALAPPDATA%\SeimeiHandanPro\user-ruleset.json。</summary>
    public JsonUserRuleSetStore(string? path = null)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SeimeiHandanPro",
            "user-ruleset.json");
    }

    public CalculationProfile? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            return JsonSerializer.Deserialize<CalculationProfile>(File.ReadAllText(_path), Options);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(CalculationProfile profile)
    {
        var dir = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}
