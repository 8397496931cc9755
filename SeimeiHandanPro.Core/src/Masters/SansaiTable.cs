/*
 * Maps each ordered heaven-person-earth triple of five-element phases to a fortune grade and a
 * short keyword, and derives a grade by rule when no entry is available. Lookup builds a
 * three-character key with SeimeiCodes.Kanji and reads it from a fixed dictionary, returning null
 * when the key is absent. Callers can then fall back to Mechanical, which judges only the
 * heaven-person and person-earth links and lowers the grade for water-fire or metal-wood pairs.
 * The dictionary is filled once at type initialization and nothing in the class changes it, so the
 * methods need no call order.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 125 Sansai patterns (Heaven-Person-Earth) with traditional 凶吉 judgments.
/// </summary>
public static class SansaiTable
{
    /// <summary>
    /// Keys are the three phase characters in heaven, person, earth order, so position matters:
    /// "木火水" is 大凶 while "水火木" is 半吉. Five blocks of 25 give one entry per ordered triple, 5×5×5 =
    /// 125, as long as SeimeiCodes.Kanji yields these same characters.
    /// </summary>
    private static readonly Dictionary<string, (Fortune Fortune, string Keyword)> _table = new()
    {
        // 木 Heaven
        ["木木木"] = (Fortune.大吉, "基礎安定・順調な成功"),
        ["木木火"] = (Fortune.大吉, "無障害の発達・幸福繁栄"),
        ["木木土"] = (Fortune.大吉, "安泰・名利双収"),
        ["木木金"] = (Fortune.凶, "基礎運が弱く伸びにくい"),
        ["木木水"] = (Fortune.半吉, "成功運は良いが失意に注意"),
        ["木火木"] = (Fortune.大吉, "上下の援助・地位財産が安定"),
        ["木火火"] = (Fortune.半吉, "成功発達するが過熱に注意"),
        ["木火土"] = (Fortune.大吉, "基礎堅実・円満な成功"),
        ["木火金"] = (Fortune.凶, "基礎不安で次第に崩れやすい"),
        ["木火水"] = (Fortune.大凶, "水火相剋・意外の災禍"),
        ["木土木"] = (Fortune.大凶, "基礎崩破・伸展しにくい"),
        ["木土火"] = (Fortune.半吉, "基礎運は吉だが成功が抑えられる"),
        ["木土土"] = (Fortune.吉, "平順な幸福・成功は有限"),
        ["木土金"] = (Fortune.半吉, "安定はするが再伸が難しい"),
        ["木土水"] = (Fortune.大凶, "基礎崩敗・短命の兆"),
        ["木金木"] = (Fortune.大凶, "困難が重なり苦悩する"),
        ["木金火"] = (Fortune.大凶, "極めて不安定・思想が偏る"),
        ["木金土"] = (Fortune.凶, "一時の成功・再発展は難しい"),
        ["木金金"] = (Fortune.大凶, "排斥されやすく短命の兆"),
        ["木金水"] = (Fortune.大凶, "徒労に終わり急変没落"),
        ["木水木"] = (Fortune.大吉, "境遇が安全・成功運良好"),
        ["木水火"] = (Fortune.凶, "基礎不安・水火の急変"),
        ["木水土"] = (Fortune.凶, "次第に崩れ内患が生じる"),
        ["木水金"] = (Fortune.大吉, "成功運良好・財利と名誉"),
        ["木水水"] = (Fortune.大吉, "苦の後に甘・富豪長寿"),

        // 火 Heaven
        ["火木木"] = (Fortune.大吉, "貴人の助け・向上発展"),
        ["火木火"] = (Fortune.大吉, "諸事成就・万事安泰"),
        ["火木土"] = (Fortune.大吉, "基礎堅固・成功が容易"),
        ["火木金"] = (Fortune.凶, "境遇不安で敗転しやすい"),
        ["火木水"] = (Fortune.半吉, "勤勉により成功・名利を得る"),
        ["火火木"] = (Fortune.大吉, "境遇強固・盛運隆昌"),
        ["火火火"] = (Fortune.半吉, "一時の盛運・根基が薄い"),
        ["火火土"] = (Fortune.大吉, "吉祥順遂・成功発展"),
        ["火火金"] = (Fortune.大凶, "双火が金を剋す・短命の兆"),
        ["火火水"] = (Fortune.大凶, "不安定で突変しやすい"),
        ["火土木"] = (Fortune.半吉, "尊長の愛護・凶変も多い"),
        ["火土火"] = (Fortune.大吉, "安定し災を逃れ成功する"),
        ["火土土"] = (Fortune.大吉, "祖徳に恵まれ平順な幸福"),
        ["火土金"] = (Fortune.大吉, "部下の擁護・長寿少病"),
        ["火土水"] = (Fortune.半吉, "長輩の愛護・中年に成功"),
        ["火金木"] = (Fortune.大凶, "命運が抑圧され失意に傾く"),
        ["火金火"] = (Fortune.大凶, "圧制され伸展できない"),
        ["火金土"] = (Fortune.半吉, "安定するが成功が圧制される"),
        ["火金金"] = (Fortune.大凶, "頑固で遭難・短命の兆"),
        ["火金水"] = (Fortune.大凶, "成功できず才を抱えて不遇"),
        ["火水木"] = (Fortune.凶, "成功が圧制され困苦が多い"),
        ["火水火"] = (Fortune.大凶, "三才皆破・乱雑な凶禍"),
        ["火水土"] = (Fortune.大凶, "三才皆破・短命の兆"),
        ["火水金"] = (Fortune.大凶, "成功が圧制され突禍に遭う"),
        ["火水水"] = (Fortune.大凶, "投機的成功も終に孤独"),

        // 土 Heaven
        ["土木木"] = (Fortune.半吉, "基礎安泰・貴人の助け"),
        ["土木火"] = (Fortune.半吉, "勤勉で厄なく成功の兆"),
        ["土木土"] = (Fortune.凶, "基礎堅固も才を抱えて不遇"),
        ["土木金"] = (Fortune.大凶, "三才皆破・短命の兆"),
        ["土木水"] = (Fortune.凶, "一時の成功・流転し破乱"),
        ["土火木"] = (Fortune.大吉, "三才甚だ佳・成功隆昌"),
        ["土火火"] = (Fortune.大吉, "勇猛に奮闘し成功が容易"),
        ["土火土"] = (Fortune.大吉, "三才優勝・飛躍する"),
        ["土火金"] = (Fortune.半吉, "成功運良も基礎運が劣る"),
        ["土火水"] = (Fortune.大凶, "基礎運劣・水火相剋"),
        ["土土木"] = (Fortune.半吉, "成功は遅く福沢が凶に転じやすい"),
        ["土土火"] = (Fortune.大吉, "基礎安定・名利隆昌"),
        ["土土土"] = (Fortune.大吉, "気運財運堅固・平安"),
        ["土土金"] = (Fortune.大吉, "境遇安泰・伸張する"),
        ["土土水"] = (Fortune.凶, "中年に成功も基礎が不安"),
        ["土金木"] = (Fortune.凶, "労心多く基礎が顛覆しやすい"),
        ["土金火"] = (Fortune.凶, "長輩の栽培あるも基礎運劣"),
        ["土金土"] = (Fortune.大吉, "基礎堅固・三才が好い"),
        ["土金金"] = (Fortune.大吉, "基礎平吉・成功運良好"),
        ["土金水"] = (Fortune.大吉, "三才皆吉・輝かしい成功"),
        ["土水木"] = (Fortune.凶, "承認されにくく徒労・病弱"),
        ["土水火"] = (Fortune.大凶, "三才至って劣る凶配置"),
        ["土水土"] = (Fortune.大凶, "人格を挟撃する最悪の配置"),
        ["土水金"] = (Fortune.半吉, "基礎運吉・一時の成功"),
        ["土水水"] = (Fortune.大凶, "小成の後に乱雑孤立"),

        // 金 Heaven
        ["金木木"] = (Fortune.凶, "基礎不安・事故に注意"),
        ["金木火"] = (Fortune.凶, "基礎不安・事故に注意"),
        ["金木土"] = (Fortune.凶, "身心の過労に傾く"),
        ["金木金"] = (Fortune.大凶, "事故の危険・短命の兆"),
        ["金木水"] = (Fortune.凶, "流亡し失敗するリスク"),
        ["金火木"] = (Fortune.凶, "脳肺の疾患・抑圧されやすい"),
        ["金火火"] = (Fortune.半吉, "言語禍・激情に注意"),
        ["金火土"] = (Fortune.半吉, "身心の労苦が多い"),
        ["金火金"] = (Fortune.大凶, "神経衰弱・短命の兆"),
        ["金火水"] = (Fortune.大凶, "触電火災・凶変に注意"),
        ["金土木"] = (Fortune.半吉, "幼少年は不安・後に安定"),
        ["金土火"] = (Fortune.大吉, "名利双収・安定する"),
        ["金土土"] = (Fortune.大吉, "一帆風順・順調"),
        ["金土金"] = (Fortune.大吉, "隆昌の威儀・成功する"),
        ["金土水"] = (Fortune.半吉, "中年に成功・基礎良好"),
        ["金金木"] = (Fortune.大凶, "事故・短命の凶終"),
        ["金金火"] = (Fortune.大凶, "短命の凶終に傾く"),
        ["金金土"] = (Fortune.大吉, "名利双収・堅実"),
        ["金金金"] = (Fortune.半吉, "堅志毅力あるも頑固"),
        ["金金水"] = (Fortune.半吉, "成敗の浮沈が大きい"),
        ["金水木"] = (Fortune.大吉, "意外の成功・発展"),
        ["金水火"] = (Fortune.凶, "勝敗頻繁で不安定"),
        ["金水土"] = (Fortune.吉, "水土の相剋は微・安定"),
        ["金水金"] = (Fortune.大吉, "財源が広く進み成功"),
        ["金水水"] = (Fortune.半吉, "変化の危険・浮沈する"),

        // 水 Heaven
        ["水木木"] = (Fortune.大吉, "順調な成功・発展"),
        ["水木火"] = (Fortune.大吉, "艱難の後に成功する"),
        ["水木土"] = (Fortune.大吉, "安泰の成功"),
        ["水木金"] = (Fortune.凶, "財利に凶変が生じる"),
        ["水木水"] = (Fortune.大吉, "中年に成功・発展"),
        ["水火木"] = (Fortune.半吉, "災禍のリスク・一時の成功"),
        ["水火火"] = (Fortune.大凶, "火災水災の凶"),
        ["水火土"] = (Fortune.凶, "意外の災禍に注意"),
        ["水火金"] = (Fortune.大凶, "内外不和の凶"),
        ["水火水"] = (Fortune.大凶, "意外の災禍に傾く"),
        ["水土木"] = (Fortune.大凶, "短命・変死の兆"),
        ["水土火"] = (Fortune.半吉, "色難・困擾に注意"),
        ["水土土"] = (Fortune.半吉, "平順な幸福・限界あり"),
        ["水土金"] = (Fortune.半吉, "成功は難・忍耐を要す"),
        ["水土水"] = (Fortune.大凶, "孤独・病死の兆"),
        ["水金木"] = (Fortune.凶, "剋妻・外傷に注意"),
        ["水金火"] = (Fortune.凶, "多成多敗で安定せず"),
        ["水金土"] = (Fortune.大吉, "名利双収"),
        ["水金金"] = (Fortune.半吉, "人際が融和せず頑固"),
        ["水金水"] = (Fortune.大吉, "成功と発展"),
        ["水水木"] = (Fortune.大吉, "発展するが放縦に注意"),
        ["水水火"] = (Fortune.大凶, "浪費型で不安定"),
        ["水水土"] = (Fortune.大凶, "災難が頻繁に起こる"),
        ["水水金"] = (Fortune.大吉, "成功するが刑事に注意"),
        ["水水水"] = (Fortune.半吉, "連珠の局・浮沈が大きい"),
    };

    /// <summary>
    /// Result of Lookup; Pattern carries the concatenated key so a caller can show which triple
    /// matched alongside its grade and keyword.
    /// </summary>
    public sealed record SansaiEntry(
        string Pattern,
        Fortune Fortune,
        string Keyword);

    /// <summary>
    /// Gives table-based readings only; Mechanical is never consulted here, so a missing key comes
    /// back as null rather than a derived grade.
    /// </summary>
    public static SansaiEntry Lookup(FiveElement heaven, FiveElement person, FiveElement earth)
    {
        // For example, if Kanji yields 木, 火 and 土, the key is "木火土", which reads as 大吉 with
        // "基礎堅実・円満な成功".
        string key = SeimeiCodes.Kanji(heaven) + SeimeiCodes.Kanji(person) + SeimeiCodes.Kanji(earth);
        if (_table.TryGetValue(key, out var v))
            return new SansaiEntry(key, v.Fortune, v.Keyword);
        // The return type is non-nullable, but this returns null; the null-forgiving operator only
        // silences the compiler, so callers must check for null before reading the entry.
        return null!;
    }

    /// <summary>
    /// Number of stored patterns, 125 with the entries above; a check against this value can tell
    /// whether the table covers every triple.
    /// </summary>
    public static int Count => _table.Count;

    /// <summary>
    /// Auto-derive Sansai evaluation when the pattern is not in the table.
    /// </summary>
    public static (Fortune Fortune, string Keyword) Mechanical(
        FiveElement heaven, FiveElement person, FiveElement earth)
    {
        // A link counts as favourable when both phases are equal or one generates the other in
        // either direction. Heaven and earth are never compared with each other directly.
        bool kichi12 = IsKichiLink(heaven, person);
        bool kichi23 = IsKichiLink(person, earth);
        // A strong clash is a water-fire or metal-wood pair in either order, checked on the same
        // two adjacent links.
        bool hasStrongClash = HasStrongClash(heaven, person)
                              || HasStrongClash(person, earth);

        Fortune f;
        string kw;
        // Both links favourable gives 大吉 whatever the clash flag says. For example, 金金金 has two
        // equal links and derives 大吉, though its table entry is 半吉, so derived and stored grades
        // can differ.
        if (kichi12 && kichi23) { f = Fortune.大吉; kw = "相生・比和中心で安定（機械式）"; }
        else if (!kichi12 && !kichi23) { f = hasStrongClash ? Fortune.大凶 : Fortune.凶; kw = "相剋中心で乱れやすい（機械式）"; }
        else { f = Fortune.半吉; kw = "吉と剋が混在（機械式）"; }

        // Only 凶 is raised to 大凶 here, so a mixed 半吉 result is never lowered by a clash.
        if (hasStrongClash && f == Fortune.凶) f = Fortune.大凶;
        return (f, kw);
    }

    /// <summary>
    /// The check is symmetric, so swapping the arguments gives the same result.
    /// </summary>
    private static bool IsKichiLink(FiveElement a, FiveElement b) =>
        a == b || SeimeiCodes.Generates(a, b) || SeimeiCodes.Generates(b, a);

    /// <summary>
    /// Symmetric on purpose, matching each pair in both orders. Any other unequal pair is not
    /// treated as a strong clash, whatever Generates says about it.
    /// </summary>
    private static bool HasStrongClash(FiveElement a, FiveElement b) =>
        (a == FiveElement.水 && b == FiveElement.火) ||
        (a == FiveElement.火 && b == FiveElement.水) ||
        (a == FiveElement.金 && b == FiveElement.木) ||
        (a == FiveElement.木 && b == FiveElement.金);
}
