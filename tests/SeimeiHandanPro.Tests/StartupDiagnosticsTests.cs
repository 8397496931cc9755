/*
 * Tests the start-up route chosen from app state and license, and the first-run diagnostics, both
 * against files in a private temporary folder. One test redirects XDG_DATA_HOME, so the class
 * joins the "Environment" collection and never runs alongside the shell tests. A fixed probe lets
 * the AI recommendation be checked for chosen memory and core counts.
 */
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;

namespace SeimeiHandanPro.Tests;

[Collection("Environment")]
public sealed class StartupDiagnosticsTests : IDisposable
{
    /// <summary>
    /// Public key handed to LicenseManager. No token file exists in the temporary folder, so the
    /// routes below are those of an unlicensed install.
    /// </summary>
    private const string ProductPublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9PEY2gKOo+ke3sn+CPOdoB5mNPtm\n" +
        "xe13Ts1YAoVRbMPWnmVywId1nSNG2GRZ1MT597MbAip2xDUeXVS3LfJ4SA==\n" +
        "-----END PUBLIC KEY-----\n";

    private readonly string _dir = Directory.CreateTempSubdirectory("seimei-startup-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void StartRoute_FirstRunGoesToDiagnostics_ThenDashboardInTrial_OrActivationWithoutTrial()
    {
        var state = new JsonAppStateStore(Path.Combine(_dir, "SeimeiHandanPro", "app-state.json"));
        var license = new LicenseManager(new LicenseService(), ProductPublicKeyPem, Path.Combine(_dir, "license-premium.token"));
        var route = new GetStartupRouteUseCase(state, license);

        // Taken before the first run is marked complete. The with expression copies the loaded
        // state with only FirstRunCompleted changed.
        var firstRun = route.Execute(allowTrialUsage: true);
        state.Save(state.Load() with { FirstRunCompleted = true });

        Assert.Equal(StartupRoute.FirstRunDiagnostics, firstRun);
        Assert.Equal(StartupRoute.Dashboard, route.Execute(allowTrialUsage: true));
        // After the first run, trial permission alone decides between the dashboard and
        // activation.
        Assert.Equal(StartupRoute.Activation, route.Execute(allowTrialUsage: false));
    }

    [Fact]
    public void FirstDiagnostics_ReportsThisMachine_AndTheDataFolderIsWritable()
    {
        // The probe checks %LOCALAPPDATA%\SeimeiHandanPro; on Linux that folder follows XDG_DATA_HOME.
        var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
        try
        {
            var report = new RunFirstDiagnosticsUseCase(new DiagnosticsService(new SystemEnvironmentProbe("SeimeiHandanPro"))).Execute();

            var folder = Assert.Single(report.Checks, c => c.Name == "データフォルダ");
            Assert.True(folder.Passed);
            Assert.Contains(Path.Combine(_dir, "SeimeiHandanPro"), folder.Detail);
            Assert.Equal(report.Checks.Count + 1, report.Lines.Count);
            // Either mode is accepted because the result depends on the machine running the test.
            Assert.Contains(report.RecommendedAiMode, new[] { DiagnosticsService.LocalAiMode, DiagnosticsService.NoAiMode });
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
        }
    }

    [Theory]
    [InlineData(16L, 8, DiagnosticsService.LocalAiMode)]
    [InlineData(4L, 8, DiagnosticsService.NoAiMode)]
    public void Diagnostics_RecommendsLocalAiOnlyWithEnoughMemoryAndCores(long memoryGiB, int cores, string mode)
    {
        // Shifting by 30 turns GiB into bytes, so 16 << 30 = 17,179,869,184. The disk figure is
        // likewise 100 GiB.
        var facts = new EnvironmentFacts("Test OS", true, ".NET", cores, memoryGiB << 30, _dir, 100L << 30, true);

        var report = new DiagnosticsService(new FixedProbe(facts)).Run();

        Assert.Equal(mode, report.RecommendedAiMode);
    }

    private sealed class FixedProbe(EnvironmentFacts facts) : IEnvironmentProbe
    {
        public EnvironmentFacts Probe() => facts;
    }
}
