/*
 * Sets the process culture to ja-JP with the Gregorian calendar, so that dates print as
 * "2025/04/01" and never in the Japanese era calendar, whatever the PC's regional settings are.
 */
using System.Globalization;
using System.Threading;

namespace SeimeiHandanPro.Desktop;

internal static class AppCulture
{
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo("ja-JP").Clone();
        culture.DateTimeFormat.Calendar = new GregorianCalendar();
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
    }
}
