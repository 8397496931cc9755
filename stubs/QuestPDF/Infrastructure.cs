// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
// Infrastructure types: the container slots the fluent calls fill, the text style that cascades
// down the tree, and the settings of GenerateImages.
namespace QuestPDF.Infrastructure;

/// <summary>A slot of the document tree that takes exactly one element.</summary>
public interface IContainer;

/// <summary>The document being built; pages are added to it with Page(...).</summary>
public interface IDocumentContainer;

/// <summary>Text settings passed down the tree; unset values come from the parent (12 pt, black, regular, 1.2 lines).</summary>
public sealed record TextStyle
{
    internal static readonly TextStyle Default = new();
    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal int? Weight { get; init; }
    internal float? Height { get; init; }

    /// <summary>This style's settings over those of <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Weight = Weight ?? parent.Weight,
        Height = Height ?? parent.Height,
    };

    internal double EmSize => Size ?? 12;
    internal int FontWeight => Weight ?? 400;
    internal double LineFactor => Height ?? 1.2;
}

public enum ImageFormat { Png }

public enum ImageCompressionQuality { High }

public sealed class ImageGenerationSettings
{
    public ImageFormat ImageFormat { get; init; } = ImageFormat.Png;
    public ImageCompressionQuality ImageCompressionQuality { get; init; } = ImageCompressionQuality.High;
    /// <summary>Pixels per inch of the rendered pages.</summary>
    public int RasterDpi { get; init; } = 144;
}
