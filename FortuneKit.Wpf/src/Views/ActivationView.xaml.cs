using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
