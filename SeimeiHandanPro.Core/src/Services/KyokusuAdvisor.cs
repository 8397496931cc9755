/*
 * Turns a chart into a list of warnings. Extract walks the life stages in order, keeps each grid
 * whose fortune is 凶 or 大凶, and attaches advice text chosen by grid kind. HasKyokusu and Summarize
 * each call Extract again rather than sharing one result, and Summarize names the flagged grids in
 * a single sentence.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// 凶数格（Fortune.凶 / 大凶）をリストアップする助言サービス。
/// 凶数は不幸の固定宣言ではなく「丁寧さを要する目安」である。
/// 通称補正を一般的な対処として紹介する。
/// </summary>
public static class KyokusuAdvisor
{
    /// <summary>
    /// 凶または大凶が出る格を返す。
    /// 戻り値は <see cref="LifeStageMaster.InLifeOrder"/> の順。
    /// </summary>
    public static IReadOnlyList<KyokusuAlert> Extract(SeimeiChart chart)
    {
        // A null chart throws here, before any list is built.
        ArgumentNullException.ThrowIfNull(chart);

        var result = new List<KyokusuAlert>();
        // Stage order decides output order, and each stage adds at most one alert.
        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            var gv = chart.Grids[stage.Kind];
            // Only these two fortunes count. 半吉 and any other value pass silently, so a chart made
            // only of 半吉 grids yields an empty list.
            if (gv.Fortune is Fortune.凶 or Fortune.大凶)
            {
                result.Add(new KyokusuAlert(
                    Kind: stage.Kind,
                    StageName: stage.StageName,
                    Strokes: gv.Strokes,
                    LookupNumber: gv.LookupNumber,
                    Fortune: gv.Fortune,
                    Advice: AdviceFor(stage.Kind, gv.Fortune)));
            }
        }
        return result;
    }

    /// <summary>凶数が 1 つでもあれば true。</summary>
    public static bool HasKyokusu(SeimeiChart chart) => Extract(chart).Count > 0;

    /// <summary>
    /// The text is picked by grid kind alone. Fortune matters only for Person, where 大凶 appends an
    /// extra sentence, so every other kind reads the same for 凶 and 大凶.
    /// </summary>
    private static string AdviceFor(GridKind kind, Fortune fortune)
    {
        // 通称補正を一般的な対処として紹介する（誇大断定を避け、
        // 「整えることが運の助けになる」程度の表現に留める）。
        // 人格が大凶のときは励ましを足す（断定せず、暮らし方の目安として）。
        var isDaikyo = fortune == Fortune.大凶;
        // Kinds outside the five listed fall through to the generic default text.
        return kind switch
        {
            GridKind.Person => "人格（主運）に注意したい数があります。日常で多く使う通称・芸名・屋号・ペンネームを吉数になる字数・画数で整えると、実生活で名のる名前の運を補えるとされます。命名サポートで吉数になる呼び名の候補を試してみてください"
                + (isDaikyo ? "（大凶寄りのため、まずは無理を抱え込まず人に頼る習慣を持つことが支えになります）" : ""),
            GridKind.Earth => "地格（初年運）に注意したい数があります。幼少期から青年期の環境・健康・生活リズムを大切にし、本人のペースを尊重した育ちの環境を整えることが、基礎運を支える助けになるとされます",
            GridKind.Outer => "外格（助運・社会運）に注意したい数があります。広く浅い付き合いを無理に広げるより、信頼できる少数と縁を深めるほうが対人運を整えやすいとされます。通称・屋号の見直しも一案です",
            GridKind.Total => "総格（晩年運）に注意したい数があります。中年以降に向けて、健康・蓄え・人間関係の足元を早めに固めておくと、人生後半の総合運を整えやすいとされます。屋号・通称を吉数で持つ補正も検討できます",
            GridKind.Heaven => "天格（祖運・姓由来）に注意したい数がありますが、天格は単独で吉凶を強く左右しにくい格です。人格・総格と合わせた全体の傾向として穏やかに読んでください",
            _ => "注意したい数があります。流派により評価が分かれる項目もあるため、傾向の目安としてお読みください",
        };
    }

    /// <summary>
    /// 一文要約。例: 「人格（主運）・総格（晩年運） に注意したい数があります。凶数は不幸の決めつけではなく、
    /// 丁寧に手をかける目印です。…」
    /// </summary>
    public static string Summarize(SeimeiChart chart)
    {
        var alerts = Extract(chart);
        if (alerts.Count == 0)
        {
            return "五格に凶数は見当たりません。大きな注意点のない、扱いやすい配置です。";
        }
        // Each flagged grid becomes its kanji name plus its stage name in full-width parentheses,
        // joined by ・ in Extract's life-stage order, e.g. 人格（主運）・総格（晩年運）.
        var names = string.Join("・", alerts.Select(a => a.KindName + "（" + a.StageName + "）"));
        return $"{names} に注意したい数があります。凶数は不幸の決めつけではなく、丁寧に手をかける目印です。通称・芸名・屋号を吉数で整える補正や、命名サポートでの呼び名の検討が一般的な対処とされています。";
    }
}
