using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FortuneKit.Wpf.Views;

/// <summary>シェル画面の大きさ合わせと、画面をPNGへ描き出す補助。</summary>
public static class ShellWindowHelpers
{
    /// <summary>ウィンドウの大きさと位置を作業領域（タスクバーを除く画面）に収める。</summary>
    public static void SizeToWorkArea(Window window)
    {
        var area = SystemParameters.WorkArea;
        window.Width = Math.Min(double.IsNaN(window.Width) ? area.Width : window.Width, area.Width);
        window.Height = Math.Min(double.IsNaN(window.Height) ? area.Height : window.Height, area.Height);
        window.Left = area.Left + (area.Width - window.Width) / 2;
        window.Top = area.Top + (area.Height - window.Height) / 2;
    }

    /// <summary>
    /// ウィンドウの中身を指定の大きさで配置し直し、96 DPI のPNGとして保存する（表示していないウィンドウでもよい）。
    /// </summary>
    public static void RenderToPng(Window window, string path, double width, double height)
    {
        var content = window.Content as FrameworkElement
            ?? throw new InvalidOperationException("ウィンドウに描く中身がありません。");
        window.Width = width;
        window.Height = height;
        content.Width = width;
        content.Height = height;
        content.Measure(new Size(width, height));
        content.Arrange(new Rect(0, 0, width, height));
        content.UpdateLayout();

        var background = new DrawingVisual();
        using (var context = background.RenderOpen())
        {
            context.DrawRectangle(window.Background ?? Brushes.White, null, new Rect(0, 0, width, height));
        }

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(background);
        bitmap.Render(content);

        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(path);
        encoder.Save(stream);
    }
}
