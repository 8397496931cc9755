/*
 * Code-behind that only builds the control's layout from its XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }
}
