/*
 * Holds the fixed 81-number luck table and turns any stroke total into one of its rows. Each row
 * is built once through New, which attaches the shared disagreement note only to the numbers in
 * SplitDirection. The rows are then indexed by number into _byNumber. Lookup first folds the total
 * with FoldNumber into 1–81 and then reads that index, so callers get a row for every int input,
 * while All hands out the rows in number order for display.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 運勢域 ― 吉凶81画表（数理）と汎用ヘルパー。
/// 流派で吉凶が異なる数は
/// <see cref="KikkyoEntry.Note"/> に注記する。
/// </summary>
public static class Kikkyo81Master
{
    /// <summary>流派で吉凶方向が分かれる数。</summary>
    private static readonly HashSet<int> SplitDirection = new() { 26, 27, 40, 51, 53, 55, 78 };

    /// <summary>
    /// Being a const, this note needs no initialization, but SplitDirection must stay declared
    /// above _entries. Static field initializers run in textual order, and New reads SplitDirection
    /// while _entries is being built, so moving it below would leave it null and make type
    /// initialization fail.
    /// </summary>
    private const string SplitNote = "流派により吉凶方向が分かれる数";

    /// <summary>1～81カノンをエントリ化する。</summary>
    private static KikkyoEntry New(int n, Fortune f, string meaning) =>
        new(n, f, meaning, SplitDirection.Contains(n) ? SplitNote : string.Empty);

    /// <summary>
    /// 吉凶表（1～81）。
    /// 1=大吉 … 81=大吉（還元）。引数の大小順に並ぶ。
    /// </summary>
    private static readonly KikkyoEntry[] _entries =
    {
        New( 1, Fortune.大吉, "頭領運。創造力と統率で繁栄を築く数"),
        New( 2, Fortune.大凶, "分裂と不安定。基盤が定まりにくい数"),
        New( 3, Fortune.大吉, "成長と発展。才能が花開く明るい数"),
        New( 4, Fortune.大凶, "破調。物事が乱れ崩れやすい数"),
        New( 5, Fortune.大吉, "調和と堅実。安定して伸びる数"),
        New( 6, Fortune.大吉, "愛情と奉仕。家庭が円満に整う数"),
        New( 7, Fortune.吉,   "独立独歩。強い実行力で道を開く数"),
        New( 8, Fortune.吉,   "勤勉と着実。努力を実らせる数"),
        New( 9, Fortune.大凶, "薄幸と苦労。逆境が続きやすい数"),
        New(10, Fortune.大凶, "空虚。勢いが尽きやすい終局の数"),
        New(11, Fortune.大吉, "再生と発展。逆境から立ち直る数"),
        New(12, Fortune.凶,   "薄弱。意志が揺れ挫折しやすい数"),
        New(13, Fortune.大吉, "知略と才覚。学問・芸術に秀でる数"),
        New(14, Fortune.大凶, "破兆。孤独と失意に傾く数"),
        New(15, Fortune.大吉, "徳望。温厚で人格者と慕われる数"),
        New(16, Fortune.大吉, "人望と統率。親分肌で慕われる数"),
        New(17, Fortune.吉,   "権威。強い意志で押し通す数"),
        New(18, Fortune.吉,   "有徳と実力。着実に成功する数"),
        New(19, Fortune.大凶, "波乱。内外の不和に揺れる数"),
        New(20, Fortune.大凶, "不運。病難・短命に傾く数"),
        New(21, Fortune.大吉, "首領運。頂点に立ち独立する数"),
        New(22, Fortune.凶,   "薄弱。困苦で中折れしやすい数"),
        New(23, Fortune.大吉, "旭日昇天。一気に飛躍する数"),
        New(24, Fortune.大吉, "蓄財。金運に恵まれ家門が栄える数"),
        New(25, Fortune.大吉, "英敏。鋭い才知で成果を出す数"),
        New(26, Fortune.半吉, "変怪と英雄運。波乱を含む数"),
        New(27, Fortune.半吉, "強い自己主張。中年に波乱を含む数"),
        New(28, Fortune.大凶, "遭難。別離・災難に傾く数"),
        New(29, Fortune.大吉, "智謀と野心。才で道を切り開く数"),
        New(30, Fortune.半吉, "浮沈不定。投機的で吉凶相半ばの数"),
        New(31, Fortune.大吉, "智勇兼備。統率して成功する数"),
        New(32, Fortune.大吉, "幸運連続。発展と繁栄が続く数"),
        New(33, Fortune.大吉, "名誉と地位。昇運に乗る数"),
        New(34, Fortune.大凶, "破家。家族離散に傾く数"),
        New(35, Fortune.吉,   "温和。平和と調和を保つ数"),
        New(36, Fortune.凶,   "波乱。義侠心ゆえ安定を欠く数"),
        New(37, Fortune.大吉, "権威と忠実。独立して成す数"),
        New(38, Fortune.半吉, "忍耐と芸術。努力で補う吉凶相半の数"),
        New(39, Fortune.大吉, "富貴栄達。名誉と財産を得る数"),
        New(40, Fortune.半吉, "知謀と投機。退守なら安、冒険は凶の数"),
        New(41, Fortune.大吉, "最強の頭領運。統率して大成する数"),
        New(42, Fortune.凶,   "薄弱。器用貧乏で散財しやすい数"),
        New(43, Fortune.凶,   "薄幸。無力感と散財に傾く数"),
        New(44, Fortune.大凶, "破家亡身。愁苦の多い数"),
        New(45, Fortune.大吉, "順風満帆。万事が順調に運ぶ数"),
        New(46, Fortune.凶,   "浪乱。計画性を欠き破綻しやすい数"),
        New(47, Fortune.大吉, "開花。努力が実り財徳を得る数"),
        New(48, Fortune.吉,   "徳望と教養。顧問役として重んじられる数"),
        New(49, Fortune.半吉, "転変無常。吉凶紙一重の数"),
        New(50, Fortune.凶,   "力量不足。一成一敗で盛衰する数"),
        New(51, Fortune.半吉, "盛衰交互。先吉後凶に傾く数"),
        New(52, Fortune.大吉, "先見と洞察。大業を成す数"),
        New(53, Fortune.半吉, "外栄内苦。見栄え良く内に苦を含む数"),
        New(54, Fortune.大凶, "障害。困難が重なり破滅に傾く数"),
        New(55, Fortune.半吉, "吉凶相半。外は栄え内は苦の数"),
        New(56, Fortune.大凶, "中途挫折。継続が困難な数"),
        New(57, Fortune.吉,   "寒雪青松。晩年に吉が訪れる数"),
        New(58, Fortune.半吉, "苦後栄。苦労の後に栄える吉凶相半の数"),
        New(59, Fortune.大凶, "不遇。忍耐を欠き努力が報われにくい数"),
        New(60, Fortune.大凶, "暗黒。無計画で動揺しやすい数"),
        New(61, Fortune.大吉, "名利両全。名誉と利益を兼ねる数"),
        New(62, Fortune.凶,   "衰退。信用が下がり下降する数"),
        New(63, Fortune.大吉, "発達繁栄。万物が形を成す数"),
        New(64, Fortune.大凶, "沈滞。骨折り損で破滅に傾く数"),
        New(65, Fortune.大吉, "長寿繁栄。富貴に恵まれる数"),
        New(66, Fortune.大凶, "暗澹。内外不和で進退きわまる数"),
        New(67, Fortune.大吉, "天恵。通達して家門が栄える数"),
        New(68, Fortune.吉,   "発明と創造。周到で成果を出す数"),
        New(69, Fortune.大凶, "動揺。不安定で病弱に傾く数"),
        New(70, Fortune.大凶, "空虚。衰滅と険難に傾く数"),
        New(71, Fortune.半吉, "進取を欠く。要慎重の吉凶相半の数"),
        New(72, Fortune.半吉, "先吉後凶。晩年に注意を要する数"),
        New(73, Fortune.半吉, "平凡。無冠ながら安泰の数"),
        New(74, Fortune.大凶, "沈滞。無策で力を発揮できない数"),
        New(75, Fortune.半吉, "守成。退いて守れば安の数"),
        New(76, Fortune.大凶, "離散。内外不和で破滅に傾く数"),
        New(77, Fortune.半吉, "前半吉後半凶。中年で運が転じる数"),
        New(78, Fortune.半吉, "中年まで吉・晩年に衰える数"),
        New(79, Fortune.大凶, "窮迫。不信と困難の多い数"),
        New(80, Fortune.大凶, "終局。波乱多く隠遁が吉の数"),
        // 81数 還元（再び最大吉）
        New(81, Fortune.大吉, "還元。最大吉に戻り新たに始まる数"),
    };

    /// <summary>号数 → 吉凶エントリ の閲覧用辞書。</summary>
    private static readonly Dictionary<int, KikkyoEntry> _byNumber =
        _entries.ToDictionary(e => e.Number);

    /// <summary>81数に折る。81を超えたら 80 ずつ減らし、1 未満は 1 にする。</summary>
    public static int FoldNumber(int strokes)
    {
        // Subtracting 80 rather than 81 keeps 81 in place and sends 82 back to 2, not 1. So 100
        // becomes 20, 161 becomes 81, and 162 becomes 82 and then 2. The loop repeats until the
        // value is at most 81, so large totals take several passes, and it never overflows because
        // it only subtracts.
        var n = strokes;
        while (n > 81) n -= 80;
        // Zero and negative totals skip the loop and land here. Clamping them to 1 means every
        // int, including int.MinValue, yields a number from 1 to 81.
        return n < 1 ? 1 : n;
    }

    /// <summary>画数から吉凶エントリを引く（81数に折って引く）。</summary>
    public static KikkyoEntry Lookup(int strokes)
    {
        var folded = FoldNumber(strokes);
        // The indexer cannot miss, because the fold always gives 1–81 and _entries holds each of
        // those numbers exactly once. A repeated number there would instead have made ToDictionary
        // throw when the class was first used.
        return _byNumber[folded];
    }

    /// <summary>閲覧用に吉凶表を公開する。</summary>
    public static IReadOnlyList<KikkyoEntry> All => _entries;

    /// <summary>吉凶表の1行（号数・吉凶・意味・流派注記）。</summary>
    /// <param name="Number">号数（1～81）。</param>
    /// <param name="Fortune">吉凶。</param>
    /// <param name="Meaning">表示用の意味・解説。</param>
    /// <param name="Note">流派差などの補足（なければ空）。</param>
    public sealed record KikkyoEntry(int Number, Fortune Fortune, string Meaning, string Note);
}
