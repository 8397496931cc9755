/*
 * Immutable UI rows for the life-stage fortune calendar, the unlucky stroke-count alerts and the
 * per-character stroke breakdowns of business names.
 */
namespace SeimeiHandanPro.Presentation.Models;

/// <summary>行運カレンダー用の人生ステージ 1 件ぶんの UI 行モデル。</summary>
public sealed record LifeStageRow(
    string StageName,
    string AgeBand,
    string KindName,
    int Strokes,
    string Fortune,
    string Story);

/// <summary>凶数アラート 1 件ぶんの UI 行モデル。</summary>
public sealed record KyokusuAlertRow(
    string KindName,
    string StageName,
    int Strokes,
    int LookupNumber,
    string Fortune,
    bool IsSevere,
    string Advice);

/// <summary>
/// One row per glyph, holding its stroke count together with source text and breakdown text.
/// </summary>
public sealed record BusinessCharRow(
    string Glyph,
    int Strokes,
    string Source,
    string Breakdown);
