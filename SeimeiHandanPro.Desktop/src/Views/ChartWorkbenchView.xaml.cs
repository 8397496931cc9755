/*
 * Chart screen whose tab selection is driven by MainWindow. Both entry points go through
 * ResolveIndex, which clamps the index and, on the Standard edition, sends requests for the
 * premium correlation tab to the first tab. ChartDetails is the exception and goes straight to the
 * details tab.
 */
using System.Windows.Controls;
using SeimeiHandanPro.Presentation.Navigation;

namespace SeimeiHandanPro.Desktop.Views;

public partial class ChartWorkbenchView : UserControl
{
    /// <summary>詳細タブの位置。</summary>
    public const int DetailsTabIndex = 2;

    /// <summary>プレミアム鑑定の相関タブの位置（Standard ではタブ自体が無い）。</summary>
    private const int PremiumCorrelationTabIndex = 3;

    public ChartWorkbenchView()
    {
        InitializeComponent();
    }

    public void SelectTabFor(AppScreen screen, int requestedIndex)
    {
        // For ChartDetails, DetailsTabIndex is set directly and does not pass through
        // ResolveIndex.
        ChartTabs.SelectedIndex = screen == AppScreen.ChartDetails
            ? DetailsTabIndex
            : ResolveIndex(requestedIndex);
    }

    public void SelectTab(int index)
    {
        ChartTabs.SelectedIndex = ResolveIndex(index);
    }

    /// <summary>
    /// 指定位置をタブの範囲に収める。Standard 版（<c>IsPremium</c> が false）で
    /// プレミアム相関タブの位置が指定されたときは 0 へ戻す。
    /// </summary>
    private int ResolveIndex(int index)
    {
        // Example: index 9 with five tabs becomes 4, and on the Standard edition index 3 becomes
        // 0. With no tabs, the upper bound is -1 and Math.Clamp throws.
        var resolved = System.Math.Clamp(index, 0, ChartTabs.Items.Count - 1);
        if (resolved == PremiumCorrelationTabIndex && !AppEdition.IsPremium)
        {
            return 0;
        }

        return resolved;
    }
}
