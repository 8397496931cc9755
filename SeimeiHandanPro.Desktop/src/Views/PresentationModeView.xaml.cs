/*
 * Code-behind that builds the control's layout from its XAML and, while the view is shown, ticks
 * the session timer once a second so that its elapsed label keeps moving.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using SeimeiHandanPro.Presentation.ViewModels;

namespace SeimeiHandanPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    public PresentationModeView()
    {
        InitializeComponent();
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.PresentationMode.Tick();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) => _timer.Stop();
    }
}
