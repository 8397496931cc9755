using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class SocialPostView : UserControl
{
    public SocialPostView()
    {
        InitializeComponent();
    }
}
