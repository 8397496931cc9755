/*
 * Hosts the rule-set tab control and picks its opening tab from the screen used to enter it.
 */
using System.Windows.Controls;
using SeimeiHandanPro.Presentation.Navigation;

namespace SeimeiHandanPro.Desktop.Views;

/// <summary>
/// ルール設定ハブ。中身は2タブ（パッケージ切替／パック管理）。
/// </summary>
public partial class RuleSetSettingsView : UserControl
{
    public RuleSetSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>入口の種類に応じて開く既定タブを決める。</summary>
    public void SelectTabFor(AppScreen screen)
    {
        // Only MasterDataManagement opens index 1; every other screen value opens index 0.
        RuleSetTabs.SelectedIndex = screen == AppScreen.MasterDataManagement ? 1 : 0;
    }
}
