/*
 * Builds thirty reading texts once, when the class is first used, by crossing ten sound rows with
 * three themes and joining fixed sentences, then serves them as a list or by key. A separate table
 * maps the first hiragana of a reading to a row label, and that label is also the prefix of every
 * entry key, such as "カ-echo". Static fields are set in the order they appear, so the seed arrays
 * must stay above the list built from them.
 */

namespace SeimeiHandanPro.Text.Library;

/// <summary>音の響き行別読み（データベース。UI/計算と分離）。</summary>
public static class OtoGogyouLibrary
{
    // ===== データ構築 =====

    private sealed record RowSeed(string Row, string Metaphor);
    /// <summary>
    /// One theme: Suffix ends the key, Label names it in headings, and Place and Closing fill the
    /// second and last sentences.
    /// </summary>
    private sealed record KindSeed(string Suffix, string Label, string Place, string Closing);

    /// <summary>各行の印象。</summary>
    private static readonly RowSeed[] Seeds =
    {
        new("ア", "明るく開けた印象"),
        new("カ", "はっきりとした印象"),
        new("サ", "涼やかで滑らかな印象"),
        new("タ", "快活で軽快な印象"),
        new("ナ", "穏やかで親しみやすい印象"),
        new("ハ", "軽やかで開放的な印象"),
        new("マ", "温かく包み込むような印象"),
        new("ヤ", "伸びやかで大らかな印象"),
        new("ラ", "洗練されたリズムの印象"),
        new("ワ", "まとまりのある柔らかな印象"),
    };

    /// <summary>第一印象/呼ばれ方・愛称/響きの余韻の3観点。</summary>
    private static readonly KindSeed[] Kinds =
    {
        new("impression", "第一印象", "初対面の印象", "日々の名乗りで大切に"),
        new("nickname", "呼ばれ方・愛称", "愛称の響き", "挨拶の場面で活かして"),
        new("echo", "響きの余韻", "耳に残る余韻", "呼び名選びの参考に"),
    };

    private static readonly string[] Connectors =
    {
        "は、", "を持つ名は、", "という響きは、", "に触れると、", "を耳にすると、",
    };

    private static readonly string[] Phrases =
    {
        "耳に残る心地よさがあります",
        "覚えてもらいやすくなります",
        "名乗る場面で自然に映えます",
        "空気を静かに和らげます",
        "その場を明るくします",
        "呼びやすさにつながります",
        "話し声の印象を支えます",
        "会話の滑り出しを助けます",
    };

    /// <summary>ア〜ワの10行 × 第一印象/呼ばれ方・愛称/響きの余韻 = 30件。</summary>
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    /// <summary>30件の深読みエントリ。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キーで深読みエントリを引く。</summary>
    public static PremiumReadingEntry? Find(string key) =>
        All.FirstOrDefault(e => e.Key == key);

    /// <summary>読み文字列の先頭かなから音行ラベル（ア/カ/...）を返す。</summary>
    public static string? ClassifyRow(string reading)
    {
        if (string.IsNullOrWhiteSpace(reading)) return null;
        // Surrounding spaces are removed first, so "  たろう" yields 'た' and then "タ"; the check
        // above ensures a character remains.
        var first = reading.Trim()[0];
        // Only hiragana are in the table, so katakana, kanji or small kana such as ゃ return null.
        return RowByKana.TryGetValue(first, out var row) ? row : null;
    }

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        // Counts entries from 0 to 29 across both loops and shifts which connectors and phrases
        // each entry receives.
        var index = 0;
        foreach (var s in Seeds)
        {
            foreach (var k in Kinds)
            {
                var head = $"{s.Row}行の音（{k.Label}）";
                var parts = new List<string>
                {
                    $"{head}は、{s.Metaphor}です。{s.Row}の音が持つ伝統的な性質です。",
                    $"{head}は、{k.Place}にこの色が出やすいとされます。",
                };
                for (var j = 0; j < Phrases.Length; j++)
                {
                    var connector = Connectors[(index + j) % Connectors.Length];
                    // Connectors advance with index while phrases move back by index mod 8, and
                    // adding Phrases.Length keeps the value non-negative; for index 1 and j 0 this
                    // picks "を持つ名は、" and the last phrase.
                    var phrase = Phrases[(j - index % Phrases.Length + Phrases.Length) % Phrases.Length];
                    parts.Add(head + connector + phrase + "。");
                }
                parts.Add($"{head}を、{k.Closing}してください。");
                // Each text holds eleven sentences joined with no separator, and each key such as
                // "ア-impression" is unique because every row and suffix pair occurs once.
                list.Add(new PremiumReadingEntry("音の響き深読み", s.Row + "-" + k.Suffix, $"{s.Row}行の音の深読み（{k.Label}）", string.Concat(parts)));
                index++;
            }
        }
        return list;
    }

    private static readonly Dictionary<char, string> RowByKana = new()
    {
        ['あ'] = "ア", ['い'] = "ア", ['う'] = "ア", ['え'] = "ア", ['お'] = "ア",
        ['か'] = "カ", ['き'] = "カ", ['く'] = "カ", ['け'] = "カ", ['こ'] = "カ",
        ['が'] = "カ", ['ぎ'] = "カ", ['ぐ'] = "カ", ['げ'] = "カ", ['ご'] = "カ",
        ['さ'] = "サ", ['し'] = "サ", ['す'] = "サ", ['せ'] = "サ", ['そ'] = "サ",
        ['ざ'] = "サ", ['じ'] = "サ", ['ず'] = "サ", ['ぜ'] = "サ", ['ぞ'] = "サ",
        ['た'] = "タ", ['ち'] = "タ", ['つ'] = "タ", ['て'] = "タ", ['と'] = "タ",
        ['だ'] = "タ", ['ぢ'] = "タ", ['づ'] = "タ", ['で'] = "タ", ['ど'] = "タ",
        ['な'] = "ナ", ['に'] = "ナ", ['ぬ'] = "ナ", ['ね'] = "ナ", ['の'] = "ナ",
        ['は'] = "ハ", ['ひ'] = "ハ", ['ふ'] = "ハ", ['へ'] = "ハ", ['ほ'] = "ハ",
        ['ば'] = "ハ", ['び'] = "ハ", ['ぶ'] = "ハ", ['べ'] = "ハ", ['ぼ'] = "ハ",
        ['ぱ'] = "ハ", ['ぴ'] = "ハ", ['ぷ'] = "ハ", ['ぺ'] = "ハ", ['ぽ'] = "ハ",
        ['ま'] = "マ", ['み'] = "マ", ['む'] = "マ", ['め'] = "マ", ['も'] = "マ",
        ['や'] = "ヤ", ['ゆ'] = "ヤ", ['よ'] = "ヤ",
        ['ら'] = "ラ", ['り'] = "ラ", ['る'] = "ラ", ['れ'] = "ラ", ['ろ'] = "ラ",
        ['わ'] = "ワ", ['を'] = "ワ", ['ん'] = "ワ",
    };
}
