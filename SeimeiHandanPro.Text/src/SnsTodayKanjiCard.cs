/*
 * Immutable record of one day's card: date, number, label, meaning, summary.
 */
using System;

namespace SeimeiHandanPro.Text;

public sealed record SnsTodayKanjiCard(DateOnly Date, int Number, string FortuneLabel, string Meaning, string Overview);
