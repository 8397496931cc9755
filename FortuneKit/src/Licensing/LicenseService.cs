using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>
/// 署名済み認証キー。<see cref="Compact"/> は1行の文字列
/// 「Base64URL(本文JSON).Base64URL(ECDSA P-256/SHA-256 署名)」。
/// MachineHashes が空のキーはどのPCでも使える（汎用キー）。
/// </summary>
public sealed record LicenseToken(
    string LicenseKey,
    IReadOnlyList<string> MachineHashes,
    string Compact);

public interface ILicenseService
{
    /// <summary>秘密鍵で本文に署名し、認証キーを発行する（販売者側）。</summary>
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason);

    /// <summary>認証キーの形式と公開鍵による署名を確かめる。失敗時は detail に理由を返す。</summary>
    bool TryVerify(string compact, string publicKeyPem, [NotNullWhen(true)] out LicenseToken? token, out string detail);
}

public sealed class LicenseService : ILicenseService
{
    public const string MalformedDetail = "認証キーの形式が正しくありません。";
    public const string BadSignatureDetail = "認証キーの署名を確認できませんでした（この製品用のキーではありません）。";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private sealed record Payload(int V, string LicenseKey, string[] MachineHashes, string Reason, DateTimeOffset IssuedAt);

    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason)
    {
        var payload = new Payload(1, licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        var body = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions);
        var signature = signingKey.SignData(body, HashAlgorithmName.SHA256);
        var compact = Base64Url.EncodeToString(body) + "." + Base64Url.EncodeToString(signature);
        return new LicenseToken(payload.LicenseKey, payload.MachineHashes, compact);
    }

    public bool TryVerify(string compact, string publicKeyPem, [NotNullWhen(true)] out LicenseToken? token, out string detail)
    {
        token = null;
        detail = MalformedDetail;
        var parts = compact.Trim().Split('.');
        if (parts.Length != 2
            || !Base64Url.IsValid(parts[0]) || !Base64Url.IsValid(parts[1])
            || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return false;
        }

        var body = Base64Url.DecodeFromChars(parts[0]);
        var signature = Base64Url.DecodeFromChars(parts[1]);
        using (var ecdsa = ECDsa.Create())
        {
            ecdsa.ImportFromPem(publicKeyPem);
            if (!ecdsa.VerifyData(body, signature, HashAlgorithmName.SHA256))
            {
                detail = BadSignatureDetail;
                return false;
            }
        }

        Payload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<Payload>(body, JsonOptions);
        }
        catch (JsonException)
        {
            return false;
        }

        if (payload?.LicenseKey is null || payload.MachineHashes is null || payload.Reason is null)
        {
            return false;
        }

        token = new LicenseToken(payload.LicenseKey, payload.MachineHashes, compact.Trim());
        detail = "";
        return true;
    }
}
