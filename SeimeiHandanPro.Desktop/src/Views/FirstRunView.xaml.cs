/*
 * Code-behind for the first-run screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class FirstRunView : UserControl
{
    public FirstRunView()
    {
        InitializeComponent();
    }
}
