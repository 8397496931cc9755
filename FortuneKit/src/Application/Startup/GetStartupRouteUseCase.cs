/*
 * Chooses the first screen at startup from the saved first-run flag and the license state; the
 * first-run check comes first, and the license is only queried when trial use is not allowed.
 */
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

/// <summary>起動時に最初に開く画面。</summary>
public enum StartupRoute
{
    FirstRunDiagnostics,
    Activation,
    Dashboard,
}

/// <summary>
/// 初回診断が済んでいなければ診断、未認証で体験版を許さないなら認証、それ以外はダッシュボード。
/// </summary>
public sealed class GetStartupRouteUseCase(IAppStateStore appState, ILicenseManager licenseManager)
{
    public StartupRoute Execute(bool allowTrialUsage)
    {
        if (!appState.Load().FirstRunCompleted)
        {
            return StartupRoute.FirstRunDiagnostics;
        }

        return allowTrialUsage || licenseManager.GetStatus().IsActivated
            ? StartupRoute.Dashboard
            : StartupRoute.Activation;
    }
}
