/*
 * Runs the licensing use cases against a LicenseManager that uses the product's public key and a
 * token path inside a fresh temporary folder. The tests cover request codes, refused activations,
 * stored-token status and the trial date window. Every refusal also checks that nothing was
 * written to the token path. Tokens that need a real signature come from IssueWithNewKeyPair,
 * which signs with a throwaway P-256 pair. With that helper, one test shows the product key
 * rejecting the signature, and another accepts the signature but rejects the machine hash.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace SeimeiHandanPro.Tests;

public sealed class LicensingTests : IDisposable
{
    // The product's public key as App.ConfigureServices passes it.
    private const string ProductPublicKeyPem = SeimeiHandanPro.Application.Licensing.SeimeiHandanLicensing.PublicKeyPem;

    /// <summary>
    /// CreateTempSubdirectory gives each test instance a unique folder, which Dispose removes
    /// recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("licensing-tests-").FullName;
    /// <summary>
    /// One LicenseService both verifies tokens inside the managers and issues them in
    /// IssueWithNewKeyPair.
    /// </summary>
    private readonly LicenseService _service = new();

    private string TokenPath => Path.Combine(_dir, "license-premium.token");

    /// <summary>
    /// Each call builds a new manager on the same token path, so any status it reports comes from
    /// what is on disk.
    /// </summary>
    private LicenseManager Manager(string publicKeyPem) => new(_service, publicKeyPem, TokenPath);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void RequestCode_DecodesAsLicenseCliReadsIt_ToKeyAndThisMachinesHash()
    {
        var manager = Manager(ProductPublicKeyPem);
        // The assertion compares the request against manager.CurrentMachineHash, not against this
        // raw string. Whatever the manager derives from the installation id is what the request
        // code has to carry.
        var installationId = Environment.MachineName + "|" + Environment.UserName; // as App --license-request

        var request = new CreateManualActivationRequestUseCase(manager).Execute("PRO-LICENSE", installationId);

        // LicenseCli.DecodeRequest: Base64URL re-padded, then JSON string properties.
        var s = request.RequestCode.Replace('-', '+').Replace('_', '/');
        // Base64URL drops its padding. A remainder of 2 needs "==" and a remainder of 3 needs "=".
        // For example, a 6-character code gives 6 % 4 = 2 and is padded to 8 characters. A
        // remainder of 1 is never valid Base64, gets no padding, and FromBase64String throws on
        // it.
        s += (s.Length % 4) switch { 2 => "==", 3 => "=", _ => "" };
        // The decoded bytes are UTF-8 JSON with the license key and machine hash as string
        // properties.
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(s)));
        Assert.Equal("PRO-LICENSE", doc.RootElement.GetProperty("licenseKey").GetString());
        Assert.Equal(manager.CurrentMachineHash, doc.RootElement.GetProperty("machineHash").GetString());
    }

    [Fact]
    public void TokenSignedWithAnotherKeyPair_IsRefusedByProductKey_AndNothingIsStored()
    {
        var manager = Manager(ProductPublicKeyPem);
        // The token names this machine's hash, so the only thing wrong with it is a signature the
        // product key cannot verify.
        var token = IssueWithNewKeyPair(manager.CurrentMachineHash, out _);
        var tokenFile = Path.Combine(_dir, "token.txt");
        // The expected detail is the signature failure, so the trailing newline in the file must
        // not make the token count as malformed.
        File.WriteAllText(tokenFile, token + "\n");

        var status = new ActivateLicenseUseCase(manager).Execute(tokenFile); // as --license-activate <path>

        Assert.False(status.IsActivated);
        Assert.Equal(LicenseService.BadSignatureDetail, status.Detail);
        Assert.False(File.Exists(TokenPath));
        // A fresh status query reads the token path again and confirms that the failed activation
        // left the installation unactivated.
        Assert.False(new GetLicenseStatusUseCase(manager).Execute().IsActivated);
    }

    [Fact]
    public void TokenForAnotherMachine_IsRefusedEvenWithItsOwnKey()
    {
        var token = IssueWithNewKeyPair("0000-other-machine", out var publicPem);

        var status = Manager(publicPem).Activate(token);

        Assert.False(status.IsActivated);
        Assert.Equal(LicenseManager.OtherMachineDetail, status.Detail);
        Assert.False(File.Exists(TokenPath));
    }

    [Theory]
    [InlineData("", LicenseManager.EmptyTokenDetail)]
    [InlineData("not-a-token", LicenseService.MalformedDetail)]
    public void MalformedOrEmptyToken_IsRefusedWithDetail(string token, string detail)
    {
        // Here Execute receives token text rather than the path of an existing file. The empty
        // string is refused before any parsing, with its own detail.
        var status = new ActivateLicenseUseCase(Manager(ProductPublicKeyPem)).Execute(token);

        Assert.False(status.IsActivated);
        Assert.Equal(detail, status.Detail);
        Assert.False(File.Exists(TokenPath));
    }

    [Fact]
    public void Status_WithNoTokenFile_IsUnactivatedTrial()
    {
        var status = new GetLicenseStatusUseCase(Manager(ProductPublicKeyPem)).Execute();

        Assert.False(status.IsActivated);
        Assert.Equal(LicenseManager.NotActivatedDetail, status.Detail);
    }

    [Fact]
    public void Status_WithMalformedStoredToken_IsNotActivated()
    {
        // A stored file that cannot be parsed reports the malformed detail, not the plain
        // not-activated one.
        File.WriteAllText(TokenPath, "garbage");

        var status = new GetLicenseStatusUseCase(Manager(ProductPublicKeyPem)).Execute();

        Assert.False(status.IsActivated);
        Assert.Equal(LicenseService.MalformedDetail, status.Detail);
    }

    [Fact]
    public void TrialInputPolicy_AcceptsWindowAndRefusesOutside()
    {
        // Both ends of the window are allowed, and one day beyond either end is refused.
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowStart));
        Assert.True(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowEnd));
        Assert.False(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowEnd.AddDays(1)));
        Assert.False(TrialInputPolicy.IsAllowed(TrialInputPolicy.WindowStart.AddDays(-1)));
    }

    // As --license-keygen then --license-issue: a fresh P-256 pair, the private PEM imported and
    // passed to LicenseService.IssueToken with one machine hash.
    private string IssueWithNewKeyPair(string machineHash, out string publicPem)
    {
        // Only the public half is exported for the manager. The private key goes out as PKCS#8 PEM
        // and is imported into a separate ECDsa that does the signing.
        using var keygen = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        publicPem = keygen.ExportSubjectPublicKeyInfoPem();
        using var signer = ECDsa.Create();
        signer.ImportFromPem(keygen.ExportPkcs8PrivateKeyPem());
        // The token is bound to exactly one machine hash, and Compact gives the string form that
        // Activate and the token file take.
        return _service.IssueToken("PRO-LICENSE", new[] { machineHash }, signer, "purchase").Compact;
    }
}
