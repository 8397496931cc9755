/*
 * Compatibility screen; MainWindow chooses its tab through SelectTab.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class CompatibilityView : UserControl
{
    public CompatibilityView()
    {
        InitializeComponent();
    }

    public void SelectTab(int index)
    {
        // An out-of-range index moves to the nearest tab: -1 gives 0, and 10 with three tabs gives
        // 2.
        var clamped = System.Math.Clamp(index, 0, CompatTabs.Items.Count - 1);
        CompatTabs.SelectedIndex = clamped;
    }
}
