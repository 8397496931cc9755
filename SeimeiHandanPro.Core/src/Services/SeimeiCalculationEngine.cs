/*
 * Scores a name from its resolved characters. It builds five grids (optionally adding the fixed
 * reisu of 1 to 天格 and 地格 for one-character parts), takes the sansai from the grid elements and
 * the yin-yang pattern from the characters, and weights the grid and sansai fortunes into an
 * overall verdict. SuggestGivenNames reuses the same grid, sansai and weighting helpers over
 * brute-forced stroke combinations for a fixed surname. Analyze compares two finished charts by
 * the five-element relation of each grid pair plus both sansai fortunes.
 */
using System.Collections.Generic;
using System.Linq;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// 姓名判断の鑑定エンジン。
///
/// 流派の方針：
/// - 五格（天格・人格・地格・外格・総格）と三才配置（天格・人格・地格の五行）を中心に判断する。
/// - 霊数は「補正項目」として選択制にできる。採用する場合は天格・地格（したがって三才）に霊数を加えて計算する。
/// </summary>
public sealed class SeimeiCalculationEngine : ISeimeiCalculationEngine
{
    public SeimeiChart Calculate(NameProfile profile, CalculationProfile calc)
    {
        var warnings = new List<string>();
        (IReadOnlyList<Character> surname, IReadOnlyList<Character> given) =
            StrokeResolver.ResolveName(profile, calc, warnings);

        // An empty surname does not stop the calculation; the chart is still built and the message
        // is only added to the warnings.
        if (surname.Count == 0)
        {
            warnings.Add("姓が空です。氏名を確認してください。");
        }

        var grids = BuildGrids(surname, given, calc);
        var sansai = BuildSansai(grids);
        var inYou = BuildInYou(surname, given);
        // This is the plain character sum with no reisu, the same value BuildGrids uses for the 総格
        // grid.
        int totalStrokes = surname.Concat(given).Sum(c => c.Strokes);
        var overall = ComputeOverall(grids, sansai);

        return new SeimeiChart(
            Input: profile,
            Profile: calc,
            SurnameCharacters: surname,
            GivenCharacters: given,
            Grids: grids,
            Sansai: sansai,
            InYou: inYou,
            TotalStrokes: totalStrokes,
            OverallFortune: overall,
            Warnings: warnings,
            MasterVersion: MasterVersion);
    }

    #region 五格の構成

    public const string MasterVersion = "seimei-master-2026-06-17";

    /// <summary>霊数（補正採用時の固定値）</summary>
    private const int Reisu = 1;

    private static FiveGrids BuildGrids(IReadOnlyList<Character> surname, IReadOnlyList<Character> given, CalculationProfile calc)
    {
        bool useReisu = calc.Reisu == ReisuMode.Enabled;

        int surnameTotal = surname.Sum(c => c.Strokes);
        int givenTotal = given.Sum(c => c.Strokes);
        int rawTotal = surnameTotal + givenTotal;

        // ---- 天格（姓＋天霊）／地格（名＋地霊）の素計 ----
        // 1字姓・1字名には固定霊数1画を補う（霊数ありの場合のみ。三才にも霊数を加える）
        bool surnameSingle = surname.Count == 1;
        bool givenSingle = given.Count == 1;
        // Reisu applies per side only when it is enabled and that side has exactly one character.
        // Example: surname of one 8-stroke character, given name of 5 and 6 strokes, reisu on: 天格
        // = 8+1 = 9, 地格 = 11 with no reisu, 人格 = 8+5 = 13, 総格 = 19.
        int heavenReisu = useReisu && surnameSingle ? Reisu : 0;
        int earthReisu = useReisu && givenSingle ? Reisu : 0;

        int heavenStrokes = surnameTotal + heavenReisu;
        int earthStrokes = givenTotal + earthReisu;

        // ---- 人格（姓末＋名頭） ----
        int surnameTail = surname.Count > 0 ? surname[^1].Strokes : 0;
        // With an empty surname or given name the missing side counts as 0 strokes.
        int givenHead = given.Count > 0 ? given[0].Strokes : 0;
        int personStrokes = surnameTail + givenHead;

        // ---- 外格 ----
        int totalStrokes = rawTotal;
        // Both modes count reisu in 外格 even though 総格 excludes it. Continuing the example:
        // TotalMinusPerson gives (19+1+0)−13 = 7, while HeadPlusTail gives (8+1)+6 = 15. Any other
        // mode value falls back to TotalMinusPerson.
        int outerStrokes = calc.Gaikaku switch
        {
            GaikakuMode.TotalMinusPerson => (rawTotal + heavenReisu + earthReisu) - personStrokes,
            GaikakuMode.HeadPlusTail => HeadPlusTail(surname, given, heavenReisu, earthReisu),
            _ => (rawTotal + heavenReisu + earthReisu) - personStrokes
        };

        var heaven = MakeGrid(GridKind.Heaven, heavenStrokes, NoteFor(GridKind.Heaven, heavenReisu));
        var person = MakeGrid(GridKind.Person, personStrokes, string.Empty);
        var earth = MakeGrid(GridKind.Earth, earthStrokes, NoteFor(GridKind.Earth, earthReisu));
        var outer = MakeGrid(GridKind.Outer, outerStrokes, calc.Gaikaku == GaikakuMode.HeadPlusTail ? "外格=姓頭+名尾" : "外格=総格−人格");
        var total = MakeGrid(GridKind.Total, totalStrokes, "総格に霊数は加えない");

        return new FiveGrids(heaven, person, earth, outer, total);
    }

    /// <summary>姓頭＋名尾による外格（1字姓・1字名にも個別霊数を補う）</summary>
    private static int HeadPlusTail(IReadOnlyList<Character> surname, IReadOnlyList<Character> given, int heavenReisu, int earthReisu)
    {
        // An empty side falls back to its reisu value, which is always 0 here, because reisu is
        // only set for a one-character side.
        int head = surname.Count > 0 ? surname[0].Strokes : heavenReisu;
        int tail = given.Count > 0 ? given[^1].Strokes : earthReisu;

        if (surname.Count == 1)
        {
            head += heavenReisu;
        }

        if (given.Count == 1)
        {
            tail += earthReisu;
        }

        return head + tail;
    }

    private static string NoteFor(GridKind kind, int reisu)
    {
        // Only a side that actually received reisu gets an explanatory note.
        if (reisu <= 0)
        {
            return string.Empty;
        }

        return $"{SeimeiCodes.Kanji(kind)}に霊数{reisu}を補正（1字{(kind == GridKind.Heaven ? "姓" : "名")}）";
    }

    private static GridValue MakeGrid(GridKind kind, int strokes, string extraNote)
    {
        var entry = Kikkyo81Master.Lookup(strokes);
        // The reisu or mode note comes first, and the lookup table's note is joined after it with
        // "／" only when both are non-empty.
        string note = string.IsNullOrEmpty(extraNote) ? entry.Note : (string.IsNullOrEmpty(entry.Note) ? extraNote : extraNote + "／" + entry.Note);
        return new GridValue(
            Kind: kind,
            Strokes: strokes,
            LookupNumber: entry.Number,
            Fortune: entry.Fortune,
            Element: SeimeiCodes.ElementOf(strokes),
            InYou: SeimeiCodes.InYouOf(strokes),
            Meaning: entry.Meaning,
            Note: note);
    }
    #endregion

    #region 三才

    /// <summary>三才配置を表から引き、表にない組み合わせは機械式で吉凶を求める</summary>
    private static Sansai BuildSansai(FiveGrids grids)
    {
        var heaven = grids.Heaven.Element;
        var person = grids.Person.Element;
        var earth = grids.Earth.Element;

        // Table entries take precedence; the mechanical rule is used only when the element triple
        // is not in the table.
        var table = SansaiTable.Lookup(heaven, person, earth);
        if (table is not null)
        {
            return new Sansai(heaven, person, earth, table.Fortune, table.Pattern,
                $"三才{table.Pattern}：{table.Keyword}");
        }

        // 組み合わせに現れない場合のみ、機械式で求める
        var (fortune, keyword) = SansaiTable.Mechanical(heaven, person, earth);
        string pattern = SeimeiCodes.Kanji(heaven) + SeimeiCodes.Kanji(person) + SeimeiCodes.Kanji(earth);
        return new Sansai(heaven, person, earth, fortune, pattern, $"三才{pattern}：{keyword}");
    }
    #endregion

    #region 陰陽配列

    /// <summary>
    /// 姓名全体の陰陽配列から吉凶を判断する。
    /// 全陽・全陰は偏り過多で凶寄りに判定する。
    /// </summary>
    public static InYouLayout BuildInYou(IReadOnlyList<Character> surname, IReadOnlyList<Character> given)
    {
        var layout = surname.Concat(given).Select(c => c.InYou).ToList();
        // Yang is shown as ○; every other value, including anything not 陽, is shown as ●.
        string display = string.Concat(layout.Select(x => x == InYouKind.陽 ? "○" : "●"));

        if (layout.Count == 0)
        {
            return new InYouLayout(layout, display, Fortune.未確定, "陰陽：文字なし");
        }

        bool allYou = layout.All(x => x == InYouKind.陽);
        bool allIn = layout.All(x => x == InYouKind.陰);

        // 姓の末字と名の頭字の切替（交互性）
        bool alternates = surname.Count > 0 && given.Count > 0 &&
                          surname[^1].InYou != given[0].InYou;

        // All-same is checked first, so a single-character name, or a name whose characters are
        // all yang or all yin, is always 凶 whatever happens at the surname/given boundary.
        // Otherwise a switch between the last surname character and the first given character
        // gives 吉, and anything else gives 半吉.
        if (allYou || allIn)
        {
            return new InYouLayout(layout, display, Fortune.凶, "陰陽：" + (allYou ? "全陽" : "全陰") + "（偏り過多・凶寄り）");
        }

        if (alternates)
        {
            return new InYouLayout(layout, display, Fortune.吉, "陰陽：適度に交互で姓尾・名頭が切替（吉要素）");
        }

        return new InYouLayout(layout, display, Fortune.半吉, "陰陽：混在");
    }
    #endregion

    #region 総合吉凶

    /// <summary>五格・三才からの総合吉凶（参考値）。</summary>
    private static Fortune ComputeOverall(FiveGrids grids, Sansai sansai)
    {
        // The weights 3+2+1+1+2 add up to 9, so dividing by maxScore gives a weighted average from
        // −2 to 2; 天格 is left out. Example: all five inputs 吉 gives 9/9 = 1.0, which is 吉; 人格 and
        // 総格 大吉 with the rest 吉 gives (6+4+1+1+2)/9 ≈ 1.56, which is 大吉.
        int score =
            FortuneScore(grids.Person.Fortune) * 3 +
            FortuneScore(grids.Total.Fortune) * 2 +
            FortuneScore(grids.Outer.Fortune) +
            FortuneScore(grids.Earth.Fortune) +
            FortuneScore(sansai.Fortune) * 2;
        var maxScore = 9;

        double avg = (double)score / maxScore;
        return ScoreToFortune(avg);
    }

    private static int FortuneScore(Fortune f) => f switch
    {
        Fortune.大吉 => 2,
        Fortune.吉 => 1,
        Fortune.半吉 => 0,
        Fortune.凶 => -1,
        Fortune.大凶 => -2,
        _ => 0
    };

    /// <summary>
    /// The bands are symmetric around 0: exactly 0.4 counts as 吉, but exactly −0.4 falls to 凶.
    /// </summary>
    private static Fortune ScoreToFortune(double avg) => avg switch
    {
        >= 1.3 => Fortune.大吉,
        >= 0.4 => Fortune.吉,
        > -0.4 => Fortune.半吉,
        > -1.3 => Fortune.凶,
        _ => Fortune.大凶
    };
    #endregion

    #region 命名候補

    /// <summary>
    /// 姓を固定し、名の画数を調整して五格バランスの良い候補を複数提示する。
    /// 画数の組合せで候補を生成して、五格・三才の配置の良さで採点する。
    /// </summary>
    public IReadOnlyList<NamingCandidate> SuggestGivenNames(NameProfile surname, CalculationProfile calc, NamingRequest request)
    {
        var warnings = new List<string>();
        // Only the surname is resolved, with the given name blanked; the warnings collected here
        // are discarded.
        var (surnameChars, _) = StrokeResolver.ResolveName(surname with { GivenName = string.Empty }, calc, warnings);

        // A surname containing any unresolved character yields no candidates, since every grid
        // depends on the surname strokes.
        if (surnameChars.Count == 0 || surnameChars.Any(c => c.IsUnknown))
        {
            return System.Array.Empty<NamingCandidate>();
        }

        // GivenCharCount is clamped to 1–3 and used as the exact number of given-name characters.
        // The stroke range is at least 1, and its upper bound is never below its lower bound.
        int charCount = System.Math.Clamp(request.GivenCharCount, 1, 3);
        int strokeMin = System.Math.Max(1, request.MinStrokePerChar);
        int strokeMax = System.Math.Max(strokeMin, request.MaxStrokePerChar);
        var avoid = request.AvoidNumbers is null ? new HashSet<int>() : new HashSet<int>(request.AvoidNumbers);

        var candidates = new List<NamingCandidate>();
        foreach (var combo in EnumerateCombos(charCount, strokeMin, strokeMax))
        {
            var given = combo.Select(s => new Character(string.Empty, string.Empty, s, StrokeSource.Manual, "naming")).ToList();
            var grids = BuildGrids(surnameChars, given, calc);

            // A candidate is dropped if any grid's lookup number or raw stroke count appears in
            // the avoid list.
            bool hitsAvoid = grids.All.Any(g => avoid.Contains(g.LookupNumber) || avoid.Contains(g.Strokes));
            if (hitsAvoid)
            {
                continue;
            }

            var sansai = BuildSansai(grids);
            if (request.RequireSansaiKichi && !IsKichi(sansai.Fortune))
            {
                continue;
            }

            // 天格 is exempt because it depends only on the fixed surname and reisu. It is the same
            // for every candidate, so rejecting on it would discard all of them or none.
            bool hasSerious = grids.All.Any(g => g.Kind != GridKind.Heaven && IsKyou(g.Fortune));
            if (hasSerious)
            {
                continue;
            }

            int score = NamingScore(grids, sansai);
            var overall = ComputeOverall(grids, sansai);
            string label = $"名{string.Join("-", combo)}画／人格{grids.Person.Strokes}({grids.Person.Fortune}) " +
                           $"総格{grids.Total.Strokes}({grids.Total.Fortune}) 三才{sansai.Pattern}({sansai.Fortune})";
            candidates.Add(new NamingCandidate(combo, grids, sansai, score, overall, label));
        }

        // Ties on score go to the lower total given-name strokes; at least one result is returned
        // whenever any candidate survives the filters.
        return candidates
            .OrderByDescending(c => c.Score)
            .ThenBy(c => c.GivenStrokes.Sum())
            .Take(System.Math.Max(1, request.MaxResults))
            .ToList();
    }

    private static IEnumerable<IReadOnlyList<int>> EnumerateCombos(int n, int min, int max)
    {
        int[] current = new int[n];
        IEnumerable<IReadOnlyList<int>> Recurse(int idx)
        {
            if (idx == n)
            {
                // The shared buffer is overwritten as the recursion continues, so each finished
                // combination must be cloned before it is yielded. Combinations come in
                // lexicographic order, (max−min+1)^n in all; for example, 2 characters of 1–20
                // strokes give 400.
                yield return (int[])current.Clone();
                yield break;
            }

            for (int s = min; s <= max; s++)
            {
                current[idx] = s;
                foreach (var c in Recurse(idx + 1))
                {
                    yield return c;
                }
            }
        }

        return Recurse(0);
    }

    private static int NamingScore(FiveGrids grids, Sansai sansai)
    {
        // The weights add up to 100, so the weighted sum runs from −200 to 200. Adding 200 and
        // dividing by 4 maps it onto 0–100. Example: everything 吉 gives 100+200 = 300, which is a
        // score of 75; everything 半吉 gives 50.
        int raw =
            FortuneScore(grids.Person.Fortune) * 30 +
            FortuneScore(grids.Total.Fortune) * 20 +
            FortuneScore(grids.Outer.Fortune) * 10 +
            FortuneScore(grids.Earth.Fortune) * 10 +
            FortuneScore(sansai.Fortune) * 30 + 200; // 元々の偏りを 0〜100 へ

        return System.Math.Clamp((int)System.Math.Round(raw / 4d), 0, 100);
    }

    private static bool IsKichi(Fortune f) => f is Fortune.大吉 or Fortune.吉;

    private static bool IsKyou(Fortune f) => f is Fortune.凶 or Fortune.大凶;
    #endregion

    #region 相性

    /// <summary>主命式どうしを五格中心に比較する（補助）</summary>
    public SeimeiCompatibilityResult Analyze(SeimeiChart a, SeimeiChart b)
    {
        var highlights = new List<string>();

        var elemA = a.Grids.Person.Element;
        var elemB = b.Grids.Person.Element;
        int personHarmony = ElementHarmony(elemA, elemB, "人格", highlights);

        var elemTotalA = a.Grids.Total.Element;
        var elemTotalB = b.Grids.Total.Element;
        int totalHarmony = ElementHarmony(elemTotalA, elemTotalB, "総格", highlights);

        int heavenHarmony = ElementHarmony(a.Grids.Heaven.Element, b.Grids.Heaven.Element, "天格", highlights);
        int earthHarmony = ElementHarmony(a.Grids.Earth.Element, b.Grids.Earth.Element, "地格", highlights);
        int outerHarmony = ElementHarmony(a.Grids.Outer.Element, b.Grids.Outer.Element, "外格", highlights);

        // 双方の三才配置の吉凶点を平均する
        int sansaiHarmony = (SansaiFortuneScore(a.Sansai.Fortune) + SansaiFortuneScore(b.Sansai.Fortune)) / 2;
        highlights.Add(
            $"三才配置：{a.DisplayName}は{a.Sansai.Pattern}（{a.Sansai.Fortune}）、{b.DisplayName}は{b.Sansai.Pattern}（{b.Sansai.Fortune}）— " +
            "天格・人格・地格の五行連関による土台の安定度（参考値）");
        // The weights 3+2+2+1+1+1 add up to 10, so this is a weighted average of values that are
        // each at most 95. Example: every element pair 比和 (75) and both sansai 吉 (78) gives 756/10
        // = 75.6, which rounds to 76 and falls in the 吉 band. Math.Round rounds halves to even.
        int score = System.Math.Clamp((int)System.Math.Round((personHarmony * 3 + totalHarmony * 2 + sansaiHarmony * 2 +
                       earthHarmony + outerHarmony + heavenHarmony) / 10d), 0, 100);

        var fortune = score switch
        {
            >= 80 => Fortune.大吉,
            >= 60 => Fortune.吉,
            >= 45 => Fortune.半吉,
            >= 25 => Fortune.凶,
            _ => Fortune.大凶
        };

        string summary = $"{a.DisplayName} と {b.DisplayName} の相性は{fortune}（スコア{score}）。" +
                         "五格（天格・人格・地格・外格・総格）の五行相性と、三才配置（天格・人格・地格の連関）の吉凶から算定しています（参考値）。";

        return new SeimeiCompatibilityResult(
            A: a,
            B: b,
            Score: score,
            Fortune: fortune,
            Highlights: highlights,
            Summary: summary,
            PersonScore: personHarmony,
            TotalScore: totalHarmony,
            HeavenScore: heavenHarmony,
            EarthScore: earthHarmony,
            OuterScore: outerHarmony,
            SansaiScore: sansaiHarmony);
    }

    /// <summary>三才配置の吉凶点（大吉なら95・凶なら32 など）</summary>
    private static int SansaiFortuneScore(Fortune f) => f switch
    {
        Fortune.大吉 => 95,
        Fortune.吉 => 78,
        Fortune.半吉 => 60,
        Fortune.凶 => 32,
        Fortune.大凶 => 12,
        _ => 55
    };

    private static int ElementHarmony(FiveElement x, FiveElement y, string label, List<string> highlights)
    {
        // The checks run in order: same element, then generating in either direction, then
        // overcoming in either direction, then neutral. Direction does not matter, so the result
        // is the same with x and y swapped.
        if (x == y)
        {
            highlights.Add($"{label}：同じ{SeimeiCodes.Kanji(x)}（比和）で価値観が近い");
            return 75;
        }

        if (SeimeiCodes.Generates(x, y) || SeimeiCodes.Generates(y, x))
        {
            highlights.Add($"{label}：{SeimeiCodes.Kanji(x)}と{SeimeiCodes.Kanji(y)}が相生で支え合う");
            return 90;
        }

        if (SeimeiCodes.Overcomes(x, y) || SeimeiCodes.Overcomes(y, x))
        {
            highlights.Add($"{label}：{SeimeiCodes.Kanji(x)}と{SeimeiCodes.Kanji(y)}が相剋で緊張が生じやすい");
            return 30;
        }

        highlights.Add($"{label}：{SeimeiCodes.Kanji(x)}と{SeimeiCodes.Kanji(y)}は中立");
        return 55;
    }
    #endregion
}
