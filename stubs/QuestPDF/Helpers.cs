// Stand-in for QuestPDF, written from the project's callers, drawing with PDFsharp 6.2.4.
namespace QuestPDF.Helpers;

/// <summary>Named colours, as the "#RRGGBB" strings every colour parameter takes.</summary>
public static class Colors
{
    public const string White = "#FFFFFF";
}
