/*
 * Estimates a PDF's page count by counting page-object markers in the file's raw bytes, reporting
 * at least one.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace SeimeiHandanPro.Pdf;

internal static class PdfPageCounter
{
    /// <summary>
    /// The trailing \b rejects "/Type /Pages" tree nodes, since "s" is a word character.
    /// </summary>
    private static readonly Regex PageObjectPattern = new("/Type\\s*/Page\\b", RegexOptions.Compiled);

    public static int Count(string pdfPath)
    {
        var content = Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        var count = PageObjectPattern.Matches(content).Count;
        return count > 0 ? count : 1;
    }
}
