using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
