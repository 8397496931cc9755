// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
// Pagination (A4 with margins and page colour, content split page by page, header and footer on each page), PDF output and PNG pages.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

/// <summary>Layout and drawing state: page number, page count, the page being drawn and its fonts.</summary>
internal sealed class Ctx
{
    public int Page, Total;
    public XGraphics? G;
    private static readonly XPdfFontOptions Unicode = new(PdfFontEncoding.Unicode);
    private readonly Dictionary<(int, double), XFont> fonts = [];

    public XFont Font(TextStyle s)
    {
        var key = (s.FontWeight, s.EmSize);
        if (!fonts.TryGetValue(key, out var font))
            fonts[key] = font = new XFont(FontRegistry.Family(s.FontWeight), s.EmSize, XFontStyleEx.Regular, Unicode);
        return font;
    }

    public double Width(string text, TextStyle s) => FontRegistry.EmWidth(text, s.FontWeight) * s.EmSize;

    public static XColor Color(string hex)
    {
        var h = hex.TrimStart('#');
        if (h.Length == 3) h = string.Concat(h.Select(ch => $"{ch}{ch}"));
        if (h.Length == 6) h = "FF" + h;
        return h.Length == 8 && uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out var argb)
            ? XColor.FromArgb((int)(argb >> 24), (int)(argb >> 16 & 0xFF), (int)(argb >> 8 & 0xFF), (int)(argb & 0xFF))
            : XColors.Black;
    }

    public static XBrush Brush(string color) => new XSolidBrush(Color(color));
    public static XPen Pen(string color, double width) => new(Color(color), width);
}

internal static class Renderer
{
    private const double PageWidth = 595.28, PageHeight = 841.89; // A4 in points

    public static byte[] Pdf(Document document)
    {
        FontRegistry.Install();
        var ctx = new Ctx();
        var pages = new List<(PageDescriptor Set, Node? Body)>();
        foreach (var set in document.Pages)
        {
            var (style, width) = (set.Style, PageWidth - 2 * set.MarginSize);
            Node? rest = set.ContentSlot;
            while (rest is not null)
            {
                ctx.Page = pages.Count + 1;
                var height = PageHeight - 2 * set.MarginSize - set.HeaderSlot.Height(ctx, style, width) - set.FooterSlot.Height(ctx, style, width);
                var (head, next) = rest.Split(ctx, style, width, height, false);
                // If the content does not fit even on an empty page, it is forced onto the page,
                // and failing that it is placed whole. QuestPDF instead throws a
                // DocumentLayoutException for content that can never fit.
                if (head is null) (head, next) = rest.Split(ctx, style, width, height, true);
                if (head is null) (head, next) = (rest, null);
                pages.Add((set, head));
                rest = next;
            }
        }

        ctx.Total = pages.Count;
        using var pdf = new PdfDocument();
        for (var i = 0; i < pages.Count; i++)
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            using var g = XGraphics.FromPdfPage(page);
            ctx.G = g;
            ctx.Page = i + 1;
            var set = pages[i].Set;
            var (style, m) = (set.Style, set.MarginSize);
            var width = PageWidth - 2 * m;
            if (set.Paper is not null) g.DrawRectangle(Ctx.Brush(set.Paper), 0, 0, PageWidth, PageHeight);
            var headerHeight = set.HeaderSlot.Height(ctx, style, width);
            var footerHeight = set.FooterSlot.Height(ctx, style, width);
            set.HeaderSlot.Draw(ctx, style, m, m, width, headerHeight);
            pages[i].Body?.Draw(ctx, style, m, m + headerHeight, width, PageHeight - 2 * m - headerHeight - footerHeight);
            set.FooterSlot.Draw(ctx, style, m, PageHeight - m - footerHeight, width, footerHeight);
        }
        using var stream = new MemoryStream();
        pdf.Save(stream);
        return stream.ToArray();
    }

#pragma warning disable CA1416 // PDFtoImage names its platforms; it ships PDFium and Skia for Linux, Windows and macOS.
    public static IEnumerable<byte[]> Images(byte[] pdf, ImageGenerationSettings settings)
    {
        var options = new PDFtoImage.RenderOptions(Dpi: settings.RasterDpi > 0 ? settings.RasterDpi : 144);
        foreach (var bitmap in PDFtoImage.Conversion.ToImages(pdf, options: options))
        {
            using (bitmap)
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                yield return png.ToArray();
        }
    }
#pragma warning restore CA1416
}
