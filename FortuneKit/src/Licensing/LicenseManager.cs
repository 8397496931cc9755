using System.Security.Cryptography;
using System.Text;

namespace FortuneKit.Licensing;

/// <summary>認証状態。Detail は画面・CLIにそのまま表示する説明。</summary>
public sealed record LicenseStatus(bool IsActivated, string Detail, string? LicenseKey = null);

public interface ILicenseManager
{
    /// <summary>このPC（インストールID）のマシンハッシュ。</summary>
    string CurrentMachineHash { get; }

    string ComputeMachineHash(string installationId);

    /// <summary>保存済みの認証キーを検証した結果。</summary>
    LicenseStatus GetStatus();

    /// <summary>認証キーを検証し、通ったときだけ保存する。</summary>
    LicenseStatus Activate(string compactToken);
}

/// <summary>
/// 公開鍵で認証キーを検証し、保存先ファイルに保持する（オフライン認証）。
/// </summary>
public sealed class LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath) : ILicenseManager
{
    public const string NotActivatedDetail = "未認証（体験版）";
    public const string EmptyTokenDetail = "認証キーが入力されていません。";
    public const string OtherMachineDetail = "この認証キーは別のPC用に発行されています。";

    /// <summary>申請コードと照合に使うインストールID（マシン名|ユーザー名）。</summary>
    public static string CurrentInstallationId => Environment.MachineName + "|" + Environment.UserName;

    public string CurrentMachineHash => ComputeMachineHash(CurrentInstallationId);

    public string ComputeMachineHash(string installationId) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(installationId)));

    public LicenseStatus GetStatus()
    {
        if (!File.Exists(tokenPath))
        {
            return new LicenseStatus(false, NotActivatedDetail);
        }

        string stored;
        try
        {
            stored = File.ReadAllText(tokenPath);
        }
        catch (IOException ex)
        {
            return new LicenseStatus(false, "認証キーを読み込めませんでした: " + ex.Message);
        }

        return Check(stored);
    }

    public LicenseStatus Activate(string compactToken)
    {
        var status = Check(compactToken);
        if (status.IsActivated)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tokenPath))!);
            File.WriteAllText(tokenPath, compactToken.Trim());
        }

        return status;
    }

    private LicenseStatus Check(string compactToken)
    {
        if (string.IsNullOrWhiteSpace(compactToken))
        {
            return new LicenseStatus(false, EmptyTokenDetail);
        }

        if (!service.TryVerify(compactToken, publicKeyPem, out var token, out var detail))
        {
            return new LicenseStatus(false, detail);
        }

        // 汎用キー（マシンハッシュなし）はどのPCでも、それ以外はこのPCのハッシュを含むときだけ有効。
        if (token.MachineHashes.Count > 0 && !token.MachineHashes.Contains(CurrentMachineHash))
        {
            return new LicenseStatus(false, OtherMachineDetail, token.LicenseKey);
        }

        return new LicenseStatus(true, $"認証済み（{token.LicenseKey}）", token.LicenseKey);
    }
}
