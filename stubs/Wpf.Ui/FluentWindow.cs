// Stand-in for WPF-UI's FluentWindow (the WPF-UI package is not served here): a plain Window that
// the desktop's MainWindow derives from; XAML reaches it through the WPF-UI namespace URI.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
}
