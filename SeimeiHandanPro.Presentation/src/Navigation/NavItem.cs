namespace SeimeiHandanPro.Presentation.Navigation;

/// <summary>ナビゲーションの1項目 — 画面・ラベル・グリフ</summary>
public sealed record NavItem(AppScreen Screen, string Label, string Glyph = "");

/// <summary>画面閲覧ポリシー — Premium専用画面をFree版で閲覧不能にする判定</summary>
public static class AppScreenPolicy
{
    /// <summary>Premium専用画面(閲覧不能の対象)</summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens =
        new HashSet<AppScreen>
        {
            AppScreen.ReportStudio, AppScreen.LibraryViewer,
            AppScreen.LiveCockpit, AppScreen.MailReadingPack,
            AppScreen.PresentationMode,
        };

    /// <summary>画面を閲覧できるか（FreeはPremium専用画面を不可・痕跡は残す）</summary>
    public static bool IsAllowed(AppScreen screen) =>
        AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
