using System.IO;
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

/// <summary>保存先フォルダを WPF のフォルダ選択ダイアログで選ばせる。取り消されたら null。</summary>
public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    public string? PickFolder(string title, string? initialFolder)
    {
        var dialog = new OpenFolderDialog { Title = title };
        if (!string.IsNullOrWhiteSpace(initialFolder) && Directory.Exists(initialFolder))
        {
            dialog.InitialDirectory = initialFolder;
        }

        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
