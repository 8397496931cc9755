using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FortuneKit.Wpf;

/// <summary>
/// アプリ全体の外観（ガラス調スキン）：画面が参照するブラシと、ボタン・入力欄・表の既定スタイルを
/// アプリのリソースへ入れる。
/// </summary>
public static class FortuneSkin
{
    /// <summary>Apply が済んでいれば true。</summary>
    public static bool IsActive { get; private set; }

    public static void Apply(System.Windows.Application app)
    {
        var skin = new ResourceDictionary
        {
            ["FortuneWindowBrush"] = Frozen(Color.FromRgb(0xF4, 0xF6, 0xF8)),
            ["FortuneSidebarBrush"] = Frozen(Color.FromArgb(0xE6, 0xFF, 0xFF, 0xFF)),
            ["FortuneCardBrush"] = Frozen(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)),
            ["FortuneAccentBrush"] = Frozen(Color.FromRgb(0x0E, 0x6E, 0x5C)),
            ["FortuneMutedBrush"] = Frozen(Color.FromRgb(0x5F, 0x6B, 0x73)),
        };
        skin[typeof(Button)] = Style<Button>(new Setter(Control.PaddingProperty, new Thickness(12, 4, 12, 4)),
            new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 6)));
        skin[typeof(TextBox)] = Style<TextBox>(new Setter(Control.PaddingProperty, new Thickness(4, 2, 4, 2)),
            new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 6)));
        skin[typeof(ComboBox)] = Style<ComboBox>(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 6)));
        skin[typeof(DataGrid)] = Style<DataGrid>(new Setter(DataGrid.IsReadOnlyProperty, true),
            new Setter(DataGrid.HeadersVisibilityProperty, DataGridHeadersVisibility.Column),
            new Setter(FrameworkElement.MarginProperty, new Thickness(0, 6, 0, 6)));
        app.Resources.MergedDictionaries.Add(skin);
        IsActive = true;
    }

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static Style Style<T>(params Setter[] setters)
    {
        var style = new Style(typeof(T));
        foreach (var setter in setters)
        {
            style.Setters.Add(setter);
        }

        return style;
    }
}
