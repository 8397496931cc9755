/*
 * Turns domain values into fixed Japanese sentences for a name reading. Each method takes a grid
 * kind, fortune grade, five-element value, yin-yang sequence or calculation profile and returns
 * one phrase, and the two constants are notes shown as they are. The methods hold no state and
 * share none, so they may be called in any order. Most are switch expressions whose discard arm
 * returns a generic phrase, so an enum value without its own arm still gets text instead of an
 * exception. Relation leaves the generation and overcoming rules to SeimeiCodes and only picks the
 * wording, InYouShapeNote classifies a parity sequence by counting changes, and ProfileNote builds
 * a sentence from four profile settings.
 */
using System.Collections.Generic;
using System.Linq;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Text;

/// <summary>
/// 姓名判断の読み解き文の元データ（読解マスター）を集めた静的クラス。
/// 参照テーブルと部品辞書を持つ。
/// </summary>
public static class ReadingMaster
{
    /*
     * すうり文免責
     */
    public const string SuuriSplitDirectionNote = "なおこの画数は流派によって吉凶の評価が分かれるため、本ソフトでは中立寄り（半吉）に置いています。他流派では吉・凶のいずれかに寄せて読むこともあります";

    /*
     * 未登録字の記録免責文（UnknownStrokeNote）
     */
    public const string UnknownStrokeNote = "お名前のなかに、本ソフトの画数辞書に未登録の文字が含まれています。この字は画数を仮置きまたは未確定として計算しているため、五格の一部が変わる可能性があります。正確な鑑定には、画数確認パネルでその字の画数を手動で指定してください";

    /// <summary>
    /// 格ごとの役割。「その格が人生のどの側面を示すか」の定義一文。
    /// </summary>
    public static string GridRole(GridKind kind) => kind switch
    {
        GridKind.Heaven => "姓から受け継ぐ家系・ご先祖の土台（先天運）を示す格",
        GridKind.Person => "性格の核と人生の中心となる主運（中年期に強く働く）を示す格",
        GridKind.Earth => "幼少期から青年期の基礎運と素質を示す格",
        GridKind.Outer => "対人関係・社会での印象・外から見た人柄を示す格",
        GridKind.Total => "人生全体の総合運（とくに晩年の到達点）を示す格",
        _ => "人生の一側面を示す格"
    };

    /// <summary>
    /// 格ごとの時期宣言。GridRole と対の、その格が効く時期の一文。
    /// </summary>
    public static string GridTimeNote(GridKind kind) => kind switch
    {
        GridKind.Heaven => "天格は単独で吉凶を強く左右するより、人格や総格と組み合わせて家系の傾向として読みます",
        GridKind.Person => "人格は五格のなかで最も重視され、その人の性質・才能・中年期の運の中心になります",
        GridKind.Earth => "地格はとくに生まれてから青年期にかけての運勢と、家庭運・健康の素地に表れやすい部分です",
        GridKind.Outer => "外格は周囲との縁・第一印象・社会的な立ち回りに表れ、人格を外側から支えます",
        GridKind.Total => "総格は中年以降から晩年にかけて影響を強め、人生の総決算を示します",
        _ => "それぞれの時期の運勢の目安としてお読みください"
    };

    /// <summary>
    /// 吉数の分類ごとの語り口の一文。
    /// </summary>
    public static string FortuneTone(Fortune fortune) => fortune switch
    {
        Fortune.大吉 => "とても安定した良い配置で、その格が示す力が素直に発揮されやすい傾向です",
        Fortune.吉 => "落ち着いた良い配置で、努力が実を結びやすい傾向です",
        Fortune.半吉 => "良い面と注意したい面が同居する配置で、扱い方しだいで活きてくる傾向です",
        Fortune.凶 => "注意を要する配置ですが、自覚して整えることで弱点を補いやすくなります",
        Fortune.大凶 => "課題が出やすい配置とされますが、これは運命の決めつけではなく、丁寧に手をかけるべき部分の目印として読みます",
        Fortune.未確定 => "流派により評価が分かれる配置のため、傾向の目安としてお読みください",
        _ => "傾向の目安としてお読みください"
    };

    /// <summary>
    /// 吉数の分類の名称。
    /// </summary>
    public static string FortuneLabel(Fortune fortune) => fortune switch
    {
        Fortune.大吉 => "大吉数",
        Fortune.吉 => "吉数",
        Fortune.半吉 => "半吉数",
        Fortune.凶 => "凶数",
        Fortune.大凶 => "大凶数",
        Fortune.未確定 => "中立の数",
        _ => "数"
    };

    /// <summary>
    /// 吉数ごとに1行に丸めた行動助言。
    /// 「決めつけ」ではなく「気をつける・補う」寄りの内容に統一する。
    /// </summary>
    public static string FortuneAdvice(Fortune fortune) => fortune switch
    {
        Fortune.大吉 or Fortune.吉 => "この良さを土台に、得意な場を選んで力を伸ばすと運が回りやすくなります",
        Fortune.半吉 => "良い面を伸ばし、波が出やすい面では無理を避けて足元を固めると安定します",
        Fortune.凶 or Fortune.大凶 => "焦らず足元を固め、人の助けを素直に受け入れることが、弱点を強みへ変える近道です",
        _ => "傾向を知ったうえで、自分らしい選択を重ねていくことが大切です"
    };

    /*
     * すうり文導入の接続句: 吉数の分類ごとに違う接続を選ぶセレクタ。
     */
    public static string SuuriIntro(Fortune fortune) => fortune switch
    {
        Fortune.大吉 or Fortune.吉 => "この数が示すのは",
        Fortune.半吉 => "この数には",
        _ => "この数は"
    };

    /// <summary>
    /// 五行ごとの性質。それぞれの持ち味だけを述べる部品。
    /// </summary>
    public static string ElementEssence(FiveElement element) => element switch
    {
        FiveElement.木 => "木の性質。まっすぐ伸びる成長力と向上心、素直さと優しさ",
        FiveElement.火 => "火の性質。情熱と行動力、明るく人を惹きつける華やかさ",
        FiveElement.土 => "土の性質。安定感と誠実さ、人を受けとめる包容力と粘り強さ",
        FiveElement.金 => "金の性質。意志の強さと決断力、けじめを重んじる実行力",
        FiveElement.水 => "水の性質。柔軟さと知性、状況に合わせて流れに乗る適応力",
        _ => "その五行ならではの持ち味"
    };

    /// <summary>
    /// 五行の短い呼び名。
    /// </summary>
    public static string ElementWord(FiveElement element) => element switch
    {
        FiveElement.木 => "成長",
        FiveElement.火 => "情熱",
        FiveElement.土 => "安定",
        FiveElement.金 => "意志",
        FiveElement.水 => "知性",
        _ => "個性"
    };

    /// <summary>
    /// 五行2つの相生／相剋判定から、評価なしの関係一文を返す。
    /// 相生／相剋の判定は SeimeiCodes に任せる。
    /// </summary>
    public static string Relation(FiveElement from, FiveElement to)
    {
        // Identical elements are checked first, so the same pair never reaches the generation or
        // overcoming checks below.
        if (from == to) return "比和（同じ五行が重なり、その性質が強まる関係）";
        // Generation is tested in both directions before overcoming, so a pair for which both
        // kinds of check could hold is described as 相生. Enum values are interpolated by their
        // member names: with from = 木, to = 火 and Generates(木, 火) true, the text reads
        // 「木が火を生み育てる」.
        if (SeimeiCodes.Generates(from, to)) return $"相生（{from}が{to}を生み育てる、流れの良い関係）";
        // The reversed test describes the same kind of relation from the receiving side, where to
        // supports from.
        if (SeimeiCodes.Generates(to, from)) return $"相生（{to}が{from}を支える、後ろ盾のある関係）";
        // Overcoming is also read in both directions: from acting on to is phrased as friction,
        // and to acting on from is phrased as a burden on from.
        if (SeimeiCodes.Overcomes(from, to)) return $"相剋（{from}が{to}を抑える、摩擦の出やすい関係）";
        if (SeimeiCodes.Overcomes(to, from)) return $"相剋（{to}が{from}を抑える、負荷のかかりやすい関係）";
        // Reached only when the elements differ and none of the four checks holds.
        return "中立的な関係";
    }

    /// <summary>
    /// 三才配置の吉凶ごとの一文。
    /// </summary>
    public static string SansaiTone(Fortune fortune) => fortune switch
    {
        Fortune.大吉 => "天・人・地の三才が互いに支え合う、土台の安定した良い配置です",
        Fortune.吉 => "三才の巡りがおおむね整い、努力が形になりやすい配置です",
        Fortune.半吉 => "三才に良い流れと滞りやすい流れが混じる配置で、無理をしない時期の見極めが鍵になります",
        Fortune.凶 => "三才の巡りに摩擦があり、基礎運に波が出やすい配置とされます。土台づくりを丁寧に行うと安定します",
        Fortune.大凶 => "三才の相剋が強く出やすい配置とされますが、これは決めつけではなく、健康・人間関係・足元を大切にする合図として読みます",
        Fortune.未確定 => "三才の評価は流派差があるため、傾向の目安としてお読みください",
        _ => "三才の巡りを傾向の目安としてお読みください"
    };

    /// <summary>
    /// 陰陽配列の吉凶ごとの一文。
    /// </summary>
    public static string InYouTone(Fortune fortune) => fortune switch
    {
        Fortune.大吉 or Fortune.吉 => "陽（奇数）と陰（偶数）が程よく交ざり、気の巡りがよく、内外のバランスが取れた並びです",
        Fortune.半吉 => "陰陽の並びにやや偏りがありますが、自覚して補い合うことで気の流れを整えやすい並びです",
        Fortune.凶 or Fortune.大凶 => "陰陽が一方に偏った並びで、勢いはあるものの気の巡りが片寄りやすいとされます。緩急をつける意識が安定につながります",
        _ => "陰陽の並びを傾向の目安としてお読みください"
    };

    /// <summary>
    /// 陰陽の並びの形（全陽・全陰・交互・混在）を述べる一文。
    /// </summary>
    public static string InYouShapeNote(IReadOnlyList<InYouKind> sequence)
    {
        // An empty list must return here because All is true on an empty sequence, so without this
        // guard it would be described as all yang.
        if (sequence.Count == 0) return "陰陽の並びの情報が得られませんでした";

        // allYou is tested before allIn, and each call reads the whole list.
        bool allYou = sequence.All(s => s == InYouKind.陽);
        bool allIn = sequence.All(s => s == InYouKind.陰);
        if (allYou) return "すべての文字が陽（奇数画）で、勢いと行動力に富む一方、押しの強さが出やすい並びです";
        if (allIn) return "すべての文字が陰（偶数画）で、落ち着きと粘りがある一方、内にこもりやすい並びです";

        // Counts neighbouring positions whose kinds differ; for You, In, You the loop finds two
        // changes.
        int changes = 0;
        for (int i = 1; i < sequence.Count; i++)
        {
            if (sequence[i] != sequence[i - 1]) changes++;
        }
        // A list of n items has at most n − 1 changes, so reaching that count means every
        // neighbour differs, which is strict alternation. For You, You, In there is one change
        // against the two needed, so the mixed sentence is returned instead. The Count >= 2
        // condition keeps a single-item list out of this branch.
        if (changes >= sequence.Count - 1 && sequence.Count >= 2)
            return "陽と陰が交互に並び、気持ちの切り替えが上手で、攻めと守りのバランスが取れた並びです";
        // Every other non-empty sequence ends here.
        return "陽と陰が適度に混じり、状況に応じて力の入れどころを変えられる並びです";
    }

    /// <summary>
    /// 人格の吉凶から見た気質の一文。
    /// </summary>
    public static string PersonCharacter(Fortune fortune) => fortune switch
    {
        Fortune.大吉 => "芯がしっかりして人をまとめる力があり、周囲から自然と信頼を集めやすい気質です",
        Fortune.吉 => "まじめで安定感があり、地道な努力を続けられる誠実な気質です",
        Fortune.半吉 => "感受性が豊かで多面的な魅力を持つ一方、気分の波が出やすい面もある、振れ幅のある気質です",
        Fortune.凶 => "内に強い思いを秘めるタイプで、自分のペースを大切にすると持ち味が活きやすい気質です",
        Fortune.大凶 => "独自の感性と粘り強さを持つ一方、無理を抱え込みやすいので、人に頼る習慣が支えになる気質です",
        _ => "その人らしい個性を備えた気質です"
    };

    /// <summary>
    /// 人格の五行から見た仕事の適性。
    /// </summary>
    public static string Career(FiveElement personElement) => personElement switch
    {
        FiveElement.木 => "企画・教育・育成・対人支援など、人や物事を伸ばし育てる仕事と相性がよい傾向です",
        FiveElement.火 => "営業・広報・接客・表現など、人前に立ち場を明るくする仕事で力を発揮しやすい傾向です",
        FiveElement.土 => "管理・経理・不動産・公務など、信用と安定を積み上げる仕事で頼られやすい傾向です",
        FiveElement.金 => "技術・財務・士業・現場指揮など、けじめと実行力を活かす仕事に適性が出やすい傾向です",
        FiveElement.水 => "企画・研究・流通・サービスなど、知性と柔軟さで流れを読む仕事と相性がよい傾向です",
        _ => "持ち味が活きる持ち場を選ぶことが第一です"
    };

    /// <summary>
    /// 総格の吉凶から見た財運の一文。
    /// </summary>
    public static string Wealth(Fortune totalFortune) => totalFortune switch
    {
        Fortune.大吉 or Fortune.吉 => "総格が良く、堅実に蓄える素地があります。本業の評価を上げ、収入の柱を太くすると財運が安定します",
        Fortune.半吉 => "収入に波が出やすい面があるので、固定費の見直しと貯蓄の仕組み化を先に整えると安定します",
        _ => "大きな勝負より本業の安定を柱に据え、無理のない範囲で堅く積み上げると足元が固まります"
    };

    /// <summary>
    /// 地格の五行から見た恋愛・家庭の一文。
    /// </summary>
    public static string LoveFamily(FiveElement earthElement) => earthElement switch
    {
        FiveElement.木 => "素直で一途な愛し方をするタイプ。相手の成長を見守る姿勢が信頼を育てます",
        FiveElement.火 => "情熱的で表現豊かな愛し方をするタイプ。熱量の差に気を配ると関係が穏やかに続きます",
        FiveElement.土 => "家庭的で安心感を大切にするタイプ。落ち着いた関係を長く育てるのが得意です",
        FiveElement.金 => "まっすぐで誠実な愛し方をするタイプ。やわらかな言葉を添えると距離が縮まります",
        FiveElement.水 => "相手に寄り添う柔軟な愛し方をするタイプ。自分の本音も言葉にすると関係が深まります",
        _ => "自分らしい距離感を大切にしながら、相手を思いやる関係づくりが向いています"
    };

    /// <summary>
    /// 外格の吉凶から見た対人運の一文。
    /// </summary>
    public static string Social(Fortune outerFortune) => outerFortune switch
    {
        Fortune.大吉 or Fortune.吉 => "人当たりがよく縁に恵まれやすい外運で、周囲の助けを得て物事を進めやすい傾向です",
        Fortune.半吉 => "人付き合いに好不調の波が出やすい外運で、合う相手とじっくり縁を育てると安定します",
        _ => "対人面で気疲れしやすい外運ですが、無理に広げず信頼できる少数と深く付き合うと心が安定します"
    };

    /// <summary>
    /// 計算に使った流派と数え方の注記。
    /// </summary>
    public static string ProfileNote(CalculationProfile profile)
    {
        // Each setting is compared with a single enum value, and every other value takes the
        // second wording. For example, any GlyphStyle other than Kyujitai is described as 新字体.
        string glyph = profile.GlyphStyle == GlyphStyleMode.Kyujitai ? "旧字体・正字" : "新字体";
        string radical = profile.RadicalStroke == RadicalStrokeMode.KangxiIndependent ? "部首を康熙字典の独立画数で数える本流の数え方" : "部首を通常の字形画数で数える数え方";
        string reisu = profile.Reisu == ReisuMode.Enabled ? "霊数（添え画）あり" : "霊数なし";
        string gaikaku = profile.Gaikaku == GaikakuMode.TotalMinusPerson ? "外格＝総格−人格" : "外格＝姓頭＋名尾";
        // The display name is quoted and followed by the four parts in fixed order (glyph,
        // radical, reisu, gaikaku), joined by ・. The caveat about differing schools is always
        // appended, and like the other texts the result has no final 。.
        return $"本鑑定は流派「{profile.DisplayName}」で計算しています（{glyph}・{radical}・{reisu}・{gaikaku}）。"
            + "姓名判断は流派により画数の数え方や吉凶の評価が異なります。流派が違うと結果も変わる点をご了承ください";
    }
}
