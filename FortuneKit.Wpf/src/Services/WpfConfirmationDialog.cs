using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

/// <summary>はい／いいえで確かめる WPF のメッセージボックス。</summary>
public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    public bool Confirm(string title, string message) =>
        MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
}
