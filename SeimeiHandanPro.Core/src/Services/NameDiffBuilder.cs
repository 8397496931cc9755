/*
 * Compares two charts grid by grid. Build pairs each grid's strokes and fortune from the before
 * and after charts, classifies the fortune change through Direction, and tallies improvements and
 * worsenings. It then reruns KyokusuAdvisor.Extract on both charts and sorts the warned grids by
 * kind into resolved, new and remaining sets. Direction ranks fortunes from 大吉 5 down to 大凶 1 so
 * that a change can be called better or worse; the charts themselves are never recomputed.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Services;

/// <summary>1 格ぶんの差分行（格・変更前後の画数/運勢・変化の有無）。</summary>
/// <param name="Kind">対象の格（天格・人格・地格・外格・総格）。</param>
/// <param name="BeforeStrokes">変更前の格の画数。</param>
/// <param name="AfterStrokes">変更後の格の画数。</param>
/// <param name="BeforeFortune">変更前の格の運勢。</param>
/// <param name="AfterFortune">変更後の格の運勢。</param>
/// <param name="StrokesChanged">画数が変わったかどうか。</param>
/// <param name="FortuneChanged">運勢が変わったかどうか。</param>
/// <param name="FortuneDirection">運勢の変化の方向（改善・悪化・変化なし）。</param>
public sealed record GridDiffRow(
    GridKind Kind,
    int BeforeStrokes,
    int AfterStrokes,
    Fortune BeforeFortune,
    Fortune AfterFortune,
    bool StrokesChanged,
    bool FortuneChanged,
    string FortuneDirection)
{
    /// <summary>格の日本語表記（天格・人格・地格・外格・総格）。</summary>
    public string KindName => SeimeiCodes.Kanji(Kind);
}

/// <summary>名前比較用の差分結果。変更前・変更後の姓名判断表を格ごとの運勢変化で並べ、
/// 変更点の解説の材料とする。</summary>
/// <param name="Before">変更前の姓名判断表。</param>
/// <param name="After">変更後の姓名判断表。</param>
/// <param name="GridRows">格ごとの差分行。</param>
/// <param name="SansaiChanged">三才配置が変わったかどうか。</param>
/// <param name="InYouChanged">陰陽配置が変わったかどうか。</param>
/// <param name="OverallFortuneChanged">総合運が変わったかどうか。</param>
/// <param name="OverallDirection">総合運の変化方向（改善・悪化・変化なし）。</param>
/// <param name="ResolvedAlerts">変更前は凶で変更後は凶でなくなった格（解決した項目）。</param>
/// <param name="NewAlerts">変更前は凶でなかったが変更後に凶が出る格（新たに出た項目）。</param>
/// <param name="RemainingAlerts">変更前後とも凶の格（残ったもの）。</param>
/// <param name="ImprovedGridCount">運勢が改善した格の数。</param>
/// <param name="WorsenedGridCount">運勢が悪化した格の数。</param>
public sealed record NameDiffResult(
    SeimeiChart Before,
    SeimeiChart After,
    IReadOnlyList<GridDiffRow> GridRows,
    bool SansaiChanged,
    bool InYouChanged,
    bool OverallFortuneChanged,
    string OverallDirection,
    IReadOnlyList<KyokusuAlert> ResolvedAlerts,
    IReadOnlyList<KyokusuAlert> NewAlerts,
    IReadOnlyList<KyokusuAlert> RemainingAlerts,
    int ImprovedGridCount,
    int WorsenedGridCount)
{
    /// <summary>画数が変わった格の数。</summary>
    public int ChangedGridCount => GridRows.Count(r => r.StrokesChanged);
}

/// <summary>2 つの姓名判断表の差分を計算するサービス（読み取り専用）。
/// <para>
/// 格ごとの画数・運勢・三才/陰陽の変化を <see cref="NameDiffResult"/> に集約する。
/// 改善・悪化の判定は運勢の序列（大吉＞吉＞半吉＞凶＞大凶）に基づく
/// 静的ロジックであり、再計算は行わない。
/// </para>
/// </summary>
public static class NameDiffBuilder
{
    /// <summary>変更前・変更後の <see cref="SeimeiChart"/> を比較し、<see cref="NameDiffResult"/> を返す。</summary>
    /// <param name="before">変更前の姓名判断表。null の場合は <see cref="ArgumentNullException"/>。</param>
    /// <param name="after">変更後の姓名判断表。null の場合は <see cref="ArgumentNullException"/>。</param>
    /// <returns>格ごと・三才・陰陽・総合運・凶数の差分をまとめた結果。</returns>
    public static NameDiffResult Build(SeimeiChart before, SeimeiChart after)
    {
        // Both charts are required; either being null throws before any comparison.
        ArgumentNullException.ThrowIfNull(before);
        ArgumentNullException.ThrowIfNull(after);

        // 全格を順に比較する。
        var rows = new List<GridDiffRow>();
        var improved = 0;
        var worsened = 0;

        // Rows follow SeimeiCodes.AllGrids order, which need not match the life-stage order of the
        // alert lists built below.
        foreach (var kind in SeimeiCodes.AllGrids)
        {
            var beforeGrid = before.Grids[kind];
            var afterGrid = after.Grids[kind];

            // Strokes and fortune are compared separately. A grid can change its strokes yet keep
            // its fortune, giving StrokesChanged true with direction 変化なし.
            var strokesChanged = beforeGrid.Strokes != afterGrid.Strokes;
            var fortuneChanged = beforeGrid.Fortune != afterGrid.Fortune;
            // The direction string is the only input to the tallies. 変化なし adds to neither, so
            // ImprovedGridCount plus WorsenedGridCount can be less than the number of rows.
            var direction = Direction(beforeGrid.Fortune, afterGrid.Fortune);

            // Example: 凶 (rank 2) to 吉 (rank 4) is 改善 and counts here; 大吉 (5) to 半吉 (3) is 悪化 and
            // counts below.
            if (direction == "改善")
            {
                improved++;
            }
            if (direction == "悪化")
            {
                worsened++;
            }

            rows.Add(new GridDiffRow(
                Kind: kind,
                BeforeStrokes: beforeGrid.Strokes,
                AfterStrokes: afterGrid.Strokes,
                BeforeFortune: beforeGrid.Fortune,
                AfterFortune: afterGrid.Fortune,
                StrokesChanged: strokesChanged,
                FortuneChanged: fortuneChanged,
                FortuneDirection: direction));
        }

        // 凶数格を変更前後で比較し、解決した／新たに出た／残った に振り分ける。
        var beforeAlerts = KyokusuAdvisor.Extract(before);
        var afterAlerts = KyokusuAdvisor.Extract(after);

        // Matching is by grid kind only, so a grid that stays warned but moves between 凶 and 大凶 is
        // neither resolved nor new.
        var resolved = beforeAlerts
            .Where(x => afterAlerts.All(y => y.Kind != x.Kind))
            .ToList();
        // New alerts carry the after chart's strokes, fortune and advice, since they come from
        // afterAlerts.
        var newAlerts = afterAlerts
            .Where(x => beforeAlerts.All(y => y.Kind != x.Kind))
            .ToList();
        // Remaining is the complement of resolved within beforeAlerts. Its entries keep the before
        // chart's values even when the after chart's strokes or fortune differ.
        var remaining = beforeAlerts
            .Where(x => afterAlerts.Any(y => y.Kind == x.Kind))
            .ToList();

        // Sansai and InYou count as changed when either their pattern or their fortune differs.
        // OverallDirection reuses the same ranking as the grid rows.
        return new NameDiffResult(
            Before: before,
            After: after,
            GridRows: rows,
            SansaiChanged: before.Sansai.Pattern != after.Sansai.Pattern
                          || before.Sansai.Fortune != after.Sansai.Fortune,
            InYouChanged: before.InYou.Pattern != after.InYou.Pattern
                          || before.InYou.Fortune != after.InYou.Fortune,
            OverallFortuneChanged: before.OverallFortune != after.OverallFortune,
            OverallDirection: Direction(before.OverallFortune, after.OverallFortune),
            ResolvedAlerts: resolved,
            NewAlerts: newAlerts,
            RemainingAlerts: remaining,
            ImprovedGridCount: improved,
            WorsenedGridCount: worsened);
    }

    /// <summary>運勢の変化方向を判定する。
    /// <para>序列（大吉＞吉＞半吉＞凶＞大凶）の上下で決まる。</para>
    /// <para><paramref name="before"/> と <paramref name="after"/> が等しいか序列が同じなら
    /// 「変化なし」、序列上で上がるなら「改善」、下がるなら「悪化」を返す。</para>
    /// </summary>
    /// <param name="before">変更前の運勢。</param>
    /// <param name="after">変更後の運勢。</param>
    /// <returns>改善／悪化／変化なし のいずれか。</returns>
    public static string Direction(Fortune before, Fortune after)
    {
        // Identical values return 変化なし straight away, without ranking.
        if (before == after)
        {
            return "変化なし";
        }

        // Unlisted fortune values rank 3, the same as 半吉. A change between such a value and 半吉
        // therefore reports 変化なし even though the row's FortuneChanged is true.
        var beforeRank = FortuneRank(before);
        var afterRank = FortuneRank(after);

        // after の序列が高ければ改善、低ければ悪化、同じなら変化なし。
        return afterRank > beforeRank ? "改善" : afterRank < beforeRank ? "悪化" : "変化なし";
    }

    /// <summary>運勢を序列（大きいほど望ましい）に変換する。
    /// 大吉=5／吉=4／半吉=3／凶=2／大凶=1、それ以外は 3 とする。</summary>
    /// <param name="f">運勢。</param>
    /// <returns>序列（5＝最善 〜 1＝最悪）。</returns>
    private static int FortuneRank(Fortune f) => f switch
    {
        Fortune.大吉 => 5,
        Fortune.吉 => 4,
        Fortune.半吉 => 3,
        Fortune.凶 => 2,
        Fortune.大凶 => 1,
        _ => 3,
    };
}
