/*
 * Code-behind for the dashboard screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
