/*
 * The five-element relations between the grids that the correlation boards draw: only the two
 * sansai edges, 天格→人格 and 人格→地格, each with its relation and a short label.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Services;

public sealed record GokakuRelationEdge(
    GridKind From,
    GridKind To,
    FiveElement FromElement,
    FiveElement ToElement,
    ElementRelationKind Relation,
    string Label);

/// <summary>五格の相関（三才の相生相剋関係のみ）を判定する。</summary>
public static class GokakuCorrelationAdvisor
{
    public static IReadOnlyList<GokakuRelationEdge> SansaiEdges(SeimeiChart chart)
    {
        ArgumentNullException.ThrowIfNull(chart);
        return
        [
            Edge(chart.Grids.Heaven, chart.Grids.Person),
            Edge(chart.Grids.Person, chart.Grids.Earth),
        ];
    }

    private static GokakuRelationEdge Edge(GridValue from, GridValue to)
    {
        var (relation, label) = from.Element == to.Element
            ? (ElementRelationKind.Same, "比和")
            : from.Element.Generates(to.Element) || to.Element.Generates(from.Element)
                ? (ElementRelationKind.Generates, "相生")
                : (ElementRelationKind.Overcomes, "相剋");
        return new GokakuRelationEdge(from.Kind, to.Kind, from.Element, to.Element, relation, label);
    }
}
