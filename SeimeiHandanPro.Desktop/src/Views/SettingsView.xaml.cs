/*
 * Code-behind whose constructor only calls InitializeComponent to load the control's XAML layout.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace SeimeiHandanPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
