/*
 * Classifies how two Person-grid elements relate, from the first person's side, and serves one
 * compatibility reading per relation class. ClassifyRelation leaves the generating and overcoming
 * rules to SeimeiCodes and names the class; the generator adds "-general" and calls Find. The
 * entries are built once from a seed per class and fixed sentences.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Text.Library;

/// <summary>人格の五行関係による相性の深読みライブラリ（5関係）。</summary>
public static class NameCompatLibrary
{
    private sealed record RelationSeed(string Key, string Label, string Flow, string Advice);

    /// <summary>比和・相生（二方向）・相剋（二方向）。</summary>
    private static readonly RelationSeed[] Relations =
    {
        new("same", "比和", "同じ五行が重なり、価値観や歩調が似やすい", "似ているからこそ役割を分け、互いの領分を尊重すると長続きします"),
        new("feeds", "相生・育てる", "先の方の人格の気が、後の方の人格を生み育てる、流れの良い", "支える側が無理を重ねないよう、受け取る側が感謝を言葉で返すと巡りが続きます"),
        new("fed", "相生・支えられる", "後の方の人格の気が、先の方の人格を後ろから支える、後ろ盾のある", "支えを当たり前にせず、ときには自分から相手を労うと関係が深まります"),
        new("overcomes", "相剋・抑える", "先の方の人格の気が、後の方の人格を抑えやすい、摩擦の出やすい", "主導しやすい側が相手の意見を先に聞くと、刺激し合い高め合う関係に変わります"),
        new("overcome", "相剋・抑えられる", "後の方の人格の気が、先の方の人格を抑えやすい、負荷のかかりやすい", "遠慮をため込まず、本音を穏やかに伝える習慣が関係の負荷を和らげます"),
    };

    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>5件の深読みエントリー。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー（"{関係}-general"）で深読みエントリーを引く。</summary>
    public static PremiumReadingEntry? Find(string key) => All.FirstOrDefault(e => e.Key == key);

    /// <summary>a（先の方）から見た b（後の方）との五行関係の分類名。</summary>
    public static string ClassifyRelation(FiveElement a, FiveElement b)
    {
        if (a == b) return "same";
        if (SeimeiCodes.Generates(a, b)) return "feeds";
        if (SeimeiCodes.Generates(b, a)) return "fed";
        if (SeimeiCodes.Overcomes(a, b)) return "overcomes";
        // Two different elements either generate or overcome one another in one direction, so the
        // pair left here is b overcoming a.
        return "overcome";
    }

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var r in Relations)
        {
            var body = $"人格の五行が{r.Label}の関係にあるお二人は、{r.Flow}組み合わせです。" +
                       $"{r.Advice}。" +
                       "相性は関係の優劣ではなく、お互いの持ち味の噛み合わせを映す目安としてお読みください。";
            list.Add(new PremiumReadingEntry("相性深読み", $"{r.Key}-general", $"人格の相性「{r.Label}」の深読み", body));
        }
        return list;
    }
}
