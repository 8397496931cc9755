/*
 * Converts a byte array from a binding into a frozen bitmap for display, one way only; a null,
 * non-array or empty value yields null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SeimeiHandanPro.Desktop.Converters;

public sealed class BytesToImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not byte[] bytes || bytes.Length == 0)
        {
            return null;
        }

        var img = new BitmapImage();
        using var ms = new MemoryStream(bytes);
        img.BeginInit();
        // OnLoad decodes everything during EndInit, which is why the MemoryStream can be disposed
        // when Convert returns; Freeze then makes the image usable across threads.
        img.CacheOption = BitmapCacheOption.OnLoad;
        img.StreamSource = ms;
        img.EndInit();
        img.Freeze();
        return img;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
