using System.Buffers.Text;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>手動（オフライン）認証の申請。RequestCode を販売者へ送る。</summary>
public sealed record ManualActivationRequest(string LicenseKey, string MachineHash, string RequestCode);

/// <summary>
/// 申請コードを作る: {"licenseKey":…,"machineHash":…} のUTF-8 JSONをBase64URL化したもの。
/// </summary>
public sealed class CreateManualActivationRequestUseCase(ILicenseManager licenseManager)
{
    public ManualActivationRequest Execute(string licenseKey, string installationId)
    {
        var machineHash = licenseManager.ComputeMachineHash(installationId);
        var json = JsonSerializer.Serialize(new { licenseKey, machineHash });
        return new ManualActivationRequest(licenseKey, machineHash, Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json)));
    }
}

/// <summary>認証キー（またはそれを書いたファイルのパス）を検証して適用する。</summary>
public sealed class ActivateLicenseUseCase(ILicenseManager licenseManager)
{
    public LicenseStatus Execute(string tokenOrPath)
    {
        var token = File.Exists(tokenOrPath) ? File.ReadAllText(tokenOrPath) : tokenOrPath;
        return licenseManager.Activate(token);
    }
}

public sealed class GetLicenseStatusUseCase(ILicenseManager licenseManager)
{
    public LicenseStatus Execute() => licenseManager.GetStatus();
}
