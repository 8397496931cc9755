/*
 * Seller-side commands for the licensing flow: create a P-256 key pair, turn a customer's request
 * code into a signed token bound to one machine hash, or mass-produce tokens that carry no machine
 * hash. Both signing commands load the private key from a PEM file given by path and pass it to
 * LicenseService.IssueToken, then print the compact form of the result. Every message goes through
 * Log, which appends it to a file in the temp folder and writes it to the console. GenerateKeys
 * has to run first, because the other two commands return early when the key file is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Licensing;

namespace SeimeiHandanPro.Desktop;

/// <summary>
/// 販売者用のライセンス発行CLI（GUIと同じFortuneKitロジックを使用）。
/// 秘密鍵はこのコマンドでのみ生成・利用し, 配布物には含めない。
/// </summary>
internal static class LicenseCli
{
    public static void GenerateKeys(string dir)
    {
        // The folder is created from the full path, but the file paths below use dir as given; a
        // relative dir resolves against the current directory in both cases.
        Directory.CreateDirectory(Path.GetFullPath(dir));
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        var publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();

        var privatePath = Path.Combine(dir, "license-private-key.pem");
        var publicPath = Path.Combine(dir, "license-public-key.pem");
        // File.WriteAllText overwrites existing files, so rerunning in the same folder replaces
        // the key pair, and tokens signed with the old private key will not verify against the new
        // public key.
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);

        Log("秘密鍵を書き出しました（販売者のみ保管・配布禁止）: " + privatePath);
        Log("公開鍵を書き出しました（アプリへ埋め込む）: " + publicPath);
        Log("");
        Log("=== 公開鍵PEM（SeimeiHandanLicensing.PublicKeyPem へ貼り付け）===");
        // The whole public PEM is printed so it can be copied into the app's verification key.
        Log(publicPem);
    }

    /// <summary>
    /// 申請コードをデコードし，認証キー（署名）を発行する。
    /// 申請コードは licenseKey と machineHash を含むJSONを Base64URL化したもの。
    /// </summary>
    public static void IssueToken(string privateKeyPath, string requestCode, string reason, string outPath)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        // ECDsa.Create() with no curve only makes an instance; ImportFromPem then takes the curve
        // and key from the file.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath).AsSpan());

        // Whitespace left over from pasting is trimmed before decoding. A missing field comes back
        // as an empty string and does not fail here.
        var decoded = DecodeRequest(requestCode.Trim());
        var service = new LicenseService();
        // The machine list holds exactly the one hash from the request, whereas GenerateBatch
        // passes an empty list.
        var token = service.IssueToken(
            decoded.LicenseKey,
            new[] { decoded.MachineHash },
            ecdsa,
            reason).Compact;

        // The output file is optional; the token is printed to the console either way.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, token);
            Log("認証キーを書き出しました: " + outPath);
        }

        Log("=== 認証キー（顧客へ返送）===");
        Log(token);
        Log("");
        Log($"対象マシンハッシュ: {decoded.MachineHash} / ライセンスキー: {decoded.LicenseKey} / 事由: {reason}");
    }

    /// <summary>
    /// 申請なしの「汎用ライセンスキー」を一括生成する（PC非固定・完全オフラインで認証可）。
    /// 購入ごとに1つずつ顧客へ渡す運用用。
    /// 出力はTSV（1列目=管理用シリアル、2列目=キー）。誤配布を減らすため
    /// 2列目のキーのみをお客様へ渡してください。
    /// </summary>
    public static void GenerateBatch(string privateKeyPath, int count, string outPath, string prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }

        // A count outside 1 to 100000 stops the command before the key is loaded.
        if (count <= 0 || count > 100_000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath).AsSpan());
        var service = new LicenseService();
        // The header row comes first. All rows are kept in memory and written in one call, so if
        // signing fails partway no file is written.
        var rows = new System.Collections.Generic.List<string> { "serial\tlicense_key" };
        for (var i = 1; i <= count; i++)
        {
            // D5 pads to at least five digits: prefix "A" with i = 7 gives "A-00007", and i =
            // 100000 gives "A-100000".
            var serial = $"{prefix}-{i:D5}";
            var token = service.IssueToken(serial, Array.Empty<string>(), ecdsa, "batch");
            rows.Add(serial + "\t" + token.Compact);
        }

        // With no output path, the file goes to the temp folder and is named by local time to the
        // second, so two runs in the same second share a name and the later run overwrites the
        // earlier file.
        var path = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath;
        File.WriteAllText(path, string.Join(Environment.NewLine, rows) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log("書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: " + path);
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        var json = Encoding.UTF8.GetString(FromBase64Url(requestCode));
        using var doc = System.Text.Json.JsonDocument.Parse(json);
        var root = doc.RootElement;
        var licenseKey = GetProp(root, "licenseKey", "LicenseKey");
        var machineHash = GetProp(root, "machineHash", "MachineHash");
        return (licenseKey, machineHash);
    }

    /// <summary>
    /// Names are tried in order and only string values count, so "licenseKey" wins over
    /// "LicenseKey". A missing, numeric or null property yields "".
    /// </summary>
    private static string GetProp(System.Text.Json.JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var e) && e.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return e.GetString() ?? "";
            }
        }

        return "";
    }

    /// <summary>
    /// Converts Base64URL to standard Base64 by mapping '-' and '_' to '+' and '/' and then
    /// restoring the padding. For example, 22 characters leave a remainder of 2 and get "==" to
    /// make 24, and 23 characters get "=". A remainder of 0 needs nothing; a remainder of 1 is not
    /// a valid Base64 length, so Convert.FromBase64String throws.
    /// </summary>
    private static byte[] FromBase64Url(string value)
    {
        var s = value.Replace('-', '+').Replace('_', '/');
        switch (s.Length % 4)
        {
            case 2: s += "=="; break;
            case 3: s += "="; break;
        }

        return Convert.FromBase64String(s);
    }

    private static void Log(string message)
    {
        // Every message, including issued tokens and blank lines, is appended to this single
        // temp-folder file before it reaches the console.
        var logPath = Path.Combine(Path.GetTempPath(), "seimei-license-cli.log");
        File.AppendAllText(logPath, message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
