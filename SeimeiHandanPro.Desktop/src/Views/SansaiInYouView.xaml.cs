/*
 * Code-behind that only loads the control's layout from its XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class SansaiInYouView : UserControl
{
    public SansaiInYouView()
    {
        InitializeComponent();
    }
}
