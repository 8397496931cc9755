/*
 * Code-behind whose constructor only calls InitializeComponent, which builds the element tree
 * declared in this control's XAML file.
 */
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using SeimeiHandanPro.Desktop.ViewModels;
using SeimeiHandanPro.Presentation;
using SeimeiHandanPro.Presentation.Viewport;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Rulesets.Operations;

namespace SeimeiHandanPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
