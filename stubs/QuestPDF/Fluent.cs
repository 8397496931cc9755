// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
// The fluent API: each call puts a node into the tree of QuestPDF.Layout; Render.cs lays it out on pages.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

/// <summary>A document of A4 pages built by <see cref="Create"/>.</summary>
public sealed class Document : IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = [];

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    public void GeneratePdf(string filePath) => File.WriteAllBytes(filePath, Renderer.Pdf(this));

    /// <summary>One image per page of the PDF that GeneratePdf writes.</summary>
    public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings) => Renderer.Images(Renderer.Pdf(this), settings);
}

public static class DocumentExtensions
{
    /// <summary>Adds a page set: its content flows onto as many A4 pages as it needs.</summary>
    public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)container).Pages.Add(page);
        return container;
    }
}

public sealed class PageDescriptor
{
    internal readonly Slot ContentSlot = new(), HeaderSlot = new(), FooterSlot = new();
    internal double MarginSize;
    internal string? Paper;
    internal TextStyle Style = TextStyle.Default;

    public IContainer Content() => ContentSlot;

    /// <summary>Drawn at the top of every page of this page set.</summary>
    public IContainer Header() => HeaderSlot;

    /// <summary>Drawn at the foot of every page of this page set.</summary>
    public IContainer Footer() => FooterSlot;

    /// <summary>Blank space on all four sides of the page, in points.</summary>
    public void Margin(float value) => MarginSize = value;

    /// <summary>Fills the whole page before anything is drawn on it.</summary>
    public void PageColor(string color) => Paper = color;

    /// <summary>Text style every text of the page starts from.</summary>
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);
}

public sealed class ColumnDescriptor
{
    private readonly Stack node;
    internal ColumnDescriptor(Stack node) => this.node = node;

    public IContainer Item()
    {
        var slot = new Slot();
        node.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    private readonly RowNode node;
    internal RowDescriptor(RowNode node) => this.node = node;

    private IContainer Add(RowNode.Kind kind, double size)
    {
        var slot = new Slot();
        node.Items.Add((kind, size, slot));
        return slot;
    }

    public IContainer RelativeItem(float size = 1) => Add(RowNode.Kind.Relative, size);
    public IContainer ConstantItem(float size) => Add(RowNode.Kind.Constant, size);
    public IContainer AutoItem() => Add(RowNode.Kind.Auto, 0);
}

public sealed class TableDescriptor
{
    private readonly TableNode node;
    internal TableDescriptor(TableNode node) => this.node = node;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(node));

    /// <summary>Header cells, repeated at the top of every page the table runs onto.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(node.Header));

    /// <summary>The next cell; cells fill the rows left to right.</summary>
    public IContainer Cell() => TableCellDescriptor.Add(node.Cells);
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableNode node;
    internal TableColumnsDefinitionDescriptor(TableNode node) => this.node = node;

    public void ConstantColumn(float width) => node.Columns.Add((true, width));
    public void RelativeColumn(float size = 1) => node.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<Slot> cells;
    internal TableCellDescriptor(List<Slot> cells) => this.cells = cells;

    public IContainer Cell() => Add(cells);

    internal static IContainer Add(List<Slot> cells)
    {
        var slot = new Slot();
        cells.Add(slot);
        return slot;
    }
}

/// <summary>Settings of a whole text block.</summary>
public sealed class TextBlockDescriptor
{
    private readonly TextNode node;
    internal TextBlockDescriptor(TextNode node) => this.node = node;

    private TextBlockDescriptor Set(Func<TextStyle, TextStyle> change)
    {
        node.Style = change(node.Style);
        return this;
    }

    public TextBlockDescriptor FontSize(float size) => Set(s => s with { Size = size });
    public TextBlockDescriptor FontColor(string color) => Set(s => s with { Color = color });
    public TextBlockDescriptor SemiBold() => Set(s => s with { Weight = 600 });
    public TextBlockDescriptor Bold() => Set(s => s with { Weight = 700 });
    /// <summary>Line advance as a multiple of the font size.</summary>
    public TextBlockDescriptor LineHeight(float? factor) => Set(s => s with { Height = factor });

    public TextBlockDescriptor AlignCenter()
    {
        node.Center = true;
        return this;
    }
}

/// <summary>A text made of spans, some of which may be page numbers.</summary>
public sealed class TextDescriptor
{
    private readonly TextNode node;
    internal TextDescriptor(TextNode node) => this.node = node;

    private TextSpanDescriptor Add(TextRun run)
    {
        node.Runs.Add(run);
        return new TextSpanDescriptor(run);
    }

    public TextSpanDescriptor Span(string? text) => Add(new TextRun(text ?? "", null));
    public TextSpanDescriptor CurrentPageNumber() => Add(new TextRun(null, c => c.Page.ToString()));
    public TextSpanDescriptor TotalPages() => Add(new TextRun(null, c => c.Total.ToString()));
}

public sealed class TextSpanDescriptor
{
    private readonly TextRun run;
    internal TextSpanDescriptor(TextRun run) => this.run = run;

    private TextSpanDescriptor Set(Func<TextStyle, TextStyle> change)
    {
        run.Style = change(run.Style);
        return this;
    }

    public TextSpanDescriptor FontSize(float size) => Set(s => s with { Size = size });
    public TextSpanDescriptor FontColor(string color) => Set(s => s with { Color = color });
    public TextSpanDescriptor SemiBold() => Set(s => s with { Weight = 600 });
    public TextSpanDescriptor Bold() => Set(s => s with { Weight = 700 });
}

public static class TextStyleExtensions
{
    public static TextStyle LineHeight(this TextStyle style, float? factor) => style with { Height = factor };
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
    public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
}

/// <summary>
/// Calls on a slot. Decorations (padding, background, border, width, alignment, ShowEntire, text style) wrap
/// what follows them, outer first, and return the inner slot; Column, Row, Table, Text and Svg fill the slot.
/// </summary>
public static class ContainerExtensions
{
    private static T Fill<T>(IContainer container, T node) where T : Node
    {
        ((Slot)container).Child = node;
        return node;
    }

    private static IContainer Wrap(IContainer container, Box box) => Fill(container, box).Inner;

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(Fill(container, new Stack())));

    /// <summary>Items side by side; the row stays whole on one page.</summary>
    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(Fill(container, new RowNode())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(Fill(container, new TableNode())));

    /// <summary>Plain text; "\n" starts a new line and long text splits between lines across pages.</summary>
    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var node = Fill(container, new TextNode());
        node.Runs.Add(new TextRun(text ?? "", null));
        return new TextBlockDescriptor(node);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content) =>
        content(new TextDescriptor(Fill(container, new TextNode())));

    /// <summary>An SVG picture scaled to the available width; only rect, circle, line and text are drawn.</summary>
    public static void Svg(this IContainer container, string svg) => Fill(container, new SvgNode(svg));

    public static IContainer Padding(this IContainer container, float value) =>
        Wrap(container, new Box { Left = value, Top = value, Right = value, Bottom = value });

    public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, new Box { Top = value });

    /// <summary>Fills the whole area the element is given (in tables and rows, the full row height).</summary>
    public static IContainer Background(this IContainer container, string color) => Wrap(container, new Box { Fill = color });

    public static IContainer Border(this IContainer container, float width) => Wrap(container, new Box { Frame = (width, width, width, width) });

    public static IContainer BorderBottom(this IContainer container, float width) => Wrap(container, new Box { Frame = (0, 0, 0, width) });

    /// <summary>Colour of the border set just before.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (((Slot)container).Owner is { } box) box.FrameColor = color;
        return container;
    }

    /// <summary>Centres the content horizontally at its natural width.</summary>
    public static IContainer AlignCenter(this IContainer container) => Wrap(container, new Box { Center = true });

    public static IContainer Width(this IContainer container, float width) => Wrap(container, new Box { FixedWidth = width });

    /// <summary>Moves the content to the next page whole rather than splitting it (split only when taller than a page).</summary>
    public static IContainer ShowEntire(this IContainer container) => Wrap(container, new Box { Entire = true });

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) =>
        Wrap(container, new Box { Style = style });

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
}
