/*
 * Hosts a tab control and lets callers choose which tab is open.
 */
using System;
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

/// <summary>
/// 実践道具ハブ（予約・売上 / 業務ツール / 誕生日アラートの3タブ）。
/// </summary>
public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        InitializeComponent();
    }

    /// <summary>起動直後などにタブを切り替える（0=予約・売上 / 1=業務ツール / 2=誕生日アラート）。</summary>
    public void SelectTab(int index)
    {
        // Out-of-range indices snap to the nearest tab, so 7 with three tabs selects index 2.
        PracticeTabs.SelectedIndex = Math.Clamp(index, 0, PracticeTabs.Items.Count - 1);
    }
}
