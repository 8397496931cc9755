/*
 * Immutable record holding one dated card's number, grade label, meaning and summary.
 */
using System;

namespace SeimeiHandanPro.Text;

public sealed record SnsSuriIntroductionCard(DateOnly Date, int Number, string FortuneLabel, string Meaning, string Overview);
