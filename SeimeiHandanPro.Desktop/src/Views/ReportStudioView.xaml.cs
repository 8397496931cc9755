/*
 * Code-behind whose constructor only calls InitializeComponent, which builds the element tree
 * declared in this control's XAML file.
 */
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using SeimeiHandanPro.Presentation;
using SeimeiHandanPro.Rulesets;

namespace SeimeiHandanPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
