/*
 * Code-behind whose constructor only calls InitializeComponent to load the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class NamingView : UserControl
{
    public NamingView()
    {
        InitializeComponent();
    }
}
