/*
 * Code-behind whose constructor only calls InitializeComponent, building the element tree declared
 * in this control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class PdfReportView : UserControl
{
    public PdfReportView()
    {
        InitializeComponent();
    }
}
