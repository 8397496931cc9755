/*
 * Code-behind for the intake screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class IntakeView : UserControl
{
    public IntakeView()
    {
        InitializeComponent();
    }
}
