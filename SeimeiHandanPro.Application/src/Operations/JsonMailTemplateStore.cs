/*
 * Persists mail templates as indented camel-case JSON at one fixed path. Load never throws: a
 * missing file, a null result, or any read or parse error all yield the defaults.
 */
using System.Text.Json;

namespace SeimeiHandanPro.Application.Operations;

public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    public MailTemplateSet Load()
    {
        try
        {
            if (!File.Exists(_path)) return MailTemplateSet.Default;
            return JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options)
                   ?? MailTemplateSet.Default;
        }
        catch { return MailTemplateSet.Default; }
    }

    public void Save(MailTemplateSet templates)
    {
        var dir = Path.GetDirectoryName(_path);
        // The parent folder is created only when the path names one. A bare file name is written
        // relative to the working directory.
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        // Unlike Load, write failures are not caught and reach the caller.
        File.WriteAllText(_path, JsonSerializer.Serialize(templates, Options));
    }
}
