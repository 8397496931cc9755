/*
 * Turns computed name charts into ordered report rows of category, label, value and note, either
 * for one person or for two people plus their compatibility scores. It also validates the intake
 * text fields and turns them into a ReadingRequest, and it fills the customer list. The intake
 * properties are shared state: ApplyCustomerToIntake writes them from a chosen customer and
 * BuildReadingRequestFromIntake reads them back, with SplitName splitting both names and readings.
 * LoadCustomers must finish filling Customers before it rebuilds GroupMembers, since that list
 * mirrors Customers.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Presentation.Models;

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // ---- 報告書本文の生成 ----

    public static IReadOnlyList<ReadingLineDto> BuildReportLines(SeimeiChart chart)
    {
        var lines = new List<ReadingLineDto>();

        // Rows follow the order of chart.Grids.All. InYou 0 prints as 陽 and any other value as 陰.
        foreach (var g in chart.Grids.All)
        {
            lines.Add(new ReadingLineDto("五格", g.KindName, $"{g.Strokes}画（{g.Fortune}）",
                $"81数理No.{g.LookupNumber}・{SeimeiCodes.Kanji(g.Element)}・{(g.InYou == 0 ? "陽" : "陰")}／{g.Meaning}"));
        }

        // These fixed rows always come after the grid rows, so the report order is grids, 三才, 陰陽,
        // 総合, life stages, characters, warnings, then guide lines.
        lines.Add(new ReadingLineDto("三才", chart.Sansai.Pattern, chart.Sansai.Fortune.ToString(), chart.Sansai.Note));
        lines.Add(new ReadingLineDto("陰陽", chart.InYou.Pattern, chart.InYou.Fortune.ToString(), chart.InYou.Note));
        lines.Add(new ReadingLineDto("総合", "総合判定", chart.OverallFortune.ToString(), $"総画 {chart.TotalStrokes}画"));

        foreach (var row in ChartPresenter.BuildLifeStageRows(chart))
            lines.Add(new ReadingLineDto("五運", row.StageName + "（" + row.KindName + "）", $"{row.Strokes}画（{row.Fortune}）", row.AgeBand + "／" + row.Story));

        // The shown glyph falls back to InputGlyph when Glyph is null or empty, so a character
        // still gets a label.
        foreach (var c in chart.AllCharacters)
            lines.Add(new ReadingLineDto("画数", (c.IsSurname ? "姓" : "名") + "「" + (string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph) + "」",
                $"{c.Strokes}画", ChartPresenter.SourceLabel(c.Source) + "／" + c.SourceNote));

        // Each warning becomes its own row, with a dash in the value column because it carries no
        // score.
        foreach (var w in chart.Warnings)
            lines.Add(new ReadingLineDto("確認事項", "注意", "—", w));

        lines.AddRange(BuildGokakuGuideLines(chart));
        return lines;
    }

    /// <summary>
    /// Two-person compatibility. The report contains both people's charts too.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildCompatibilityReportLines(SeimeiChart chartA, SeimeiChart chartB, SeimeiCompatibilityResult result)
    {
        // A blank display name falls back to a fixed label, so every row still names its person.
        var aName = string.IsNullOrWhiteSpace(chartA.DisplayName) ? "Aさん" : chartA.DisplayName;
        var bName = string.IsNullOrWhiteSpace(chartB.DisplayName) ? "Bさん" : chartB.DisplayName;
        var lines = new List<ReadingLineDto>();

        // This local function appends to the captured list, so all of A's rows come before all of
        // B's.
        void AddPerson(string label, SeimeiChart c)
        {
            foreach (var g in c.Grids.All)
                lines.Add(new ReadingLineDto(g.KindName, label + "の" + g.KindName, $"{g.Strokes}画（{g.Fortune}）",
                    $"{SeimeiCodes.Kanji(g.Element)}・{(g.InYou == 0 ? "陽" : "陰")}／{g.Meaning}"));
            lines.Add(new ReadingLineDto("三才", label + "の三才配置", c.Sansai.Pattern, $"{c.Sansai.Fortune}／{c.Sansai.Note}"));
        }
        AddPerson(aName, chartA);
        AddPerson(bName, chartB);

        // Each score row pairs the same grid from both charts. GradeOf turns the score into grade
        // text, but the overall row uses result.Fortune instead.
        lines.Add(new ReadingLineDto("相性", "人格の相性", $"{result.PersonScore}点（{GradeOf(result.PersonScore)}）",
            SeimeiCodes.Kanji(chartA.Grids.Person.Element) + "×" + SeimeiCodes.Kanji(chartB.Grids.Person.Element)));
        lines.Add(new ReadingLineDto("相性", "総格の相性", $"{result.TotalScore}点（{GradeOf(result.TotalScore)}）",
            SeimeiCodes.Kanji(chartA.Grids.Total.Element) + "×" + SeimeiCodes.Kanji(chartB.Grids.Total.Element)));
        lines.Add(new ReadingLineDto("相性", "天格の相性", $"{result.HeavenScore}点（{GradeOf(result.HeavenScore)}）",
            SeimeiCodes.Kanji(chartA.Grids.Heaven.Element) + "×" + SeimeiCodes.Kanji(chartB.Grids.Heaven.Element)));
        lines.Add(new ReadingLineDto("相性", "地格の相性", $"{result.EarthScore}点（{GradeOf(result.EarthScore)}）",
            SeimeiCodes.Kanji(chartA.Grids.Earth.Element) + "×" + SeimeiCodes.Kanji(chartB.Grids.Earth.Element)));
        lines.Add(new ReadingLineDto("相性", "外格の相性", $"{result.OuterScore}点（{GradeOf(result.OuterScore)}）",
            SeimeiCodes.Kanji(chartA.Grids.Outer.Element) + "×" + SeimeiCodes.Kanji(chartB.Grids.Outer.Element)));
        lines.Add(new ReadingLineDto("相性", "三才配置の相性", $"{result.SansaiScore}点（{GradeOf(result.SansaiScore)}）",
            chartA.Sansai.Pattern + "×" + chartB.Sansai.Pattern));
        lines.Add(new ReadingLineDto("相性", "総合相性", $"{result.Score}点（{result.Fortune}）", result.Summary));

        // Each highlight becomes a row with an empty note column.
        foreach (var h in result.Highlights)
            lines.Add(new ReadingLineDto("相性", "所見", h, ""));
        return lines;
    }

    /// <summary>
    /// On failure this returns null and sets error. On success error stays null.
    /// </summary>
    public SeimeiHandanPro.Application.Readings.ReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        // Only the surname is required, so the given name and both readings may be empty strings.
        var surname = IntakeSurname?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(surname))
        {
            error = "姓を入力してください。";
            return null;
        }

        var given = IntakeGivenName?.Trim() ?? "";
        var surnameReading = IntakeSurnameReading?.Trim() ?? "";
        var givenReading = IntakeGivenReading?.Trim() ?? "";
        var theme = string.IsNullOrWhiteSpace(IntakeThemeText) ? "総合" : IntakeThemeText.Trim();

        // A date that fails to parse becomes null rather than raising an error.
        DateOnly? birth = null;
        if (TryParseDate(IntakeBirthDateText, out var d)) birth = d;

        // The trial range check applies only when a date parsed, so an empty or unreadable date
        // does not reach it.
        if (IsTrial && birth.HasValue && !FortuneKit.Licensing.TrialInputPolicy.IsAllowed(birth.Value))
        {
            error = FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage;
            return null;
        }

        // Only the exact texts 男, 男性, 女 and 女性 map to a gender. Anything else, such as "M",
        // becomes Unknown.
        var gender = IntakeGenderText.Trim() switch
        {
            "男" or "男性" => FortuneKit.Domain.Gender.Male,
            "女" or "女性" => FortuneKit.Domain.Gender.Female,
            _ => FortuneKit.Domain.Gender.Unknown
        };

        // An empty override map goes into the request as null rather than as an empty dictionary.
        var overrides = ParseStrokeOverrides(IntakeStrokeOverridesText);

        return new SeimeiHandanPro.Application.Readings.ReadingRequest(
            surname, given,
            surnameReading, givenReading,
            SelectedRuleSetId, theme, birth, gender,
            overrides.Count == 0 ? null : overrides);
    }

    /// <summary>
    /// Entries are split on comma, 、, semicolon or a line break, and each entry splits only at its
    /// first = : ＝ or ：. For example, "高=10、橋：16" gives {高:10, 橋:16}. An entry like "a=b=c" keeps
    /// "b=c" as its value, which fails to parse and is skipped. Values of zero or below are
    /// dropped, and a later duplicate glyph overwrites an earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, int> ParseStrokeOverrides(string? text)
    {
        var map = new Dictionary<string, int>();
        if (string.IsNullOrWhiteSpace(text)) return map;
        foreach (var part in text.Split(new[] { ',', '、', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = part.Split(new[] { '=', ':', '＝', '：' }, 2);
            if (kv.Length != 2) continue;
            var glyph = kv[0].Trim();
            if (glyph.Length == 0) continue;
            if (int.TryParse(kv[1].Trim(), out var strokes) && strokes > 0)
                map[glyph] = strokes;
        }
        return map;
    }

    /// <summary>
    /// Splits on comma, 、, space or a line break and silently skips tokens that are not integers.
    /// For example, "1, 2、x 3" gives [1, 2, 3].
    /// </summary>
    private static List<int> ParseIntList(string? text)
    {
        var numbers = new List<int>();
        if (string.IsNullOrWhiteSpace(text)) return numbers;
        foreach (var part in text.Split(new[] { ',', '、', ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(part.Trim(), out var n)) numbers.Add(n);
        return numbers;
    }

    /// <summary>
    /// This blocks on the async use cases. The store is initialized before the search because the
    /// search reads from it.
    /// </summary>
    private void LoadCustomers()
    {
        Customers.Clear();
        try
        {
            _initializeCustomerStore.ExecuteAsync(default).GetAwaiter().GetResult();
            var dtos = _searchCustomers.ExecuteAsync(new CustomerSearchQuery("", 100, 0), default)
                .GetAwaiter().GetResult();
            foreach (var d in dtos)
            {
                Customers.Add(new CustomerListItem(
                    CustomerId: d.CustomerId,
                    DisplayName: d.DisplayName,
                    Kana: d.Kana,
                    BirthDate: d.BirthDate,
                    BirthTime: d.BirthTime,
                    GenderLabel: GenderLabel(d.Gender),
                    LastReading: string.IsNullOrWhiteSpace(d.LastReadingTheme) ? "未実行" : d.LastReadingTheme));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客一覧の読み込みに失敗しました: " + ex.Message;
        }

        // Trial mode throws away whatever loaded and shows only the single sample customer.
        if (IsTrial)
        {
            Customers.Clear();
            Customers.Add(TrialSampleCustomer());
        }
        else if (Customers.Count == 0 && IsDiagnosticLaunch())
        {
            // Fixed samples are only for diagnostic launch, never silent app data.
            foreach (var sample in SampleCustomers()) Customers.Add(sample);
        }

        // This rebuild must come after the trial and sample branches so that GroupMembers matches
        // the final Customers list.
        GroupMembers.Clear();
        foreach (var customer in Customers)
            GroupMembers.Add(new SelectableMember(customer));
    }

    private static bool IsDiagnosticLaunch()
    {
        // The first element is the program path, so a length above one means at least one argument
        // was given, whatever it is.
        return Environment.GetCommandLineArgs().Length > 1;
    }

    private static CustomerListItem TrialSampleCustomer() =>
        new("C-SAMPLE", "佐藤 太郎", "さとう たろう", FortuneKit.Licensing.TrialInputPolicy.DefaultDate, null, "男", "サンプル鑑定");

    private static IEnumerable<CustomerListItem> SampleCustomers() =>
    [
        new("C-001", "佐藤 太郎", "さとう たろう", new DateOnly(1985, 6, 15), null, "男", "総合"),
        new("C-002", "鈴木 花子", "すずき はなこ", new DateOnly(1987, 9, 22), null, "女", "結婚"),
        new("C-003", "田中 美咲", "たなか みさき", new DateOnly(1990, 2, 3), null, "女", "仕事"),
        new("C-004", "山本 健", "やまもと けん", new DateOnly(1978, 11, 22), null, "男", "総合"),
        new("C-005", "高橋 優子", "たかはし ゆうこ", new DateOnly(1992, 4, 10), null, "女", "適職"),
        new("C-006", "伊藤 隆", "いとう たかし", new DateOnly(1972, 8, 30), null, "男", "仕事"),
        new("C-007", "渡辺 美智子", "わたなべ みちこ", new DateOnly(1965, 3, 25), null, "女", "家庭"),
        new("C-008", "中村 駿", "なかむら しゅん", new DateOnly(2000, 7, 7), null, "男", "未実行")
    ];

    /// <summary>
    /// A null customer leaves the intake fields unchanged. Dates are written as yyyy/MM/dd, which
    /// TryParseDate accepts, so the date round-trips.
    /// </summary>
    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        if (customer is null) return;
        var (surname, given) = SplitName(customer.DisplayName);
        IntakeSurname = surname;
        IntakeGivenName = given;
        var (surnameReading, givenReading) = SplitName(customer.Kana);
        IntakeSurnameReading = surnameReading;
        IntakeGivenReading = givenReading;
        IntakeBirthDateText = customer.BirthDate == default ? "" : customer.BirthDate.ToString("yyyy/MM/dd");
        IntakeGenderText = customer.GenderLabel;
    }

    /// <summary>
    /// Splits only at the first ASCII or ideographic space, and runs of spaces count as one. For
    /// example, "A B C" gives ("A", "B C") and "A" gives ("A", "").
    /// </summary>
    public static (string Surname, string Given) SplitName(string? fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName)) return ("", "");
        var parts = fullName.Trim().Split(new[] { ' ', '\u3000' }, 2, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => ("", ""),
            1 => (parts[0], ""),
            _ => (parts[0], parts[1])
        };
    }

    /// <summary>
    /// Converts CRLF to LF, drops blank lines and keeps the first few lines. Null or blank text
    /// gives a placeholder message instead.
    /// </summary>
    private static string FirstLines(string? text, int lines)
    {
        if (text is null || string.IsNullOrWhiteSpace(text)) return "（鑑定文は未生成です）";
        return string.Join("\n", text.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0).Take(lines));
    }

    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男",
        FortuneKit.Domain.Gender.Female => "女",
        _ => "不明"
    };

    /// <summary>
    /// Accepts slash or hyphen separators, with or without zero-padded month and day, using the
    /// invariant culture. Any other format fails.
    /// </summary>
    private static bool TryParseDate(string? text, out DateOnly date)
    {
        var t = (text ?? "").Trim();
        return System.DateOnly.TryParseExact(t, new[] { "yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d" },
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
    }
}
