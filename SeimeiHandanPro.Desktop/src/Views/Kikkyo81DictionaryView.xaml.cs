/*
 * Code-behind for the Kikkyo81 dictionary screen; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace SeimeiHandanPro.Desktop.Views;

public partial class Kikkyo81DictionaryView : UserControl
{
    public Kikkyo81DictionaryView()
    {
        InitializeComponent();
    }
}
