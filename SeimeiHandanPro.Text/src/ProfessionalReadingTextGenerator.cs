/*
 * Builds one plain-text reading from an already computed SeimeiChart by appending fixed sections
 * to a single StringBuilder in a set order. Generate resolves the display name and the free-text
 * theme once. It then passes the same builder, the chart and the derived theme key to each Append
 * method, and each one writes a bracketed heading, its lines and usually a closing blank line.
 * Most wording comes from ReadingMaster, fed a grid's fortune or element. Extra deep-reading
 * blocks are added only when Library.PremiumReadingLibrary.Enabled is set and a library lookup
 * returns an entry, and the theme key steers which premium viewpoint and which deep-dive branch
 * are used.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Text;

/// <summary>
/// 熊崎式（五格法）の鑑定結果から鑑定文を組み立てるジェネレーター。
/// 五格・三才・陰陽配置・81数理・五運などの結果を、
/// 事実・根拠・描写・アドバイスとして1つの文章にまとめます。
/// </summary>
public sealed class ProfessionalReadingTextGenerator : IProfessionalReadingTextGenerator
{
    /// <summary>
    /// Returns the full reading, and the order of the Append calls below is the order of the
    /// sections in the text, so moving a call moves its section. A null chart throws
    /// ArgumentNullException before anything is written, while a null or blank theme is allowed and
    /// becomes the general reading.
    /// </summary>
    public string Generate(SeimeiChart chart, string theme)
    {
        ArgumentNullException.ThrowIfNull(chart);

        var sb = new StringBuilder();
        // A null, empty or whitespace DisplayName falls back to ご相談者, so every section that
        // addresses the client by name still gets a non-blank name.
        var name = string.IsNullOrWhiteSpace(chart.DisplayName) ? "ご相談者" : chart.DisplayName;
        // themeKey drives all branching, while themeLabel keeps the caller's own text for
        // headings. For the input 恋愛と仕事 the label stays 恋愛と仕事 but the key resolves to 仕事, so
        // headings show the caller's wording while the content follows the key.
        var themeKey = ResolveTheme(theme);
        var themeLabel = string.IsNullOrWhiteSpace(theme) ? "総合鑑定" : theme;

        AppendOverview(sb, chart, name, themeLabel);
        AppendGridSummary(sb, chart);
        AppendPerson(sb, chart);
        AppendLifeStages(sb, chart);
        AppendSansai(sb, chart);
        AppendInYou(sb, chart, themeKey);
        AppendCharacter(sb, chart, themeKey);
        AppendKyokusuHints(sb, chart);
        AppendCareer(sb, chart);
        AppendWealth(sb, chart);
        AppendLoveFamily(sb, chart);
        AppendSocial(sb, chart);
        AppendThemeDeepDive(sb, chart, themeKey, themeLabel, name);
        // The naming-theme block sits after the theme deep dive and before the conclusion. It
        // writes nothing unless premium readings are on and the Person grid's LookupNumber has an
        // entry.
        AppendNamingThemeInsight(sb, chart);
        AppendConclusion(sb, chart, name);
        AppendDisclaimer(sb, chart);

        // The disclaimer ends with an AppendLine, and TrimEnd strips that trailing line break, so
        // the reading never ends in whitespace.
        return sb.ToString().TrimEnd();
    }

    // ---------------------------------------------------------------
    //  総合概観
    // ---------------------------------------------------------------

    private static void AppendOverview(StringBuilder sb, SeimeiChart chart, string name, string themeLabel)
    {
        // The Person and Total grids and the Sansai value are read without any check, so the chart
        // must hold every GridKind used here.
        var person = chart.Grids[GridKind.Person];
        var total = chart.Grids[GridKind.Total];
        var sansai = chart.Sansai;

        sb.AppendLine($"【総合（{themeLabel}）】");
        sb.AppendLine($"{name}様のお名前を熊崎式・五格法で読み解きます。" +
                      $"中心となる人格は{person.Strokes}画（{ReadingMaster.FortuneLabel(person.Fortune)}）、" +
                      $"人生全体を示す総格は{total.Strokes}画（{ReadingMaster.FortuneLabel(total.Fortune)}）です。");
        sb.AppendLine($"性格の核である人格は、{ReadingMaster.PersonCharacter(person.Fortune)}。" +
                      $"{ReadingMaster.FortuneTone(person.Fortune)}。");
        sb.AppendLine($"三才配置は{sansai.Pattern}（天{sansai.Heaven}・人{sansai.Person}・地{sansai.Earth}）で、" +
                      $"{ReadingMaster.SansaiTone(sansai.Fortune)}。");
        // The unknown-character notice is written here and again, marked with ※, in the
        // conclusion, so it appears both at the start and near the end of the reading.
        if (chart.HasUnknownCharacters)
        {
            sb.AppendLine("お名前のなかに、本ソフトの画数辞書に未登録の文字が含まれています。" +
                          "この字は画数を仮置きまたは未確定として計算しているため、五格の一部が変わる可能性があります。" +
                          "正確な鑑定には、画数確認パネルでその字の画数を手動で指定してください。");
        }
        AppendBlank(sb);
    }

    private static void AppendGridSummary(StringBuilder sb, SeimeiChart chart)
    {
        sb.AppendLine("【五格の概要（天/人/地/外/総の画数と吉凶）】");
        sb.AppendLine("五格は、お名前の画数を「天格・人格・地格・外格・総格」の5つに組み替え、それぞれが人生の異なる側面を映す、姓名判断の土台です。");
        // Grids are walked in the order SeimeiCodes.AllGrids gives. Each grid yields two lines:
        // first its strokes, fortune, element and yin/yang, then its role and time note from
        // ReadingMaster.
        foreach (var k in SeimeiCodes.AllGrids)
        {
            var g = chart.Grids[k];
            // A blank Meaning yields an empty string instead of empty 〔〕 brackets.
            var meaning = string.IsNullOrWhiteSpace(g.Meaning) ? "" : "〔" + g.Meaning + "〕";
            // Any InYou value other than Yang prints 陰.
            sb.AppendLine($"・{g.KindName}　{g.Strokes}画（{ReadingMaster.FortuneLabel(g.Fortune)}／五行＝{g.Element}・{(g.InYou == InYouKind.陽 ? "陽" : "陰")}）{meaning}");
            sb.AppendLine($"　{ReadingMaster.GridRole(k)}。{ReadingMaster.GridTimeNote(k)}。");
        }
        // The overall line uses chart.TotalStrokes and chart.OverallFortune rather than the Total
        // grid entry read by other sections, so it follows whatever those two chart properties
        // hold.
        sb.AppendLine($"総合運（総格）は{chart.TotalStrokes}画。" +
                      $"{ReadingMaster.FortuneTone(chart.OverallFortune)}。{ReadingMaster.FortuneAdvice(chart.OverallFortune)}。");
        AppendBlank(sb);
        // Premium special-pattern blocks come after the blank line that closes the summary. Each
        // key from DetectPatterns is looked up as the key plus -general, and a key with no entry
        // is skipped silently.
        if (Library.PremiumReadingLibrary.Enabled)
        {
            foreach (var key in Library.TokushuLibrary.DetectPatterns(chart.Grids))
            {
                var tokushu = Library.TokushuLibrary.Find(key + "-general");
                if (tokushu is not null)
                {
                    sb.AppendLine($"【{tokushu.Title}】");
                    sb.AppendLine(tokushu.Body);
                    AppendBlank(sb);
                }
            }
        }
    }

    // ---------------------------------------------------------------
    //  人格（主運）
    // ---------------------------------------------------------------

    private static void AppendPerson(StringBuilder sb, SeimeiChart chart)
    {
        var p = chart.Grids[GridKind.Person];
        sb.AppendLine("【人格（主運）】");
        sb.AppendLine($"人格は{p.Strokes}画（{ReadingMaster.FortuneLabel(p.Fortune)}）。" +
                      $"{ReadingMaster.GridTimeNote(GridKind.Person)}。");
        // Adds the 81-number meaning, the neutral-number note and the grid note for the Person
        // grid, and each of those lines is optional.
        AppendSuuriLine(sb, p, "人格");
        sb.AppendLine($"五行は{p.Element}（{ReadingMaster.ElementEssence(p.Element)}）、" +
                      $"画数の陰陽は{(p.InYou == InYouKind.陽 ? "陽（奇数）" : "陰（偶数）")}です。" +
                      $"{ReadingMaster.PersonCharacter(p.Fortune)}。");
        sb.AppendLine($"{ReadingMaster.FortuneAdvice(p.Fortune)}。");
        AppendBlank(sb);
        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The deep reading is keyed on LookupNumber as a decimal string, not on Strokes, and
            // the heading prints that same LookupNumber.
            var jinkaku = Library.JinkakuNumberLibrary.Find(p.LookupNumber.ToString());
            if (jinkaku is not null)
            {
                sb.AppendLine($"【人格{p.LookupNumber}の深読み　対人・仕事・中年期】");
                sb.AppendLine(jinkaku.Body);
                AppendBlank(sb);
            }
        }
    }

    // ---------------------------------------------------------------
    //  人生の時期（五運）
    // ---------------------------------------------------------------

    private static void AppendLifeStages(StringBuilder sb, SeimeiChart chart)
    {
        sb.AppendLine("【五運（年代運）】");
        sb.AppendLine("五運は、五格を人生の時期に対応させた読み方です。地格＝初年運、人格＝主運、外格＝助運・社会運、総格＝晩年運、天格＝祖運として、各時期の運勢の流れを見ます（年齢帯は流派差のある目安です）。");
        // LifeStageMaster.InLifeOrder fixes both the order of the stage lines and which grid each
        // stage reads. The same sequence is walked again for the premium stage blocks below.
        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            var g = chart.Grids[stage.Kind];
            // The flow sentence comes from LifeStageFlow, which picks one of four texts by
            // fortune. For example, a stage whose grid is Hankichi gets the mixed-fortune sentence
            // with the stage name inserted.
            sb.AppendLine($"・{stage.StageName}（{stage.AgeBand}／{g.KindName}{g.Strokes}画・{ReadingMaster.FortuneLabel(g.Fortune)}）：{LifeStageFlow(stage.StageName, g.Fortune)}");
        }
        AppendBlank(sb);
        if (Library.PremiumReadingLibrary.Enabled)
        {
            // 総格の数字深掘り（人格に加えて）
            var soukakuGrid = chart.Grids[GridKind.Total];
            // The Total grid deep reading is keyed on its LookupNumber string. A missing entry
            // produces nothing, not even a blank line.
            var soukaku = Library.SoukakuNumberLibrary.Find(soukakuGrid.LookupNumber.ToString());
            if (soukaku is not null)
            {
                sb.AppendLine($"【総格{soukakuGrid.LookupNumber}の深読み　総合運・晩年期・集大成】");
                sb.AppendLine(soukaku.Body);
                AppendBlank(sb);
            }

            // 五運（人生フェーズ）の深読み
            foreach (var stage in LifeStageMaster.InLifeOrder)
            {
                var g = chart.Grids[stage.Kind];
                // The stage lookup takes the grid kind and its fortune together, so the same stage
                // can yield different blocks for different fortunes. A null result skips that
                // stage.
                var stageEntry = Library.LifeStageLibrary.Find(stage.Kind, g.Fortune);
                if (stageEntry is not null)
                {
                    sb.AppendLine($"【{stageEntry.Title}】");
                    sb.AppendLine(stageEntry.Body);
                    AppendBlank(sb);
                }
            }
        }
    }

    /// <summary>
    /// 大吉 and 吉 share one sentence and 凶 and 大凶 share another. Any other Fortune
    /// value falls through to the neutral sentence about differing schools.
    /// </summary>
    private static string LifeStageFlow(string stageName, Fortune fortune) => fortune switch
    {
        Fortune.大吉 or Fortune.吉 => $"この時期は運気が安定しやすく、{stageName}が示す力を素直に活かしていけます",
        Fortune.半吉 => $"良い面と注意したい面が同居する時期です。{stageName}では無理をせず足元を固めると安定します",
        Fortune.凶 or Fortune.大凶 => $"波が出やすい時期とされますが、これは決めつけではなく、{stageName}で健康・人間関係・基盤を丁寧に整える合図として読みます",
        _ => $"{stageName}の運気は流派により評価が分かれるため、傾向の目安としてお読みください",
    };

    private static void AppendKyokusuHints(StringBuilder sb, SeimeiChart chart)
    {
        // KyokusuAdvisor.Extract decides which grids get a hint. When it returns none, the whole
        // section is omitted, heading and blank line included.
        var hints = KyokusuAdvisor.Extract(chart);
        if (hints.Count == 0) return;

        sb.AppendLine("【開運のヒント】");
        sb.AppendLine("いくつかの格に注意したい数があります。凶数は不幸の決めつけではなく、丁寧に手をかける目印です。日常で多く使う通称・芸名・屋号・店名を吉数になる字数・画数で整えると、実生活で名のる名前の運を補えるとされます（一般論であり、効果を保証するものではありません）。");
        foreach (var h in hints)
        {
            // Each hint line prints the hint's own KindName, StageName, Strokes and Advice as the
            // advisor supplied them.
            sb.AppendLine($"・{h.KindName}（{h.StageName}・{h.Strokes}画）：{h.Advice}");
        }
        sb.AppendLine("命名サポートで吉数になる呼び名の候補を試したり、会社名・屋号鑑定で事業の名前を見直すと、補正の方針を具体的に検討できます。最終的な判断はご本人の意向を大切にしてください。");
        AppendBlank(sb);
    }

    // ---------------------------------------------------------------
    //  三才配置
    // ---------------------------------------------------------------

    private static void AppendSansai(StringBuilder sb, SeimeiChart chart)
    {
        var s = chart.Sansai;
        sb.AppendLine("【三才配置】");
        sb.AppendLine("三才配置は、天格・人格・地格それぞれの画数から導いた五行（木・火・土・金・水）の並びで、生まれ持った土台（天）・本人（人）・基礎（地）の相性を読みます。");
        sb.AppendLine($"あなたの三才は{s.Pattern}＝天格が{s.Heaven}・人格が{s.Person}・地格が{s.Earth}です。");
        // Relation is called in heaven-to-person and then person-to-earth order, with the
        // arguments in the order the sentence names them.
        sb.AppendLine($"・天格→人格：{s.Heaven}と{s.Person}は{ReadingMaster.Relation(s.Heaven, s.Person)}。");
        sb.AppendLine($"・人格→地格：{s.Person}と{s.Earth}は{ReadingMaster.Relation(s.Person, s.Earth)}。");
        sb.AppendLine($"総じて、{ReadingMaster.SansaiTone(s.Fortune)}。");
        // The Sansai note is shown in parentheses only when it has non-whitespace text.
        if (!string.IsNullOrWhiteSpace(s.Note))
        {
            sb.AppendLine($"（{s.Note}）");
        }
        AppendBlank(sb);
        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The premium Sansai block is keyed directly on the Pattern text, and its heading
            // repeats that pattern.
            var sansaiEntry = Library.SansaiLibrary.Find(s.Pattern);
            if (sansaiEntry is not null)
            {
                sb.AppendLine($"【三才「{s.Pattern}」の深読み】");
                sb.AppendLine(sansaiEntry.Body);
                AppendBlank(sb);
            }
        }
    }

    // ---------------------------------------------------------------
    //  陰陽配置
    // ---------------------------------------------------------------

    private static void AppendInYou(StringBuilder sb, SeimeiChart chart, string themeKey)
    {
        var yy = chart.InYou;
        sb.AppendLine("【陰陽配置】");
        sb.AppendLine("陰陽配置は、姓から名まで各文字の画数の奇偶（奇数＝陽○・偶数＝陰●）を並べて、気の巡りのバランスを読みます。");
        sb.AppendLine($"あなたの陰陽の並びは「{yy.Pattern}」です（○＝陽・●＝陰）。");
        // The shape note is computed from the raw Sequence, while the line above prints the
        // Pattern string; both come from the same chart.InYou value.
        sb.AppendLine($"{ReadingMaster.InYouShapeNote(yy.Sequence)}。");
        sb.AppendLine($"{ReadingMaster.InYouTone(yy.Fortune)}。");
        if (!string.IsNullOrWhiteSpace(yy.Note))
        {
            sb.AppendLine($"（{yy.Note}）");
        }
        AppendBlank(sb);

        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The premium key joins the pattern class and the theme viewpoint with a hyphen. An
            // all-Yang sequence under the theme key 結婚 gives yang-heavy-family, headed 家庭 by
            // ViewpointLabel.
            var pattern = ClassifyInYouPattern(yy.Sequence);
            var viewpoint = ViewpointForInYou(themeKey);
            var inyou = Library.InyouLibrary.Find($"{pattern}-{viewpoint}");
            if (inyou is not null)
            {
                sb.AppendLine($"【陰陽配置の深読み　{ViewpointLabel(viewpoint)}】");
                sb.AppendLine(inyou.Body);
                AppendBlank(sb);
            }
        }
    }

    // ---------------------------------------------------------------
    //  性格・地格
    // ---------------------------------------------------------------

    private static void AppendCharacter(StringBuilder sb, SeimeiChart chart, string themeKey)
    {
        var person = chart.Grids[GridKind.Person];
        var ground = chart.Grids[GridKind.Earth];
        sb.AppendLine("【性格・気質】");
        sb.AppendLine($"性格の中心は人格（{person.Strokes}画）の{person.Element}の気質に表れます。" +
                      $"{ReadingMaster.ElementEssence(person.Element)}が持ち味の核です。");
        sb.AppendLine($"{ReadingMaster.PersonCharacter(person.Fortune)}。");
        // Relation gets the person element first and the ground element second, matching the order
        // of the words around it.
        sb.AppendLine($"若いころの素質を示す地格は{ground.Strokes}画・{ground.Element}で、" +
                      $"{ReadingMaster.ElementWord(ground.Element)}を軸とした基礎が育っています。" +
                      $"人格（{ReadingMaster.ElementWord(person.Element)}）と地格（{ReadingMaster.ElementWord(ground.Element)}）の" +
                      $"{ReadingMaster.Relation(person.Element, ground.Element)}が、内面の個性に厚みを加えます。");
        AppendBlank(sb);

        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The Earth deep reading calls FindEarth with the numeric LookupNumber, unlike the
            // string keys used by the other libraries.
            var chigai = Library.ChigaiKakuLibrary.FindEarth(ground.LookupNumber);
            if (chigai is not null)
            {
                sb.AppendLine($"【地格{ground.LookupNumber}の深読み　幼少期・基礎運】");
                sb.AppendLine(chigai.Body);
                AppendBlank(sb);
            }

            // 音五行（名の読み、なければ姓の読みから判定）
            var otoRow = Library.OtoGogyouLibrary.ClassifyRow(
                string.IsNullOrWhiteSpace(chart.Input.GivenReading) ? chart.Input.SurnameReading : chart.Input.GivenReading);
            if (otoRow is not null)
            {
                var viewpoint = ViewpointForOtoGogyou(themeKey);
                // The key is the row, a hyphen and the viewpoint. ViewpointForOtoGogyou maps only
                // 性格 and 対人 specially, so every other theme key asks for the echo viewpoint.
                var oto = Library.OtoGogyouLibrary.Find($"{otoRow}-{viewpoint}");
                if (oto is not null)
                {
                    sb.AppendLine($"【{oto.Title}】");
                    sb.AppendLine(oto.Body);
                    AppendBlank(sb);
                }
            }
        }
    }

    // ---------------------------------------------------------------
    //  仕事・適性
    // ---------------------------------------------------------------

    private static void AppendCareer(StringBuilder sb, SeimeiChart chart)
    {
        var person = chart.Grids[GridKind.Person];
        var total = chart.Grids[GridKind.Total];
        sb.AppendLine("【仕事・適性】");
        // Career and wealth are built only from ReadingMaster lookups and fixed text, and neither
        // section adds a premium block.
        sb.AppendLine($"仕事の適性は、性格の核である人格（{person.Element}）と、社会での到達点を示す総格（{total.Strokes}画）から読みます。");
        sb.AppendLine($"{ReadingMaster.Career(person.Element)}。");
        sb.AppendLine($"総格は{total.Strokes}画（{ReadingMaster.FortuneLabel(total.Fortune)}）で、" +
                      $"{ReadingMaster.FortuneTone(total.Fortune)}。" +
                      $"得意な場で実績を重ねるほど、社会的な役割が安定していきます。");
        AppendBlank(sb);
    }

    // ---------------------------------------------------------------
    //  お金
    // ---------------------------------------------------------------

    private static void AppendWealth(StringBuilder sb, SeimeiChart chart)
    {
        var total = chart.Grids[GridKind.Total];
        sb.AppendLine("【金運】");
        sb.AppendLine($"金運は、人生全体の蓄えを示す総格（{total.Strokes}画・{ReadingMaster.FortuneLabel(total.Fortune)}）を中心に読みます。");
        sb.AppendLine($"{ReadingMaster.Wealth(total.Fortune)}。");
        sb.AppendLine("お金の流れは、本業の評価や人との縁とつながっています。" +
                      "家計の見える化と無理のない貯蓄の習慣が、財運の土台を整えます（これは投資助言ではなく、一般的な家計の整え方の目安です）。");
        AppendBlank(sb);
    }

    // ---------------------------------------------------------------
    //  恋愛・家庭
    // ---------------------------------------------------------------

    private static void AppendLoveFamily(StringBuilder sb, SeimeiChart chart)
    {
        var ground = chart.Grids[GridKind.Earth];
        sb.AppendLine("【恋愛・家庭】");
        sb.AppendLine($"恋愛・家庭運は、家庭運・基礎運を司る地格（{ground.Strokes}画・{ground.Element}）と、陰陽の巡りから読みます。");
        sb.AppendLine($"{ReadingMaster.LoveFamily(ground.Element)}。");
        sb.AppendLine("地格は" + ReadingMaster.FortuneTone(ground.Fortune) + "。" +
                      "家庭では、安心できる距離感と、気持ちを言葉にして共有する習慣が、関係を穏やかに育てます。");
        AppendBlank(sb);
    }

    // ---------------------------------------------------------------
    //  対人・社会
    // ---------------------------------------------------------------

    private static void AppendSocial(StringBuilder sb, SeimeiChart chart)
    {
        var outer = chart.Grids[GridKind.Outer];
        sb.AppendLine("【対人・社会】");
        sb.AppendLine($"対人運・社会での印象は、外から見た人柄を示す外格（{outer.Strokes}画・{ReadingMaster.FortuneLabel(outer.Fortune)}）に表れます。");
        sb.AppendLine($"{ReadingMaster.Social(outer.Fortune)}。");
        sb.AppendLine($"外格の五行は{outer.Element}（{ReadingMaster.ElementWord(outer.Element)}）で、" +
                      $"第一印象や付き合い方の色合いを添えます。" +
                      $"無理に合わせるより、自分の持ち味のまま縁を選ぶと、長く続く関係が育ちます。");
        AppendBlank(sb);

        if (Library.PremiumReadingLibrary.Enabled)
        {
            // The Outer deep reading calls FindOuter with the numeric LookupNumber, the
            // counterpart of FindEarth in the character section.
            var chigai = Library.ChigaiKakuLibrary.FindOuter(outer.LookupNumber);
            if (chigai is not null)
            {
                sb.AppendLine($"【外格{outer.LookupNumber}の深読み　対外運・第一印象】");
                sb.AppendLine(chigai.Body);
                AppendBlank(sb);
            }
        }
    }

    // ---------------------------------------------------------------
    //  テーマ別の深掘り
    // ---------------------------------------------------------------

    private static void AppendThemeDeepDive(StringBuilder sb, SeimeiChart chart, string themeKey, string themeLabel, string name)
    {
        sb.AppendLine($"【テーマ別の深掘り（{themeLabel}）】");

        var person = chart.Grids[GridKind.Person];
        var ground = chart.Grids[GridKind.Earth];
        var outer = chart.Grids[GridKind.Outer];
        var total = chart.Grids[GridKind.Total];

        // Branches on the resolved theme key. 総合 and any theme ResolveTheme could not match both
        // reach default, because ResolveTheme returns 総合 in both cases.
        switch (themeKey)
        {
            case "性格":
                sb.AppendLine($"性格を深く見ると、核は人格{person.Strokes}画の{person.Element}の気質にあります。" +
                              $"{ReadingMaster.PersonCharacter(person.Fortune)}。" +
                              $"地格{ground.Strokes}画の{ground.Element}が幼少期に育てた素質を、人格が中年期に向けて磨いていく流れです。");
                sb.AppendLine($"陰陽の並び「{chart.InYou.Pattern}」は、{ReadingMaster.InYouShapeNote(chart.InYou.Sequence)}。" +
                              "自分の気質の長所を知っておくと、迷ったときの判断軸になります。");
                break;
            case "仕事" or "適職":
                sb.AppendLine($"適職を深掘りすると、人格{person.Element}の持ち味から、{ReadingMaster.Career(person.Element)}。");
                sb.AppendLine($"社会での到達点を示す総格は{total.Strokes}画（{ReadingMaster.FortuneLabel(total.Fortune)}）。" +
                              $"{ReadingMaster.FortuneAdvice(total.Fortune)}。" +
                              $"得意な分野で実績を積み、信頼できる仲間と組むことが、キャリアの追い風になります。");
                break;
            // This branch prints themeLabel, the caller's raw theme text, so a theme such as 結婚相談
            // appears verbatim at the start of the sentence.
            case "恋愛" or "結婚" or "家庭":
                sb.AppendLine($"{themeLabel}を深掘りすると、地格{ground.Strokes}画の{ground.Element}が示すとおり、{ReadingMaster.LoveFamily(ground.Element)}。");
                sb.AppendLine($"対人面を示す外格{outer.Strokes}画は{ReadingMaster.FortuneTone(outer.Fortune)}。" +
                              $"相手のペースを尊重しつつ、自分の本音も言葉にすると、信頼が深まり関係が安定します。");
                break;
            case "金運":
                sb.AppendLine($"金運を深掘りすると、総格{total.Strokes}画（{ReadingMaster.FortuneLabel(total.Fortune)}）が示すとおり、" +
                              $"{ReadingMaster.Wealth(total.Fortune)}。");
                sb.AppendLine("収入の柱を太くする働き方と、固定費の見直し・貯蓄の仕組み化を組み合わせると、財運の土台が安定します（一般的な家計の整え方の目安であり、投資助言ではありません）。");
                break;
            // The health branch reads only the Earth grid's strokes and the Sansai pattern and
            // fortune, and always appends the medical disclaimer sentence.
            case "健康":
                sb.AppendLine($"健康面は、基礎運・体の素地を示す地格{ground.Strokes}画と三才の巡りから、傾向の目安として読みます。" +
                              $"三才配置（{chart.Sansai.Pattern}）は{ReadingMaster.SansaiTone(chart.Sansai.Fortune)}。");
                sb.AppendLine("これはあくまで姓名判断上の傾向であり、医療的な診断ではありません。気になる症状は必ず医療機関にご相談ください。無理を重ねず、休息と規則正しい生活を先に予定へ入れることが第一です。");
                break;
            case "対人":
                sb.AppendLine($"対人運を深掘りすると、外格{outer.Strokes}画（{ReadingMaster.FortuneLabel(outer.Fortune)}）が示すとおり、{ReadingMaster.Social(outer.Fortune)}。");
                sb.AppendLine($"人格{person.Element}と外格{outer.Element}の{ReadingMaster.Relation(person.Element, outer.Element)}が、" +
                              $"内面と社会的な顔の関係を表します。信頼できる相手と縁を深めると、人間関係が心の支えになります。");
                break;
            // Combines one sentence each from the career, love-family and social wordings, fed by
            // the Person element, the Earth element and the Outer fortune respectively.
            default:
                sb.AppendLine($"総合的に見ると、{name}様は人格{person.Strokes}画（{person.Element}）を軸に、" +
                              $"総格{total.Strokes}画が示す人生全体の流れのなかで持ち味を発揮していく方です。");
                sb.AppendLine($"仕事では{ReadingMaster.Career(person.Element)}。" +
                              $"恋愛・家庭では{ReadingMaster.LoveFamily(ground.Element)}。" +
                              $"対人では{ReadingMaster.Social(outer.Fortune)}。" +
                              $"これらのバランスを意識すると、総合的に運が整います。");
                break;
        }
        AppendBlank(sb);
    }

    // ---------------------------------------------------------------
    //  総括
    // ---------------------------------------------------------------

    private static void AppendConclusion(StringBuilder sb, SeimeiChart chart, string name)
    {
        var person = chart.Grids[GridKind.Person];
        var total = chart.Grids[GridKind.Total];
        sb.AppendLine("【総括】");
        sb.AppendLine($"{name}様のお名前は、人格{person.Strokes}画（{ReadingMaster.FortuneLabel(person.Fortune)}）を中心に、" +
                      $"三才{chart.Sansai.Pattern}・陰陽「{chart.InYou.Pattern}」・総格{total.Strokes}画（{ReadingMaster.FortuneLabel(total.Fortune)}）" +
                      $"という形で人生の傾向を映しています。");
        sb.AppendLine($"{ReadingMaster.PersonCharacter(person.Fortune)}という核を大切にしながら、" +
                      $"{ReadingMaster.FortuneAdvice(chart.OverallFortune)}。");
        sb.AppendLine("姓名判断は、運命を決めつけるものではなく、持ち味を活かし、より良い選択をするための地図です。" +
                      "良い配置はさらに伸ばし、注意したい配置は丁寧に手をかける目印として、お役立てください。");
        // Repeats the unknown-character notice from the overview whenever the chart sets the flag.
        if (chart.HasUnknownCharacters)
        {
            sb.AppendLine("※ お名前のなかに、本ソフトの画数辞書に未登録の文字が含まれています。この字は画数を仮置きまたは未確定として計算しているため、五格の一部が変わる可能性があります。正確な鑑定には、画数確認パネルでその字の画数を手動で指定してください。");
        }
        AppendBlank(sb);
    }

    private static void AppendNamingThemeInsight(StringBuilder sb, SeimeiChart chart)
    {
        // Returns before writing anything, heading included, when premium readings are off or no
        // naming theme exists for the Person grid's LookupNumber.
        if (!Library.PremiumReadingLibrary.Enabled) return;
        var naming = Library.NamingThemeLibrary.FindForLookupNumber(chart.Grids[GridKind.Person].LookupNumber);
        if (naming is null) return;
        sb.AppendLine($"【{naming.Title}】");
        sb.AppendLine(naming.Body);
        AppendBlank(sb);
    }

    private static void AppendDisclaimer(StringBuilder sb, SeimeiChart chart)
    {
        sb.AppendLine("【鑑定にあたって】");
        // ProfileNote receives chart.Profile, and the closing 。 is appended here rather than
        // inside the note.
        sb.AppendLine(ReadingMaster.ProfileNote(chart.Profile) + "。");
        // The calculation-notes block, heading included, appears only when the chart carries at
        // least one warning, and each warning is printed as-is after a bullet.
        if (chart.Warnings.Count > 0)
        {
            sb.AppendLine("計算上の注記：");
            foreach (var w in chart.Warnings)
            {
                sb.AppendLine($"・{w}");
            }
        }
        sb.AppendLine("本鑑定は姓名判断に基づく傾向の整理であり、将来の結果や成果を保証するものではありません。画数の数え方（字体・部首）、81数理の吉凶、三才・陰陽の評価は流派によって異なり、本書は熊崎式（五格法）を標準として計算しています。");
        sb.AppendLine("また本書は、医療・法律・税務・投資・雇用などの専門的判断の代替にはなりません。健康・お金・契約など重要な決定については、必ず各分野の専門家にご相談ください。鑑定はあなたの選択を縛るものではなく、自分らしく生きるための参考としてお使いください。");
    }

    /// <summary>
    /// 流派によって吉凶の評価が分かれるため、中立寄り（半吉）に置いている画数の一覧。
    /// </summary>
    private static readonly HashSet<int> SplitDirectionNumbers = new() { 26, 27, 40, 51, 53, 55, 78 };

    /// <summary>
    /// Writes up to three lines for one grid, and each is independent, so a grid with no Meaning
    /// can still get the other two. The neutral-number note is checked against LookupNumber in
    /// SplitDirectionNumbers, so a LookupNumber of 27 adds it.
    /// </summary>
    private static void AppendSuuriLine(StringBuilder sb, GridValue grid, string gridLabel)
    {
        if (!string.IsNullOrWhiteSpace(grid.Meaning))
        {
            sb.AppendLine($"81数理でこの{grid.LookupNumber}という数（{gridLabel}）{ReadingMaster.SuuriIntro(grid.Fortune)}「{grid.Meaning}」という傾向です。");
        }
        if (SplitDirectionNumbers.Contains(grid.LookupNumber))
        {
            sb.AppendLine("なおこの画数は流派によって吉凶の評価が分かれるため、本ソフトでは中立寄り（半吉）に置いています。他流派では吉・凶のいずれかに寄せて読むこともあります。");
        }
        if (!string.IsNullOrWhiteSpace(grid.Note))
        {
            sb.AppendLine($"（{grid.Note}）");
        }
    }

    /// <summary>
    /// Matches by ordinal substring, trying KnownThemes in array order and returning the first key
    /// found. 恋愛と仕事 resolves to 仕事 because 仕事 comes before 恋愛 in the array, and blank or unmatched
    /// input gives 総合.
    /// </summary>
    private static string ResolveTheme(string theme)
    {
        if (string.IsNullOrWhiteSpace(theme)) return "総合";
        foreach (var key in KnownThemes)
        {
            if (theme.Contains(key, StringComparison.Ordinal)) return key;
        }
        return "総合";
    }

    /// <summary>
    /// Array order is the match priority for ResolveTheme. 総合 comes first, so any theme containing
    /// it resolves to 総合 even if it also names another topic.
    /// </summary>
    private static readonly string[] KnownThemes =
    {
        "総合", "性格", "仕事", "適職", "恋愛", "結婚", "家庭", "金運", "健康", "対人",
    };

    /// <summary>
    /// 陰陽の並びをパターン分類します（陰陽配置ライブラリ用）。
    /// </summary>
    public static string ClassifyInYouPattern(IReadOnlyList<InYouKind> sequence)
    {
        // An empty sequence returns alternating, the same class as a strictly alternating one.
        if (sequence.Count == 0) return "alternating";
        // Uniform sequences are caught first, including a one-element sequence, so anything
        // reaching the loop below has at least two entries of both kinds.
        if (sequence.All(s => s == InYouKind.陽)) return "yang-heavy";
        if (sequence.All(s => s == InYouKind.陰)) return "yin-heavy";
        var transitions = 0;
        for (int i = 1; i < sequence.Count; i++)
            if (sequence[i] != sequence[i - 1]) transitions++;
        // Every neighbouring pair differs here. For example, Yang, Yin, Yang has 2 transitions for
        // 3 items, which meets Count minus 1, so it is alternating.
        if (transitions >= sequence.Count - 1) return "alternating";
        // half is the integer half, so for an odd length the middle item belongs to neither side.
        // Yang, Yin, Yin has half 1, compares the first Yang with the last Yin, and returns split.
        var half = sequence.Count / 2;
        if (half >= 1)
        {
            var firstHalf = sequence.Take(half).ToList();
            var lastHalf = sequence.Skip(sequence.Count - half).ToList();
            // Split needs the first half all one kind, the last half all one kind, and the two
            // kinds to differ. Yang, Yang, Yin, Yin qualifies, while Yang, Yin, Yang, Yang falls
            // to alternating.
            if (firstHalf.Distinct().Count() == 1 && lastHalf.Distinct().Count() == 1 && firstHalf[0] != lastHalf[0])
                return "split";
        }
        return "alternating";
    }

    /// <summary>
    /// Maps theme keys to InyouLibrary viewpoints, and 総合, 金運 and 健康 all fall to growth.
    /// </summary>
    private static string ViewpointForInYou(string themeKey) => themeKey switch
    {
        "性格" => "personality",
        "仕事" or "適職" => "work",
        "対人" => "social",
        "恋愛" or "結婚" or "家庭" => "family",
        _ => "growth",
    };

    private static string ViewpointForOtoGogyou(string themeKey) => themeKey switch
    {
        "性格" => "impression",
        "対人" => "nickname",
        _ => "echo",
    };

    /// <summary>
    /// An unknown viewpoint is echoed back unchanged as the heading label.
    /// </summary>
    private static string ViewpointLabel(string viewpoint) => viewpoint switch
    {
        "personality" => "性格",
        "work" => "仕事",
        "social" => "対人",
        "family" => "家庭",
        "growth" => "人生の流れ",
        _ => viewpoint,
    };

    /// <summary>
    /// Every section except the disclaimer ends with this blank line, which separates the sections
    /// in the output.
    /// </summary>
    private static void AppendBlank(StringBuilder sb) => sb.AppendLine();
}
