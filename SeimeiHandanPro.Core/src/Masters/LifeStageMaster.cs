/*
 * Keeps five fixed life-stage entries, one per GridKind, and serves them by kind through a
 * dictionary built from the array at type initialization, or as the array itself in life order.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 5運（祖運・初年運・主運・助運・社会運・晩年運）の人生ステージマスタ。
/// 格→段階の対応は GridKind を用いる。本クラスはその上に
/// 「祖運＝家系・生家」「晩年＝中年以降を含む」といった人生ステージの意味情報と年齢帯を載せる。
/// 年齢帯は入門的な一般目安であり、個別の鑑定時期を断定するものではない。
/// </summary>
public static class LifeStageMaster
{
    public sealed record LifeStageEntry(GridKind Kind, string StageName, string AgeBand, string Role, int Order);

    /// <summary>人生の順（幼少→晩年）。表示順の正本。</summary>
    private static readonly LifeStageEntry[] _entries =
    [
        new(GridKind.Heaven, "祖運", "家系・生家", "姓から受け継ぐ家系・先祖の土台。単独では吉凶を強く左右せず、人格・総格と合わせて読む時期", 0),
        new(GridKind.Earth, "初年運", "幼少〜25歳前後", "生まれてから青年期までの運。育ち・学び・家庭の基礎が形づくられる時期", 1),
        new(GridKind.Person, "主運", "一生の中心（特に中年期）", "性格・才能・人生の中心となる主運。その人らしさが最も強く働く核の時期", 2),
        new(GridKind.Outer, "助運・社会運", "対人・中年期の環境", "家庭・対人・社会での縁や周囲の環境を映す助けの運。人格を外側から支える時期", 3),
        new(GridKind.Total, "晩年運", "中年以降〜晩年", "人生全体の総合運。とくに中年以降から晩年にかけての到達点・総決算を示す時期", 4),
    ];

    /// <summary>
    /// Must stay below _entries because static initializers run in textual order; ToDictionary also
    /// throws if two entries share a Kind.
    /// </summary>
    private static readonly Dictionary<GridKind, LifeStageEntry> _byKind =
        _entries.ToDictionary(e => e.Kind);

    /// <summary>
    /// Throws KeyNotFoundException for a GridKind with no entry.
    /// </summary>
    public static LifeStageEntry For(GridKind kind) => _byKind[kind];

    public static IReadOnlyList<LifeStageEntry> InLifeOrder => _entries;
}
