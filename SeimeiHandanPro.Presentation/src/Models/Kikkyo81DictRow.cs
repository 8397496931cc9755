namespace SeimeiHandanPro.Presentation.Models;

/// <summary>81数理事典の 1 行。</summary>
public sealed record Kikkyo81DictRow(
    int Number,
    string FortuneLabel,
    string Meaning,
    string Overview,
    string Personality,
    string Family,
    string Career,
    string Caution,
    string Note);
