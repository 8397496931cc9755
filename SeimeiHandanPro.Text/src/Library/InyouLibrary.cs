/*
 * Builds twenty deep readings, once, by crossing the four yin-yang layout classes of
 * ProfessionalReadingTextGenerator.ClassifyInYouPattern with five viewpoints and joining fixed
 * sentences. Keys are the class and the viewpoint joined by a hyphen, such as "split-work", the
 * form the generator and the lifetime report build. The seed arrays stay above All because static
 * fields are set in the order they appear.
 */
namespace SeimeiHandanPro.Text.Library;

/// <summary>陰陽配置の深読みライブラリ（4配置 × 5観点）。</summary>
public static class InyouLibrary
{
    private sealed record PatternSeed(string Key, string Label, string Trait, string Advice);
    private sealed record ViewSeed(string Key, string Label, string Place, string Closing);

    /// <summary>ClassifyInYouPattern の4分類。</summary>
    private static readonly PatternSeed[] Patterns =
    {
        new("yang-heavy", "全陽", "勢いと行動力に富む一方、押しの強さが出やすい", "意識して休む時間をつくり、緩急をつけると気の巡りが整います"),
        new("yin-heavy", "全陰", "落ち着きと粘りがある一方、内にこもりやすい", "ときには自分から一歩踏み出すと、気の巡りが外へ開きます"),
        new("alternating", "陰陽交互", "気持ちの切り替えが上手で、攻めと守りのバランスが取れた", "切り替えの良さに、ひとつのことを続ける粘りを添えると安定します"),
        new("split", "陰陽二分", "前半と後半で気の向きが分かれ、場面によって表情が変わる", "前半と後半の持ち味を場面で使い分けると、両方の良さが活きます"),
    };

    /// <summary>性格/仕事/対人/家庭/人生の流れの5観点。</summary>
    private static readonly ViewSeed[] Views =
    {
        new("personality", "性格", "ふだんの気質", "自分の判断軸として"),
        new("work", "仕事", "仕事の進め方", "役割選びの目安として"),
        new("social", "対人", "人付き合いの距離感", "人との距離の取り方の目安として"),
        new("family", "家庭", "家庭での過ごし方", "暮らしのリズムの目安として"),
        new("growth", "人生の流れ", "人生の節目ごとの歩み方", "長い目で見た指針として"),
    };

    /// <summary>4配置 × 5観点 = 20件。</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>20件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー（"{配置}-{観点}"）で深読みエントリーを引く。</summary>
    public static PremiumReadingEntry? Find(string key) => All.FirstOrDefault(e => e.Key == key);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var p in Patterns)
        {
            foreach (var v in Views)
            {
                var head = $"陰陽配置「{p.Label}」（{v.Label}）";
                var body = $"{head}は、{p.Trait}並びです。" +
                           $"{head}は、{v.Place}にこの色が出やすいとされます。" +
                           $"{p.Advice}。" +
                           $"{head}を、{v.Closing}お役立てください。";
                list.Add(new PremiumReadingEntry("陰陽配置深読み", $"{p.Key}-{v.Key}", $"陰陽配置「{p.Label}」の深読み（{v.Label}）", body));
            }
        }
        return list;
    }
}
