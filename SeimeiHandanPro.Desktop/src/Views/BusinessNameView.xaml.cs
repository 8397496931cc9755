/*
 * Code-behind for the business-name screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class BusinessNameView : UserControl
{
    public BusinessNameView()
    {
        InitializeComponent();
    }
}
