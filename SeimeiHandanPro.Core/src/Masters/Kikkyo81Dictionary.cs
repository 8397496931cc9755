/*
 * Turns each stroke-count entry from Kikkyo81Master into a richer dictionary entry, keeping its
 * number, fortune grade, meaning and note and adding explanation texts chosen by the grade. The
 * full list and a number-keyed index are built lazily, once, on first use; the index is derived
 * from the list. Lookup folds the number and reads the index, and Search either returns
 * everything, one entry by number, or a keyword filter over the list.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 1〜81 の画数ごとの吉凶辞典。
/// <para>
/// 評価は <see cref="Kikkyo81Master"/> の吉凶のまま、解説文は吉凶区分に応じて補足する。
/// </para>
/// </summary>
public static class Kikkyo81Dictionary
{
    public sealed record DictionaryEntry(
        int Number,
        Fortune Fortune,
        string Meaning,
        string Overview,
        string Personality,
        string Family,
        string Career,
        string Caution,
        string Note)
    {
        /// <summary>
        /// Any Fortune value outside the five named grades is labelled 中立, and the text builders
        /// below fall back to their neutral wording the same way.
        /// </summary>
        public string FortuneLabel => Fortune switch
        {
            Fortune.大吉 => "大吉",
            Fortune.吉 => "吉",
            Fortune.半吉 => "半吉",
            Fortune.凶 => "凶",
            Fortune.大凶 => "大凶",
            _ => "中立",
        };
    }

    private static readonly Lazy<IReadOnlyList<DictionaryEntry>> _entries = new(Build);
    /// <summary>
    /// ToDictionary throws if the master ever yields two entries with the same number, so numbers
    /// must be unique.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<int, DictionaryEntry>> _byNumber = new(() =>
        _entries.Value.ToDictionary(e => e.Number));

    public static IReadOnlyList<DictionaryEntry> All => _entries.Value;

    public static DictionaryEntry Lookup(int number)
    {
        // The folded value must be a number that Build produced; otherwise the indexer throws
        // KeyNotFoundException.
        int n = Kikkyo81Master.FoldNumber(number);
        return _byNumber.Value[n];
    }

    public static IReadOnlyList<DictionaryEntry> Search(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            // A null, empty or whitespace-only query returns the same shared list as All rather
            // than a copy.
            return All;
        }

        string q = query.Trim();
        // Only 1 to 81 short-circuits to a single entry; a numeric query such as "82" is not
        // folded here and falls through to the keyword search instead.
        if (int.TryParse(q, out int num) && num >= 1 && num <= 81)
        {
            return new[] { Lookup(num) };
        }

        // Family, Caution and Note are not searched. Matching is ordinal and case-insensitive, so
        // "吉" matches the labels 大吉, 吉 and 半吉 alike.
        return All
            .Where(e =>
                e.Meaning.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.Overview.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.Personality.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.Career.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                e.FortuneLabel.Contains(q, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    private static IReadOnlyList<DictionaryEntry> Build()
    {
        var list = new List<DictionaryEntry>(81);
        // Sorting makes All ascend by number whatever order the master returns.
        foreach (Kikkyo81Master.KikkyoEntry e in Kikkyo81Master.All.OrderBy(e => e.Number))
        {
            list.Add(new DictionaryEntry(
                e.Number,
                e.Fortune,
                e.Meaning,
                Overview: Overview(e.Fortune, e.Meaning),
                Personality: Personality(e.Fortune),
                Family: Family(e.Fortune),
                Career: Career(e.Fortune),
                Caution: Caution(e.Fortune),
                Note: e.Note));
        }

        return list;
    }

    /// <summary>
    /// The trimmed meaning is spliced mid-sentence, so its trailing period and final 数 are removed
    /// to avoid doubled endings.
    /// </summary>
    private static string Overview(Fortune f, string meaning) => f switch
    {
        Fortune.大吉 => $"発展・安定の力が強い数。{TrimMeaning(meaning)}とされ、土台がしっかり整いやすい",
        Fortune.吉 => $"堅実に伸びる良い数。{TrimMeaning(meaning)}とされ、努力が実を結びやすい",
        Fortune.半吉 => $"良い面と注意したい面が同居する数。{TrimMeaning(meaning)}とされ、扱い方で活きてくる",
        Fortune.凶 => $"波が出やすい数。{TrimMeaning(meaning)}とされ、足元を固める意識が安定につながる",
        Fortune.大凶 => $"課題の出やすい数とされる。{TrimMeaning(meaning)}。決めつけではなく、丁寧に手をかける目印として読む",
        _ => $"吉凶方向が分かれやすい数。{TrimMeaning(meaning)}",
    };

    private static string Personality(Fortune f) => f switch
    {
        Fortune.大吉 => "芯が強くまとめ役になりやすい。周囲の信頼を集めやすい気質",
        Fortune.吉 => "まじめで安定感があり、地道に努力を続けられる気質",
        Fortune.半吉 => "感受性豊かで多面的だが、気分の波も出やすい振れ幅のある気質",
        Fortune.凶 => "内に強い思いを秘めるタイプ。自分のペースを大切にすると持ち味が活きる",
        Fortune.大凶 => "独自の感性と粘りがある一方、無理を抱え込みやすい。人に頼る習慣が支えになる",
        _ => "個性が出やすい気質（評価は流派差あり）",
    };

    /// <summary>
    /// Only 大吉 and 吉 share the favourable text; 凶, 大凶 and unknown grades all get the same
    /// cautionary wording.
    /// </summary>
    private static string Family(Fortune f) => f switch
    {
        Fortune.大吉 or Fortune.吉 => "家庭・対人の縁に恵まれやすく、周囲の支えを受けやすい",
        Fortune.半吉 => "縁に好不調の波が出やすい。合う相手とじっくり関係を育てると安定する",
        _ => "対人で気疲れしやすい面があるので、信頼できる少数と深く付き合うと心が落ち着く",
    };

    private static string Career(Fortune f) => f switch
    {
        Fortune.大吉 => "独立・統率や責任ある立場で力を発揮しやすい。事業運も比較的安定",
        Fortune.吉 => "信用を積み上げる仕事・専門職で着実に評価されやすい",
        Fortune.半吉 => "才覚はあるが波もある。得意分野に絞り、堅実な働き方を組み合わせると活きる",
        Fortune.凶 => "無理な拡大より本業の安定を柱に。信頼できる仲間と組むと支えになる",
        Fortune.大凶 => "急がず足元を固める働き方が向く。屋号・通称を吉数で持つ補正も一案",
        _ => "持ち味が活きる持ち場を選ぶのが第一（評価は流派差あり）",
    };

    private static string Caution(Fortune f) => f switch
    {
        Fortune.大吉 => "強みに頼りすぎず、周囲への配慮を忘れないこと",
        Fortune.吉 => "堅実さゆえの慎重さが過ぎないよう、機を逃さないこと",
        Fortune.半吉 => "気分や運気の波に振り回されないよう、判断軸を持つこと",
        Fortune.凶 => "焦りと無理を避け、健康・人間関係の足元を大切にすること",
        Fortune.大凶 => "一人で抱え込まず、早めに人の助けを受け入れること。重要な決定は慎重に",
        _ => "流派により吉凶評価が分かれるため、傾向の目安として読むこと",
    };

    private static string TrimMeaning(string meaning)
    {
        // TrimEnd strips any run of these characters, and then at most one trailing 数 is cut, so
        // "発展する数。" becomes "発展する".
        string s = meaning.TrimEnd('。', '.', ' ');
        if (s.EndsWith("数", StringComparison.Ordinal))
        {
            s = s[..^1];
        }

        return s;
    }
}
