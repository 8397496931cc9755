/*
 * Code-behind for the customer screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }
}
