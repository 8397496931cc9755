/*
 * Immutable rows for the monthly revenue table and the batch reading results.
 */
namespace SeimeiHandanPro.Presentation.Models;

public sealed record MonthlyRevenueRow(string Month, int Count, long Revenue);

/// <summary>
/// Every result field is plain text, and each row has its own error field.
/// </summary>
public sealed record BatchReadingRow(
    string DisplayName,
    string Person,
    string Total,
    string Overall,
    string Error);
