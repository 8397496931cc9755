/*
 * Builds a compatibility reading for two name charts as one plain-text report. Generate checks its
 * three inputs and picks the names to show, then calls the section writers in a fixed order. Each
 * writer appends a heading and its paragraphs to one shared StringBuilder, so the call order is
 * the order of the report. The scores come ready-made from the compatibility result, and the
 * writers only format them, with GradeOf turning each score into a grade label. An optional
 * premium passage follows the person and total section.
 */
using System.Text;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Text;

/// <summary>
/// 相性鑑定の解説文を生成する。個人の単票（<see cref="ProfessionalReadingTextGenerator"/>）とは別系統で、
/// 五格相性スコア（<see cref="SeimeiCompatibilityResult"/>）と三才配置スコアを軸に組み立てる。
/// </summary>
public sealed class CompatibilityReadingTextGenerator : ICompatibilityReadingTextGenerator
{
    public string Generate(
        SeimeiChart chartA,
        SeimeiChart chartB,
        SeimeiCompatibilityResult result)
    {
        // All three arguments are dereferenced by every section writer, so they are rejected up
        // front rather than failing partway through a half-built report.
        ArgumentNullException.ThrowIfNull(chartA);
        ArgumentNullException.ThrowIfNull(chartB);
        ArgumentNullException.ThrowIfNull(result);

        var sb = new StringBuilder();
        // A null, empty or whitespace-only display name falls back to a fixed placeholder, so the
        // 様 suffix never follows a blank name.
        var nameA = string.IsNullOrWhiteSpace(chartA.DisplayName) ? "お相手A" : chartA.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.DisplayName) ? "お相手B" : chartB.DisplayName;

        // The sections run in report order. Each one except the disclaimer ends with a blank line,
        // so reordering these calls moves whole sections together with their spacing.
        AppendOverview(sb, chartA, chartB, nameA, nameB, result);
        AppendPersonAndTotal(sb, chartA, chartB, nameA, nameB, result);
        AppendOtherGrids(sb, chartA, chartB, nameA, nameB, result);
        AppendSansai(sb, chartA, chartB, nameA, nameB, result);
        AppendLoveMarriage(sb, chartA, chartB, nameA, nameB, result);
        AppendAdvice(sb, nameA, nameB, result);
        AppendDisclaimer(sb, chartA, chartB);

        // The last AppendLine leaves a trailing line break, and TrimEnd strips it, along with any
        // other trailing whitespace.
        return sb.ToString().TrimEnd();
    }

    private static void AppendOverview(
        StringBuilder sb,
        SeimeiChart a,
        SeimeiChart b,
        string nameA,
        string nameB,
        SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【総合所見（相性）】");
        // The summary is written exactly as the result supplies it, with nothing added around it.
        sb.AppendLine(r.Summary);
        sb.AppendLine(
            $"{nameA}様（人格{a.Grids.Person.Strokes}画・総格{a.Grids.Total.Strokes}画）と" +
            $"{nameB}様（人格{b.Grids.Person.Strokes}画・総格{b.Grids.Total.Strokes}画）のお名前を、" +
            "熊崎式・五格法で読み解きます。五格（天格・人格・地格・外格・総格）それぞれの五行相性と、" +
            "三才配置（天格・人格・地格の連関）が示す土台の安定度から、お二人の関係の傾向をお伝えします。");
        AppendBlank(sb);
    }

    private static void AppendPersonAndTotal(
        StringBuilder sb,
        SeimeiChart a,
        SeimeiChart b,
        string nameA,
        string nameB,
        SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【人格・総格の相性】");
        sb.AppendLine(
            $"性格の核となる人格は、{nameA}様が{a.Grids.Person.Strokes}画（{SeimeiCodes.Kanji(a.Grids.Person.Element)}）、" +
            $"{nameB}様が{b.Grids.Person.Strokes}画（{SeimeiCodes.Kanji(b.Grids.Person.Element)}）です。" +
            $"{ReadingMaster.Relation(a.Grids.Person.Element, b.Grids.Person.Element)}にあたり、" +
            $"人格の相性はおよそ{r.PersonScore}点（{GradeOf(r.PersonScore)}）です。人格は五格のうち最も重視され、" +
            "お二人の性格・価値観の噛み合わせを最も強く映します。");
        sb.AppendLine(
            $"人生全体の運を示す総格は、{nameA}様が{a.Grids.Total.Strokes}画（{ReadingMaster.FortuneLabel(a.Grids.Total.Fortune)}）、" +
            $"{nameB}様が{b.Grids.Total.Strokes}画（{ReadingMaster.FortuneLabel(b.Grids.Total.Fortune)}）です。" +
            $"{ReadingMaster.Relation(a.Grids.Total.Element, b.Grids.Total.Element)}にあたり、" +
            $"総格の相性はおよそ{r.TotalScore}点（{GradeOf(r.TotalScore)}）です。");
        AppendBlank(sb);
        // The premium passage is added only when the library is enabled and a passage exists for
        // the key. Otherwise the section ends after the single blank line above, with no empty
        // heading.
        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The lookup key is the relation class of the two person-grid elements followed by
            // "-general". Passing the elements in the other order could give a different class,
            // depending on ClassifyRelation.
            var compatEntry = Library.NameCompatLibrary.Find(
                Library.NameCompatLibrary.ClassifyRelation(a.Grids.Person.Element, b.Grids.Person.Element) + "-general");
            if (compatEntry is not null)
            {
                sb.AppendLine($"【{compatEntry.Title}】");
                sb.AppendLine(compatEntry.Body);
                // This blank line sits inside the branch, so a missing passage adds no extra
                // spacing.
                AppendBlank(sb);
            }
        }
    }

    private static void AppendOtherGrids(
        StringBuilder sb,
        SeimeiChart a,
        SeimeiChart b,
        string nameA,
        string nameB,
        SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【天格・地格・外格の相性】");
        sb.AppendLine(
            $"家系・目上運を示す天格は、{nameA}様が{a.Grids.Heaven.Strokes}画（{SeimeiCodes.Kanji(a.Grids.Heaven.Element)}）、" +
            $"{nameB}様が{b.Grids.Heaven.Strokes}画（{SeimeiCodes.Kanji(b.Grids.Heaven.Element)}）で、" +
            $"{ReadingMaster.Relation(a.Grids.Heaven.Element, b.Grids.Heaven.Element)}" +
            $"（相性およそ{r.HeavenScore}点・{GradeOf(r.HeavenScore)}）です。");
        sb.AppendLine(
            $"幼少期からの基礎運を示す地格は、{nameA}様が{a.Grids.Earth.Strokes}画（{SeimeiCodes.Kanji(a.Grids.Earth.Element)}）、" +
            $"{nameB}様が{b.Grids.Earth.Strokes}画（{SeimeiCodes.Kanji(b.Grids.Earth.Element)}）で、" +
            $"{ReadingMaster.Relation(a.Grids.Earth.Element, b.Grids.Earth.Element)}" +
            $"（相性およそ{r.EarthScore}点・{GradeOf(r.EarthScore)}）です。");
        sb.AppendLine(
            $"対外運・社交運を示す外格は、{nameA}様が{a.Grids.Outer.Strokes}画（{SeimeiCodes.Kanji(a.Grids.Outer.Element)}）、" +
            $"{nameB}様が{b.Grids.Outer.Strokes}画（{SeimeiCodes.Kanji(b.Grids.Outer.Element)}）で、" +
            $"{ReadingMaster.Relation(a.Grids.Outer.Element, b.Grids.Outer.Element)}" +
            $"（相性およそ{r.OuterScore}点・{GradeOf(r.OuterScore)}）です。");
        sb.AppendLine(
            "天格・地格・外格は、人格・総格を補う参考項目として、家系の相性、出会った当初の相性、" +
            "周囲から見た印象の相性を読むのに役立ちます。");
        AppendBlank(sb);
    }

    private static void AppendSansai(
        StringBuilder sb,
        SeimeiChart a,
        SeimeiChart b,
        string nameA,
        string nameB,
        SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【三才配置の相性】");
        // The score is printed as the result supplies it. This method does no averaging, although
        // the text describes the score as an average of both foundations.
        sb.AppendLine(
            $"三才配置は、天格・人格・地格の五行連関から、生まれ持った土台の安定度を読む技法です。" +
            $"{nameA}様の三才は{a.Sansai.Pattern}（{a.Sansai.Fortune}）、" +
            $"{nameB}様の三才は{b.Sansai.Pattern}（{b.Sansai.Fortune}）で、" +
            $"お二人それぞれの土台の安定度を平均すると、およそ{r.SansaiScore}点（{GradeOf(r.SansaiScore)}）です。");
        sb.AppendLine(
            "三才は「二人の間の」相性そのものではなく、それぞれが持って生まれた土台の強さを示す参考値です。" +
            "土台がしっかりしている者同士は関係も安定しやすく、どちらかに波がある場合は、" +
            "もう一方が支える形でバランスを取りやすいとされます。");
        AppendBlank(sb);
    }

    private static void AppendLoveMarriage(
        StringBuilder sb,
        SeimeiChart a,
        SeimeiChart b,
        string nameA,
        string nameB,
        SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【恋愛・結婚の相性】");
        // The marriage reading combines the person grade with the earth-grid relation. It reuses
        // the same scores and relation as the earlier sections rather than computing new ones.
        sb.AppendLine(
            $"恋愛・結婚の相性は、性格の核である人格（{GradeOf(r.PersonScore)}）と、" +
            $"家庭運・基礎運を示す地格（{ReadingMaster.Relation(a.Grids.Earth.Element, b.Grids.Earth.Element)}）を軸に読みます。");
        // The overall Score and Fortune are printed without a grade label, unlike the per-grid
        // scores.
        sb.AppendLine(
            $"総合の相性スコアはおよそ{r.Score}点（{r.Fortune}）です。" +
            $"{ReadingMaster.LoveFamily(a.Grids.Earth.Element)}な{nameA}様と、" +
            $"{ReadingMaster.LoveFamily(b.Grids.Earth.Element)}な{nameB}様が、" +
            "お互いの持ち味を尊重し合うことで、関係はより穏やかに育ちます。");
        AppendBlank(sb);
    }

    private static void AppendAdvice(StringBuilder sb, string nameA, string nameB, SeimeiCompatibilityResult r)
    {
        sb.AppendLine("【つきあい方のヒント】");
        // Each highlight becomes one bulleted line. With no highlights, the section holds only the
        // general advice paragraph below.
        if (r.Highlights.Count > 0)
        {
            foreach (var line in r.Highlights)
            {
                sb.AppendLine($"・{line}");
            }
        }

        sb.AppendLine(
            nameA + "様と" + nameB + "様、それぞれの持ち味（五行の気質）を認め合い、" +
            "無理に合わせるのではなく、得意な役割を分担する意識を持つと、関係が長く安定しやすくなります。" +
            "相剋（五行が抑え合う関係）が出ている項目は、衝突の芽ではなく、お互いに刺激し合い高め合う関係と前向きに読むこともできます。");
        AppendBlank(sb);
    }

    private static void AppendDisclaimer(StringBuilder sb, SeimeiChart a, SeimeiChart b)
    {
        sb.AppendLine("【鑑定にあたって】");
        // The profile note is built only from chart A's profile.
        sb.AppendLine(ReadingMaster.ProfileNote(a.Profile) + "。");
        // The unregistered-character warning appears once if either chart has unknown characters,
        // not once per chart.
        if (a.HasUnknownCharacters || b.HasUnknownCharacters)
        {
            sb.AppendLine(
                "※ お名前のなかに、本ソフトの画数辞書に未登録の文字が含まれています。この字は画数を仮置きまたは未確定として計算しているため、五格の一部が変わる可能性があります。正確な鑑定には、画数確認パネルでその字の画数を手動で指定してください。");
        }

        sb.AppendLine(
            "本鑑定は姓名判断に基づく相性傾向の整理であり、将来の結果や成果を保証するものではありません。" +
            "画数の数え方（字体・部首）、81数理の吉凶、三才の評価は流派によって異なり、本書は熊崎式（五格法）を標準として計算しています。" +
            "相性は関係の優劣を決めるものではなく、暮らしを整えるための参考としてお使いください。");
        // The disclaimer is the last section, so it ends without AppendBlank.
        sb.AppendLine(
            "また本書は、医療・法律・税務・投資・雇用などの専門的判断の代替にはなりません。" +
            "重要な決定については、必ず各分野の専門家にご相談ください。");
    }

    /// <summary>
    /// The score bands are checked from the top, and each lower bound is inclusive. For example, 80
    /// gives 非常に良い, 79 and 65 give 良い, 64 gives 普通, 35 gives やや注意, and 34 gives 要配慮. There is no
    /// upper cap, and any score below 35, including negatives, falls into the last band.
    /// </summary>
    private static string GradeOf(int score) =>
        score >= 80 ? "非常に良い"
        : score >= 65 ? "良い"
        : score >= 50 ? "普通"
        : score >= 35 ? "やや注意"
        : "要配慮";

    /// <summary>
    /// AppendBlank writes an empty line, which separates sections from each other.
    /// </summary>
    private static void AppendBlank(StringBuilder sb) => sb.AppendLine();
}
