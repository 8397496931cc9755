/*
 * 商号（屋号）鑑定. The corporate form (株式会社 and the like) is left out unless asked for, each
 * remaining character is resolved with StrokeResolver, and the total strokes are looked up in the
 * 81-number table; the first and last characters are read as auxiliary fortunes.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

/// <summary>
/// Stateless: Analyze builds a new result on every call, from the input, the profile and the
/// optional stroke overrides.
/// </summary>
public static class BusinessNameAnalyzer
{
    /// <summary>
    /// Each form found anywhere in the name is removed at every occurrence, in this order, and adds
    /// one warning; the forms are matched by ordinal comparison.
    /// </summary>
    private static readonly string[] CorporateForms =
    [
        "株式会社", "有限会社", "合同会社", "合資会社", "合名会社",
        "一般社団法人", "一般財団法人", "特定非営利活動法人", "NPO法人",
        "（株）", "(株)", "㈱", "（有）", "(有)", "㈲",
    ];

    public static BusinessNameResult Analyze(
        string input,
        CalculationProfile profile,
        IReadOnlyDictionary<string, int>? overrides = null,
        bool includeCorporateForm = false)
    {
        // A null profile throws, while a null input is treated as an empty name.
        ArgumentNullException.ThrowIfNull(profile);
        var name = (input ?? string.Empty).Trim();
        var warnings = new List<string>();

        var counted = name;
        // With includeCorporateForm true, the corporate form stays in the name, its strokes are
        // counted and no warning is added for it.
        if (!includeCorporateForm)
        {
            foreach (var form in CorporateForms)
            {
                if (counted.Contains(form, StringComparison.Ordinal))
                {
                    counted = counted.Replace(form, string.Empty, StringComparison.Ordinal);
                    warnings.Add($"法人格「{form}」は画数に含めていません。");
                }
            }
        }

        // Every character is resolved as a given-name character, and the warnings list is passed
        // along so the resolver can add its own notes to the same result.
        var characters = NameProfile.SplitChars(counted)
            .Select(c => StrokeResolver.Resolve(c, isSurname: false, profile, overrides, warnings))
            .ToList();
        // An empty name, such as an input that is only "株式会社", still yields a result, with a total
        // of 0 and head and tail strokes of 0.
        if (characters.Count == 0)
        {
            warnings.Add("商号が空です。会社名・屋号を入力してください。");
        }

        // Example: three characters of 10, 5 and 8 strokes give a total of 23, a head of 10 and a
        // tail of 8, and each of these numbers is looked up in the 81-number table.
        int total = characters.Sum(c => c.Strokes);
        var entry = Kikkyo81Master.Lookup(total);
        int head = characters.Count > 0 ? characters[0].Strokes : 0;
        int tail = characters.Count > 0 ? characters[^1].Strokes : 0;

        return new BusinessNameResult(
            Input: name,
            Profile: profile,
            Characters: characters,
            TotalStrokes: total,
            LookupNumber: entry.Number,
            Fortune: entry.Fortune,
            Meaning: entry.Meaning,
            Note: entry.Note,
            Element: SeimeiCodes.ElementOf(total),
            HeadStrokes: head,
            TailStrokes: tail,
            HeadFortune: Kikkyo81Master.Lookup(head).Fortune,
            TailFortune: Kikkyo81Master.Lookup(tail).Fortune,
            BusinessEvaluation: Evaluate(entry.Fortune),
            Warnings: warnings,
            MasterVersion: SeimeiCalculationEngine.MasterVersion);
    }

    /// <summary>
    /// Maps the fortune of the total to the business comment; any other fortune value falls to the
    /// prompt to set strokes for unregistered characters.
    /// </summary>
    private static string Evaluate(Fortune fortune) => fortune switch
    {
        Fortune.大吉 => "事業運は大吉数で、発展と信用を集めやすい商号です",
        Fortune.吉 => "事業運は吉数で、堅実に伸びやすい商号です",
        Fortune.半吉 => "事業運は半吉数で、運営の工夫しだいで安定を築ける商号です",
        Fortune.凶 => "事業運は凶数で、資金繰りや人の縁に丁寧さを要する商号です",
        Fortune.大凶 => "事業運は大凶数で、屋号の見直しや補助の通称も検討したい商号です",
        _ => "事業運は未確定です。未登録の文字の画数を指定してください",
    };
}
