/*
 * Hosts a tab control and lets callers choose which tab is open.
 */
using System;
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

/// <summary>
/// 実践道具ハブ（SNS / GIF / PDF の3タブ）。
/// </summary>
public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }

    /// <summary>起動直後などにタブを切り替える（0=SNS / 1=GIF / 2=PDF）。</summary>
    public void SelectTab(int index)
    {
        // Out-of-range indices snap to the nearest tab, so 7 with three tabs selects index 2.
        PracticeTabs.SelectedIndex = Math.Clamp(index, 0, PracticeTabs.Items.Count - 1);
    }
}
