namespace SeimeiHandanPro.Application.Licensing;

/// <summary>
/// SeimeiHandanPro の検品コード検証に用いる公開鍵を保持する。
/// </summary>
public static class SeimeiHandanLicensing
{
    /// <summary>
    /// EC-DSA P-256 公開鍵（SPKI-PEM）。
    /// 本番署名側の秘密キーで発行した検品コードだけがこの公開鍵で検証できる。
    /// </summary>
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9PEY2gKOo+ke3sn+CPOdoB5mNPtm\n" +
        "xe13Ts1YAoVRbMPWnmVywId1nSNG2GRZ1MT597MbAip2xDUeXVS3LfJ4SA==\n" +
        "-----END PUBLIC KEY-----\n";

    /// <summary>実装が正しい鍵に差し替わっているかを判定する。</summary>
    public static bool HasRealPublicKey =>
        !PublicKeyPem.Contains("PLACEHOLDER_PUBLIC_KEY", StringComparison.Ordinal);
}
