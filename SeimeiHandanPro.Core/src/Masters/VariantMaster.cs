/*
 * Holds a fixed table of groups that link new, old and variant forms of a character, and a reverse
 * index that lets any member reach its whole group. Candidates returns the other members of that
 * group in table order, and HasCandidates only tests membership. _groups must stay declared above
 * _index, because static initializers run in textual order and BuildIndex reads _groups.
 */
namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 旧字体・新字体および異体の対応辞書。
///
/// 使い方：
///   1. 入力文字列に対して候補を出すために利用（判定エンジンには入れない）
///   2. 旧字体・新字体・別字形の照合表として UI で閲覧・選択させる
/// </summary>
public static class VariantMaster
{
    /// <summary>グループの成員（字形と注記）</summary>
    public sealed record Member(string Glyph, string Note);

    /// <summary>対応関係グループ — 例：辺 → 邊，邉 / 斎 → 齋 / 髙 → 高 など</summary>
    private static readonly IReadOnlyList<IReadOnlyList<Member>> _groups =
    [
        [new Member("辺", "新字"), new Member("邊", "正字（本字）"), new Member("邉", "異体字")],
        [new Member("斎", "新字"), new Member("齋", "旧字"), new Member("齊", "別系統「齊」＝要監修")],
        [new Member("崎", "新字"), new Member("﨑", "立つ崎（俗字）"), new Member("嵜", "異体字")],
        [new Member("高", "新字"), new Member("髙", "はしご高（俗字）")],
        [new Member("沢", "新字"), new Member("澤", "正字")],
        [new Member("瀬", "新字"), new Member("瀨", "旧字")],
        [new Member("曽", "新字"), new Member("曾", "旧字")],
        [new Member("浜", "新字"), new Member("濱", "旧字")],
        [new Member("桜", "新字"), new Member("櫻", "旧字")],
        [new Member("広", "新字"), new Member("廣", "旧字")],
        [new Member("国", "新字"), new Member("國", "旧字")],
        [new Member("黒", "新字"), new Member("黑", "旧字")],
        [new Member("真", "新字"), new Member("眞", "旧字")],
        [new Member("恵", "新字"), new Member("惠", "旧字")],
        [new Member("徳", "新字"), new Member("德", "旧字")],
        [new Member("竜", "新字"), new Member("龍", "旧字")],
        [new Member("亀", "新字"), new Member("龜", "旧字")],
        [new Member("巌", "新字"), new Member("巖", "旧字")],
    ];

    /// <summary>各成員の逆引き索引（どの字を指定しても所属グループの全形が出る）</summary>
    private static readonly Dictionary<string, IReadOnlyList<Member>> _index = BuildIndex();

    /// <summary>
    /// 指定した字と異体関係にある字のリストを返す。
    /// 候補はグループ内の登録順で並ぶ。
    /// </summary>
    public static IReadOnlyList<Member> Candidates(string glyph) =>
        _index.TryGetValue(glyph, out var members)
            ? members.Where(m => m.Glyph != glyph).ToArray()
            : [];

    /// <summary>指定した字が所属グループをもつか（空なら照合候補を出せない）</summary>
    public static bool HasCandidates(string glyph) => _index.ContainsKey(glyph);

    /// <summary>
    /// Every glyph maps to the shared list of its group, not to a copy, so looking up 邊 yields the
    /// 辺 group and Candidates("邊") returns 辺 and 邉.
    /// </summary>
    private static Dictionary<string, IReadOnlyList<Member>> BuildIndex()
    {
        var dict = new Dictionary<string, IReadOnlyList<Member>>();
        // If a glyph were listed in two groups, the later group would replace the earlier one in
        // the index.
        foreach (var group in _groups)
            foreach (var m in group)
                dict[m.Glyph] = group;
        return dict;
    }
}
