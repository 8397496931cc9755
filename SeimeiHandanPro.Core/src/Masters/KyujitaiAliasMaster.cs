/*
 * Maps a modern kanji, given as a one-character string, to its traditional form together with that
 * form's stroke count and a display label. Everything lives in one static dictionary filled at
 * type initialization. Lookup returns the matching row or null, Contains answers only whether the
 * key exists, and Count reports how many distinct modern forms are registered. Nothing here counts
 * strokes, so callers take the count straight from OldStrokes. For example, Lookup("学") yields 學
 * with 16 strokes and the label "学->學", while Lookup("学校") yields null because keys match the
 * whole string exactly.
 */
namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 新字体→旧字体の対応辞書。
/// キーは新字体、値は旧字体・旧字体の画数・表示用ラベル。
/// </summary>
public static class KyujitaiAliasMaster
{
    /// <summary>
    /// The entries use index initializers, which call the dictionary's setter rather than Add, so a
    /// modern form listed twice does not fail. The later row silently replaces the earlier one, and
    /// Count drops by one. Keys are compared with the default ordinal string equality, so a glyph
    /// matches only when its code units are identical to the key. The blank lines merely group rows
    /// and have no effect on lookups. Each Label is written by hand as the key, then "-&gt;", then
    /// OldGlyph, so editing a row means keeping all three values in step.
    /// </summary>
    private static readonly Dictionary<string, AliasEntry> _table = new()
    {
        ["芦"] = new AliasEntry("蘆",  19, "芦->蘆"),
        ["医"] = new AliasEntry("醫",  18, "医->醫"),
        ["欧"] = new AliasEntry("歐",  15, "欧->歐"),
        ["殴"] = new AliasEntry("毆",  15, "殴->毆"),
        ["画"] = new AliasEntry("畫",  12, "画->畫"),
        ["会"] = new AliasEntry("會",  13, "会->會"),
        ["学"] = new AliasEntry("學",  16, "学->學"),
        ["旧"] = new AliasEntry("舊",  17, "旧->舊"),
        ["区"] = new AliasEntry("區",  11, "区->區"),
        ["径"] = new AliasEntry("徑",  10, "径->徑"),
        ["携"] = new AliasEntry("攜",  21, "携->攜"),
        ["茎"] = new AliasEntry("莖",  10, "茎->莖"),
        ["献"] = new AliasEntry("獻",  20, "献->獻"),
        ["号"] = new AliasEntry("號",  13, "号->號"),
        ["参"] = new AliasEntry("參",  11, "参->參"),
        ["惨"] = new AliasEntry("慘",  14, "惨->慘"),
        ["蚕"] = new AliasEntry("蠶",  24, "蚕->蠶"),
        ["残"] = new AliasEntry("殘",  12, "残->殘"),
        ["辞"] = new AliasEntry("辭",  19, "辞->辭"),
        ["写"] = new AliasEntry("寫",  15, "写->寫"),
        ["叙"] = new AliasEntry("敘",  11, "叙->敘"),
        ["称"] = new AliasEntry("稱",  14, "称->稱"),
        ["嘱"] = new AliasEntry("囑",  24, "嘱->囑"),
        ["触"] = new AliasEntry("觸",  20, "触->觸"),
        ["随"] = new AliasEntry("隨",  14, "随->隨"),
        ["数"] = new AliasEntry("數",  15, "数->數"),
        ["枢"] = new AliasEntry("樞",  15, "枢->樞"),
        ["据"] = new AliasEntry("據",  16, "据->據"),
        ["声"] = new AliasEntry("聲",  17, "声->聲"),
        ["窃"] = new AliasEntry("竊",  22, "窃->竊"),
        ["浅"] = new AliasEntry("淺",  11, "浅->淺"),
        ["践"] = new AliasEntry("踐",  15, "践->踐"),
        ["双"] = new AliasEntry("雙",  18, "双->雙"),
        ["属"] = new AliasEntry("屬",  21, "属->屬"),
        ["体"] = new AliasEntry("體",  22, "体->體"),
        ["台"] = new AliasEntry("臺",  14, "台->臺"),
        ["担"] = new AliasEntry("擔",  16, "担->擔"),
        ["胆"] = new AliasEntry("膽",  17, "胆->膽"),
        ["断"] = new AliasEntry("斷",  18, "断->斷"),
        ["点"] = new AliasEntry("點",  17, "点->點"),
        ["党"] = new AliasEntry("黨",  20, "党->黨"),
        ["独"] = new AliasEntry("獨",  16, "独->獨"),
        ["麦"] = new AliasEntry("麥",  11, "麦->麥"),
        ["宝"] = new AliasEntry("寶",  20, "宝->寶"),
        ["余"] = new AliasEntry("餘",  15, "余->餘"),
        ["誉"] = new AliasEntry("譽",  20, "誉->譽"),
        ["乱"] = new AliasEntry("亂",  13, "乱->亂"),
        ["励"] = new AliasEntry("勵",  16, "励->勵"),
        ["恋"] = new AliasEntry("戀",  23, "恋->戀"),
        ["炉"] = new AliasEntry("爐",  20, "炉->爐"),
        ["楼"] = new AliasEntry("樓",  15, "楼->樓"),
        ["湾"] = new AliasEntry("灣",  25, "湾->灣"),
        ["蛮"] = new AliasEntry("蠻",  25, "蛮->蠻"),
        ["踊"] = new AliasEntry("踴",  16, "踊->踴"),

        ["庄"] = new AliasEntry("莊",  10, "庄->莊"),
        ["厩"] = new AliasEntry("廄",  12, "厩->廄"),
        ["戯"] = new AliasEntry("戱",  16, "戯->戱"),
        ["挟"] = new AliasEntry("挾",  10, "挟->挾"),
        ["脚"] = new AliasEntry("腳",  13, "脚->腳"),
        ["厨"] = new AliasEntry("廚",  15, "厨->廚"),
        ["当"] = new AliasEntry("當",  13, "当->當"),
        ["猪"] = new AliasEntry("豬",  15, "猪->豬"),

        ["高"] = new AliasEntry("髙",  11, "高->髙"),
        ["沢"] = new AliasEntry("澤",  16, "沢->澤"),
        ["広"] = new AliasEntry("廣",  15, "広->廣"),
        ["国"] = new AliasEntry("國",  11, "国->國"),
        ["浜"] = new AliasEntry("濱",  18, "浜->濱"),
        ["桜"] = new AliasEntry("櫻",  21, "桜->櫻"),
        ["黒"] = new AliasEntry("黑",  12, "黒->黑"),

        ["真"] = new AliasEntry("眞",  10, "真->眞"),
        ["恵"] = new AliasEntry("惠",  12, "恵->惠"),
        ["寛"] = new AliasEntry("寬",  14, "寛->寬"),
        ["徳"] = new AliasEntry("德",  15, "徳->德"),
        ["巌"] = new AliasEntry("巖",  23, "巌->巖"),
        ["与"] = new AliasEntry("與",  14, "与->與"),
        ["両"] = new AliasEntry("兩",   8, "両->兩"),
        ["亀"] = new AliasEntry("龜",  16, "亀->龜"),
        ["竜"] = new AliasEntry("龍",  16, "竜->龍"),
        ["図"] = new AliasEntry("圖",  14, "図->圖"),
        ["来"] = new AliasEntry("來",   8, "来->來"),
        ["曽"] = new AliasEntry("曾",  12, "曽->曾"),
        ["万"] = new AliasEntry("萬",  12, "万->萬"),
        ["処"] = new AliasEntry("處",  11, "処->處"),
        ["亜"] = new AliasEntry("亞",   8, "亜->亞"),
        ["売"] = new AliasEntry("賣",  15, "売->賣"),
        ["応"] = new AliasEntry("應",  17, "応->應"),
        ["労"] = new AliasEntry("勞",  12, "労->勞"),
        ["壱"] = new AliasEntry("壹",  12, "壱->壹"),
        ["実"] = new AliasEntry("實",  14, "実->實"),
        ["悪"] = new AliasEntry("惡",  12, "悪->惡"),
        ["経"] = new AliasEntry("經",  13, "経->經"),
        ["増"] = new AliasEntry("增",  15, "増->增"),
        ["楽"] = new AliasEntry("樂",  15, "楽->樂"),
        ["戦"] = new AliasEntry("戰",  16, "戦->戰"),
        ["横"] = new AliasEntry("橫",  16, "横->橫"),
        ["権"] = new AliasEntry("權",  21, "権->權"),
        ["滝"] = new AliasEntry("瀧",  20, "滝->瀧"),
    };

    /// <summary>対応表に登録された字数。</summary>
    public static int Count => _table.Count;

    /// <summary>登録された新字体なら対応を返す。該当しなければ null。</summary>
    public static AliasEntry? Lookup(string glyph) =>
        _table.TryGetValue(glyph, out var e) ? e : null;

    /// <summary>指定文字が対応表に登録されているかを返す。</summary>
    public static bool Contains(string glyph) => _table.ContainsKey(glyph);

    /// <summary>新字体→旧字体の1行。</summary>
    /// <param name="OldGlyph">旧字体。</param>
    /// <param name="OldStrokes">旧字体の画数。</param>
    /// <param name="Label">表示用ラベル（新字体->旧字体）。</param>
    public sealed record AliasEntry(string OldGlyph, int OldStrokes, string Label);
}
