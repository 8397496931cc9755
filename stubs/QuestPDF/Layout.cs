// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
// The element tree: every node measures its height for a width, splits itself to fit a height
// (head on this page, rest on the next) and draws itself into a rectangle.
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal abstract class Node
{
    protected const double Eps = 0.01;

    public abstract double Height(Ctx c, TextStyle s, double w);

    /// <summary>Width the content wants, at most <paramref name="w"/>.</summary>
    public virtual double Natural(Ctx c, TextStyle s, double w) => w;

    /// <summary>Part that fits in <paramref name="h"/> and the rest; Head is null when nothing fits.
    /// With <paramref name="force"/> (an empty page) something must be placed.</summary>
    public virtual (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force) =>
        force || Height(c, s, w) <= h + Eps ? (this, null) : (null, this);

    public abstract void Draw(Ctx c, TextStyle s, double x, double y, double w, double h);
}

/// <summary>An IContainer: holds one child, or nothing.</summary>
internal sealed class Slot : Node, IContainer
{
    public Node? Child;
    public Box? Owner;

    public override double Height(Ctx c, TextStyle s, double w) => Child?.Height(c, s, w) ?? 0;
    public override double Natural(Ctx c, TextStyle s, double w) => Child?.Natural(c, s, w) ?? 0;
    public override (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force) =>
        Child is null ? (this, null) : Child.Split(c, s, w, h, force);
    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h) => Child?.Draw(c, s, x, y, w, h);
}

/// <summary>One decoration around a child: padding, background, border, fixed width, centring, ShowEntire or text style.</summary>
internal sealed class Box : Node
{
    public Slot Inner;
    public double Left, Top, Right, Bottom;
    public string? Fill;
    public (double L, double T, double R, double B) Frame;
    public string FrameColor = "#000000";
    public double? FixedWidth;
    public bool Center, Entire;
    public Func<TextStyle, TextStyle>? Style;

    public Box() => Inner = new Slot { Owner = this };

    private Box With(Node child)
    {
        var box = (Box)MemberwiseClone();
        box.Inner = new Slot { Child = child };
        return box;
    }

    private TextStyle S(TextStyle s) => Style?.Invoke(s) ?? s;

    private double ChildWidth(Ctx c, TextStyle s, double w)
    {
        var inner = Math.Max(0, w - Left - Right);
        if (FixedWidth is { } f) inner = Math.Min(inner, f);
        if (Center) inner = Math.Min(inner, Inner.Natural(c, S(s), inner));
        return inner;
    }

    public override double Height(Ctx c, TextStyle s, double w) => Inner.Height(c, S(s), ChildWidth(c, s, w)) + Top + Bottom;

    public override double Natural(Ctx c, TextStyle s, double w) =>
        Math.Min(w, (FixedWidth ?? Inner.Natural(c, S(s), Math.Max(0, w - Left - Right))) + Left + Right);

    public override (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force)
    {
        if (Entire && !force) return Height(c, s, w) <= h + Eps ? (this, null) : (null, this);
        if (h - Top - Bottom < -Eps && !force) return (null, this);
        var (head, rest) = Inner.Split(c, S(s), ChildWidth(c, s, w), Math.Max(0, h - Top - Bottom), force);
        if (head is null) return (null, this);
        return rest is null ? (this, null) : (With(head), With(rest));
    }

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        if (Fill is not null) c.G!.DrawRectangle(Ctx.Brush(Fill), x, y, w, h);
        var cw = ChildWidth(c, s, w);
        var cx = x + Left + (Center ? (w - Left - Right - cw) / 2 : 0);
        Inner.Draw(c, S(s), cx, y + Top, cw, Math.Max(0, h - Top - Bottom));
        var (l, t, r, b) = Frame;
        if (l > 0) c.G!.DrawLine(Ctx.Pen(FrameColor, l), x, y, x, y + h);
        if (t > 0) c.G!.DrawLine(Ctx.Pen(FrameColor, t), x, y, x + w, y);
        if (r > 0) c.G!.DrawLine(Ctx.Pen(FrameColor, r), x + w, y, x + w, y + h);
        if (b > 0) c.G!.DrawLine(Ctx.Pen(FrameColor, b), x, y + h, x + w, y + h);
    }
}

/// <summary>Column: items stacked downwards; splits between items or inside the first that does not fit.</summary>
internal sealed class Stack : Node
{
    public List<Node> Items = [];

    public override double Height(Ctx c, TextStyle s, double w) => Items.Sum(i => i.Height(c, s, w));
    public override double Natural(Ctx c, TextStyle s, double w) => Items.Count == 0 ? 0 : Items.Max(i => i.Natural(c, s, w));

    public override (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force)
    {
        var used = 0d;
        var head = new List<Node>();
        for (var i = 0; i < Items.Count; i++)
        {
            var ih = Items[i].Height(c, s, w);
            if (used + ih <= h + Eps)
            {
                head.Add(Items[i]);
                used += ih;
                continue;
            }
            var (a, b) = Items[i].Split(c, s, w, h - used, force && head.Count == 0);
            if (a is not null) head.Add(a);
            if (head.Count == 0) return (null, this);
            var rest = new List<Node>();
            if (b is not null) rest.Add(b);
            rest.AddRange(Items.Skip(i + 1));
            return (new Stack { Items = head }, rest.Count == 0 ? null : new Stack { Items = rest });
        }
        return (this, null);
    }

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        foreach (var item in Items)
        {
            var ih = item.Height(c, s, w);
            item.Draw(c, s, x, y, w, ih);
            y += ih;
        }
    }
}

/// <summary>Row: constant, auto (natural width) and relative items side by side, all drawn at the row height; never split.</summary>
internal sealed class RowNode : Node
{
    public enum Kind { Relative, Constant, Auto }

    public readonly List<(Kind Kind, double Size, Slot Slot)> Items = [];

    private double[] Widths(Ctx c, TextStyle s, double w)
    {
        var widths = Items.Select(i => i.Kind switch
        {
            Kind.Constant => i.Size,
            Kind.Auto => i.Slot.Natural(c, s, w),
            _ => 0,
        }).ToArray();
        var free = Math.Max(0, w - widths.Sum());
        var parts = Items.Where(i => i.Kind == Kind.Relative).Sum(i => i.Size);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == Kind.Relative && parts > 0) widths[i] = free * Items[i].Size / parts;
        return widths;
    }

    public override double Height(Ctx c, TextStyle s, double w)
    {
        var widths = Widths(c, s, w);
        return Items.Select((i, k) => i.Slot.Height(c, s, widths[k])).DefaultIfEmpty(0).Max();
    }

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        var widths = Widths(c, s, w);
        for (var k = 0; k < Items.Count; k++)
        {
            Items[k].Slot.Draw(c, s, x, y, widths[k], h);
            x += widths[k];
        }
    }
}

/// <summary>Table: cells fill rows of Columns.Count; rows stay whole, the header repeats on each page.</summary>
internal sealed class TableNode : Node
{
    public List<(bool Constant, double Size)> Columns = [];
    public List<Slot> Header = [];
    public List<Slot> Cells = [];

    private int N => Math.Max(1, Columns.Count);

    private double[] Widths(double w)
    {
        var widths = Columns.Select(col => col.Constant ? col.Size : 0).ToArray();
        var free = Math.Max(0, w - widths.Sum());
        var parts = Columns.Where(col => !col.Constant).Sum(col => col.Size);
        for (var i = 0; i < Columns.Count; i++)
            if (!Columns[i].Constant && parts > 0) widths[i] = free * Columns[i].Size / parts;
        return Columns.Count == 0 ? [w] : widths;
    }

    private List<List<Slot>> Rows(List<Slot> cells) => cells.Chunk(N).Select(r => r.ToList()).ToList();

    private static double RowHeight(Ctx c, TextStyle s, List<Slot> row, double[] widths) =>
        row.Select((cell, k) => cell.Height(c, s, widths[k])).DefaultIfEmpty(0).Max();

    public override double Height(Ctx c, TextStyle s, double w)
    {
        var widths = Widths(w);
        return Rows(Header).Concat(Rows(Cells)).Sum(r => RowHeight(c, s, r, widths));
    }

    public override (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force)
    {
        var widths = Widths(w);
        var used = Rows(Header).Sum(r => RowHeight(c, s, r, widths));
        var rows = Rows(Cells);
        var fit = 0;
        while (fit < rows.Count && used + RowHeight(c, s, rows[fit], widths) <= h + Eps) used += RowHeight(c, s, rows[fit++], widths);
        if (fit == rows.Count && used <= h + Eps) return (this, null);
        if (fit == 0 && !force) return (null, this);
        fit = Math.Max(fit, 1);
        if (fit >= rows.Count) return (this, null);
        return (new TableNode { Columns = Columns, Header = Header, Cells = Cells.Take(fit * N).ToList() },
                new TableNode { Columns = Columns, Header = Header, Cells = Cells.Skip(fit * N).ToList() });
    }

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        var widths = Widths(w);
        foreach (var row in Rows(Header).Concat(Rows(Cells)))
        {
            var rh = RowHeight(c, s, row, widths);
            var cx = x;
            for (var k = 0; k < row.Count; k++)
            {
                row[k].Draw(c, s, cx, y, widths[k], rh);
                cx += widths[k];
            }
            y += rh;
        }
    }
}

/// <summary>A span of a text; Dynamic ones (page numbers) are worked out for the page they land on.</summary>
internal sealed class TextRun(string? text, Func<Ctx, string>? dynamic)
{
    public TextStyle Style = TextStyle.Default;
    public string Resolve(Ctx c) => dynamic?.Invoke(c) ?? text ?? "";
}

/// <summary>Wrapped text: breaks at spaces and between Japanese characters (with basic kinsoku), splits between lines.</summary>
internal sealed class TextNode : Node
{
    public List<TextRun> Runs = [];
    public TextStyle Style = TextStyle.Default;
    public bool Center;

    private const string NoStart = "、。，．,.)）」』】〕〉》｝]・ー！？!?：；:;ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ々…";
    private const string NoEnd = "(（「『【〔〈《｛[";

    private readonly record struct Glyph(string Text, int Run, TextStyle Style, double Width);
    private readonly record struct Line(int Start, int End, double Width, double Height);

    private List<Glyph> Glyphs(Ctx c, TextStyle s)
    {
        var block = Style.Over(s);
        var list = new List<Glyph>();
        for (var r = 0; r < Runs.Count; r++)
        {
            var style = Runs[r].Style.Over(block);
            var text = Runs[r].Resolve(c).Replace("\r\n", "\n").Replace('\r', '\n').Replace('\t', ' ');
            for (var i = 0; i < text.Length; i++)
            {
                var g = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? text.Substring(i++, 2) : text[i].ToString();
                list.Add(new Glyph(g, r, style, g == "\n" ? 0 : c.Width(g, style)));
            }
        }
        return list;
    }

    private static bool IsCjk(string g) => g[0] >= 0x2E80 || char.IsSurrogate(g[0]);

    private static bool CanBreak(List<Glyph> g, int b)
    {
        string prev = g[b - 1].Text, next = g[b].Text;
        if (next == " " || prev == " ") return true;
        if (NoStart.Contains(next) || NoEnd.Contains(prev)) return false;
        return IsCjk(prev) || IsCjk(next);
    }

    private List<Line> Lines(List<Glyph> g, TextStyle s, double w)
    {
        var lines = new List<Line>();
        var emptyHeight = Style.Over(s).EmSize * Style.Over(s).LineFactor;
        var i = 0;
        while (i < g.Count)
        {
            int start = i, end, next;
            var x = 0d;
            while (true)
            {
                if (i == g.Count) { end = next = i; break; }
                if (g[i].Text == "\n") { end = i; next = i + 1; break; }
                if (x + g[i].Width > w + Eps && i > start)
                {
                    var b = i;
                    while (b > start && !CanBreak(g, b)) b--;
                    if (b == start) b = i;
                    end = next = b;
                    while (next < g.Count && g[next].Text == " ") next++;
                    break;
                }
                x += g[i++].Width;
            }
            var width = 0d;
            var height = start == end ? emptyHeight : 0;
            for (var k = start; k < end; k++)
            {
                width += g[k].Width;
                height = Math.Max(height, g[k].Style.EmSize * g[k].Style.LineFactor);
            }
            lines.Add(new Line(start, end, width, height));
            i = next;
        }
        return lines;
    }

    public override double Height(Ctx c, TextStyle s, double w) => Lines(Glyphs(c, s), s, w).Sum(l => l.Height);

    public override double Natural(Ctx c, TextStyle s, double w) =>
        Math.Min(w, Lines(Glyphs(c, s), s, double.MaxValue / 4).Select(l => l.Width).DefaultIfEmpty(0).Max());

    private TextNode Slice(List<Glyph> g, int from, int to)
    {
        var node = new TextNode { Style = Style, Center = Center };
        for (var k = from; k < to; k++)
        {
            var text = new StringBuilder(g[k].Text);
            while (k + 1 < to && g[k + 1].Run == g[k].Run) text.Append(g[++k].Text);
            node.Runs.Add(new TextRun(text.ToString(), null) { Style = Runs[g[k].Run].Style });
        }
        return node;
    }

    public override (Node? Head, Node? Tail) Split(Ctx c, TextStyle s, double w, double h, bool force)
    {
        var g = Glyphs(c, s);
        var lines = Lines(g, s, w);
        var fit = 0;
        for (var used = 0d; fit < lines.Count && used + lines[fit].Height <= h + Eps; fit++) used += lines[fit].Height;
        if (fit == lines.Count) return (this, null);
        if (fit == 0 && !force) return (null, this);
        fit = Math.Max(fit, 1);
        if (fit == lines.Count) return (this, null);
        return (Slice(g, 0, lines[fit - 1].End), Slice(g, lines[fit].Start, g.Count));
    }

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        var g = Glyphs(c, s);
        foreach (var line in Lines(g, s, w))
        {
            var maxSize = 0d;
            for (var k = line.Start; k < line.End; k++) maxSize = Math.Max(maxSize, g[k].Style.EmSize);
            var baseline = y + line.Height / 2 + 0.38 * maxSize;
            var cx = x + (Center ? (w - line.Width) / 2 : 0);
            for (var k = line.Start; k < line.End;)
            {
                var (run, style) = (g[k].Run, g[k].Style);
                var text = "";
                var width = 0d;
                for (; k < line.End && g[k].Run == run; k++)
                {
                    text += g[k].Text;
                    width += g[k].Width;
                }
                if (text.Trim().Length > 0) c.G!.DrawString(text, c.Font(style), Ctx.Brush(style.Color ?? "#000000"), cx, baseline);
                cx += width;
            }
            y += line.Height;
        }
    }
}

/// <summary>SVG scaled to the given width (viewBox aspect kept). Draws rect, circle, line (with arrow heads) and text; never split.</summary>
internal sealed class SvgNode : Node
{
    private static readonly XNamespace Ns = "http://www.w3.org/2000/svg";
    private readonly XElement? root;
    private readonly double vx, vy, vw = 400, vh = 200;

    public SvgNode(string markup)
    {
        try
        {
            root = XElement.Parse(markup);
            var box = ((string?)root.Attribute("viewBox") ?? "").Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
            if (box.Length == 4) (vx, vy, vw, vh) = (Num(box[0]), Num(box[1]), Num(box[2]), Num(box[3]));
            else (vw, vh) = (Num((string?)root.Attribute("width"), 400), Num((string?)root.Attribute("height"), 200));
            if (vw <= 0 || vh <= 0) (vw, vh) = (400, 200);
        }
        catch (System.Xml.XmlException)
        {
            root = null;
        }
    }

    private static double Num(string? v, double fallback = 0) =>
        double.TryParse((v ?? "").Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : fallback;

    public override double Height(Ctx c, TextStyle s, double w) => w * vh / vw;

    public override void Draw(Ctx c, TextStyle s, double x, double y, double w, double h)
    {
        var g = c.G!;
        var k = w / vw;
        double X(double v) => x + (v - vx) * k;
        double Y(double v) => y + (v - vy) * k;
        if (root is null)
        {
            g.DrawRectangle(Ctx.Pen("#999999", 0.5), x, y, w, Height(c, s, w));
            return;
        }
        foreach (var e in root.Descendants().Where(e => !e.Ancestors().Any(a => a.Name.LocalName == "defs")))
        {
            string? A(string name) => (string?)e.Attribute(name) ?? (string?)e.Ancestors().Select(a => a.Attribute(name)).FirstOrDefault(a => a is not null);
            double N(string name) => Num((string?)e.Attribute(name));
            var fill = A("fill") ?? "#000000";
            var brush = fill == "none" ? null : Ctx.Brush(fill);
            var stroke = A("stroke");
            var pen = stroke is null or "none" ? null : Ctx.Pen(stroke, Num(A("stroke-width"), 1) * k);
            // Only rect, circle, line and text elements are drawn here, and any other element such
            // as path or polygon is skipped. QuestPDF's Svg element renders the markup through
            // Skia's SVG support, which does draw paths.
            switch (e.Name.LocalName)
            {
                case "rect" when N("rx") > 0:
                    g.DrawRoundedRectangle(pen, brush, X(N("x")), Y(N("y")), N("width") * k, N("height") * k, 2 * N("rx") * k, 2 * N("rx") * k);
                    break;
                case "rect":
                    g.DrawRectangle(pen, brush, X(N("x")), Y(N("y")), N("width") * k, N("height") * k);
                    break;
                case "circle":
                    g.DrawEllipse(pen, brush, X(N("cx") - N("r")), Y(N("cy") - N("r")), 2 * N("r") * k, 2 * N("r") * k);
                    break;
                case "line" when pen is not null:
                    double x1 = X(N("x1")), y1 = Y(N("y1")), x2 = X(N("x2")), y2 = Y(N("y2"));
                    g.DrawLine(pen, x1, y1, x2, y2);
                    if (e.Attribute("marker-end") is not null && Math.Abs(x2 - x1) + Math.Abs(y2 - y1) > 0)
                    {
                        var len = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                        double ux = (x2 - x1) / len, uy = (y2 - y1) / len, a = 4 * pen.Width + 2 * k;
                        g.DrawPolygon(Ctx.Brush(stroke!), [new XPoint(x2, y2), new XPoint(x2 - a * ux - a / 2 * uy, y2 - a * uy + a / 2 * ux),
                            new XPoint(x2 - a * ux + a / 2 * uy, y2 - a * uy - a / 2 * ux)], XFillMode.Winding);
                    }
                    break;
                case "text" when brush is not null:
                    var style = TextStyle.Default with
                    {
                        Size = (float)(Num(A("font-size"), 16) * k),
                        Weight = A("font-weight") is "bold" or "700" or "600" ? 700 : 400,
                        Color = fill,
                    };
                    var text = e.Value;
                    var width = c.Width(text, style);
                    var anchor = A("text-anchor");
                    var tx = X(N("x")) - (anchor == "middle" ? width / 2 : anchor == "end" ? width : 0);
                    g.DrawString(text, c.Font(style), brush, tx, Y(N("y")));
                    break;
            }
        }
    }
}
