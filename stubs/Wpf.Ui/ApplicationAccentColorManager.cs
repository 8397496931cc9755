// Stand-in for WPF-UI's accent colour manager (the WPF-UI package is not served here): Apply puts
// the accent colour into the application's resources as a colour and a brush.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Dark,
    Light,
    HighContrast,
}

public static class ApplicationAccentColorManager
{
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool systemGlassColor = false)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources is null)
        {
            return;
        }

        resources["SystemAccentColor"] = systemAccent;
        resources["AccentFillColorDefaultBrush"] = new SolidColorBrush(systemAccent);
    }
}
