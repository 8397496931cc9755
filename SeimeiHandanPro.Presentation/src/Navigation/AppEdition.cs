/*
 * Fixes the edition for the whole build as a static Premium value and offers boolean checks;
 * IsProLevel is true for both Pro and Premium, so this build passes Pro-level checks.
 */
using FortuneKit.Licensing;

namespace SeimeiHandanPro.Presentation.Navigation;

public static class AppEdition
{
    public static FortuneEditionKind Kind { get; } = FortuneEditionKind.Premium;

    public static bool IsPro => Kind == FortuneEditionKind.Pro;

    public static bool IsStandard => Kind == FortuneEditionKind.Standard;

    public static bool IsLearning => Kind == FortuneEditionKind.Learning;

    public static bool IsTrial => Kind == FortuneEditionKind.Trial;

    public static bool IsPremium => Kind == FortuneEditionKind.Premium;

    public static bool IsProLevel => IsPro || IsPremium;
}
