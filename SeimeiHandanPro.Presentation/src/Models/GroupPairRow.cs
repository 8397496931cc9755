/*
 * Immutable row pairing two names with their compatibility score and label.
 */
namespace SeimeiHandanPro.Presentation.Models;

public sealed record GroupPairRow(string NameA, string NameB, int Score, string Label);
