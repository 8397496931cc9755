/*
 * Exports the product's PDF reports, plus the text, RTF and iCalendar exports, into a temporary
 * folder for each test. PDFs are checked by page count through PdfPageCounter and by text read
 * with the external pdftotext program. The 佐藤 太郎 chart, its professional reading text and a small
 * SVG are built once. Lines builds the same rows the shell passes to report tables. AssertPdf
 * removes white space from both the extracted text and the expected strings, so layout spacing and
 * line breaks do not affect a match. The class is in the "PremiumReadingLibrary" collection, so
 * the reading generators never run alongside tests that change that flag.
 */
using System.Diagnostics;
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using FortuneKit.Pdf;
using SeimeiHandanPro.Application.Learning;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Pdf;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using SkiaSharp;

namespace SeimeiHandanPro.Tests;

/// <summary>The reading text generators read PremiumReadingLibrary.Enabled, which TextTests flip.</summary>
[Collection("PremiumReadingLibrary")]
public sealed class PdfTests : IDisposable
{
    /// <summary>
    /// One engine serves all charts, compatibility analyses and name suggestions in the class.
    /// </summary>
    private static readonly SeimeiCalculationEngine Engine = new();
    private static readonly CalculationProfile Kumazaki = new(DefaultRuleSetCatalog.KumazakiId, "熊崎式（標準）");
    /// <summary>
    /// Static fields initialize in textual order, so Engine and Kumazaki already exist when Chart
    /// runs here. ReadingText, declared after this field, can then use Sato.
    /// </summary>
    private static readonly SeimeiChart Sato = Chart("佐藤", "太郎", new DateOnly(1985, 7, 20));
    /// <summary>
    /// The reading text is generated once, with the 総合 theme, and reused by every report request
    /// and by the mail draft.
    /// </summary>
    private static readonly string ReadingText = new ProfessionalReadingTextGenerator().Generate(Sato, "総合");
    private const string Svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 400 200\"><rect x=\"10\" y=\"10\" width=\"120\" height=\"60\" rx=\"6\" fill=\"#EEE\" stroke=\"#333\"/><line x1=\"130\" y1=\"40\" x2=\"250\" y2=\"40\" stroke=\"#333\" marker-end=\"url(#a)\"/><text x=\"70\" y=\"45\" font-size=\"16\" text-anchor=\"middle\">人格</text></svg>";

    /// <summary>
    /// Each test instance gets its own output folder, which Dispose deletes with every file the
    /// exporters wrote.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("pdf-tests-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Charts are built with empty readings and a male gender; the birth date is optional and only
    /// Sato gets one.
    /// </summary>
    private static SeimeiChart Chart(string surname, string given, DateOnly? birth = null) =>
        Engine.Calculate(new NameProfile(surname, given, "", "", birth, Gender.Male), Kumazaki);

    /// <summary>Lines as the shell builds them for the report tables and guides.</summary>
    private static IReadOnlyList<ReadingLineDto> Lines(SeimeiChart c) =>
    [
        new("五格", "人格", $"{c.Grids.Person.Strokes}画", c.Grids.Person.Fortune.ToString()),
        new("五格", "総格", $"{c.Grids.Total.Strokes}画", c.Grids.Total.Fortune.ToString()),
        new("三才", "三才", c.Sansai.Pattern, c.Sansai.Note),
        new("陰陽", "陰陽", c.InYou.Pattern, c.InYou.Note),
        new("81数理完全ガイド", "人格", $"人格 {c.Grids.Person.Strokes}画", "人格の数理の解説"),
        new("一生の見取り図", "人格", $"{c.Grids.Person.Strokes}画", "主運"),
    ];

    /// <summary>The PDF's text without white space, read with poppler's pdftotext.</summary>
    internal static string PdfText(string path)
    {
        // "-layout" keeps the page columns, and "-" sends the text to standard output, decoded as
        // UTF-8 to match the "-enc" option.
        var start = new ProcessStartInfo("pdftotext", ["-layout", "-enc", "UTF-8", path, "-"])
        {
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        // This needs pdftotext on the PATH; Process.Start throws when the program cannot be found.
        using var process = Process.Start(start)!;
        // Standard output is read to the end before waiting, so the child process cannot block on
        // a full pipe while the test waits for it to exit.
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // pdftotext pads with spaces and line breaks, which can split a heading. Dropping every
        // white-space character lets a phrase be matched as one run of text.
        return string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
    }

    /// <summary>Checks the file is a PDF of at least <paramref name="minPages"/> pages holding every expected text.</summary>
    private static void AssertPdf(string path, int minPages, params string[] expected)
    {
        Assert.Equal(".pdf", Path.GetExtension(path));
        // The failure message reports the actual page count, which is counted a second time for
        // that purpose.
        Assert.True(PdfPageCounter.Count(path) >= minPages, $"{PdfPageCounter.Count(path)} pages");
        var text = PdfText(path);
        // Spaces are also removed from each expected string, so "佐藤 太郎" is matched as "佐藤太郎".
        foreach (var e in expected) Assert.Contains(e.Replace(" ", ""), text);
    }

    /// <summary>
    /// Every report request uses Sato's reading, the Lines rows and four copies of the SVG; trial
    /// mode and the design theme are optional.
    /// </summary>
    private ReportExportRequest Report(ReportExportKind kind, bool isTrial = false, string? theme = null) =>
        new("佐藤 太郎", "総合", "熊崎式（標準）", ReadingText, Lines(Sato), _dir, kind,
            ChartSvgs: [Svg, Svg, Svg, Svg], IsTrial: isTrial, DesignThemeId: theme);

    [Fact]
    public async Task Reading_report_exports_the_standard_and_summary_reports()
    {
        // The layout file is never written, so the store's Load returns null and the exporter
        // works without a saved chapter layout.
        var exporter = new SeimeiHandanPdfReportExporter(new JsonReportLayoutStore(Path.Combine(_dir, "layout.json")));

        var standard = await exporter.ExportAsync(Report(ReportExportKind.Standard));
        var summary = await exporter.ExportAsync(Report(ReportExportKind.Summary));

        AssertPdf(standard.OutputPath, 6, "佐藤 太郎", "標準版", "基本情報と計算条件", "鑑定本文", "むすび");
        // BytesWritten must equal the size of the file on disk.
        Assert.Equal(new FileInfo(standard.OutputPath).Length, standard.BytesWritten);
        AssertPdf(summary.OutputPath, 3, "佐藤 太郎", "要約版", "五格と三才の要点");
        Assert.Contains("要約版鑑定書", summary.Message);
    }

    [Fact]
    public async Task Reading_report_exports_the_compatibility_report()
    {
        var partner = Chart("鈴木", "花子");
        // Analyze gives the score and fortune that make up the single row of the compatibility
        // table.
        var compat = Engine.Analyze(Sato, partner);
        var text = new CompatibilityReadingTextGenerator().Generate(Sato, partner, compat);
        var request = new ReportExportRequest($"{Sato.DisplayName}様＆{partner.DisplayName}様", "相性鑑定", "熊崎式（標準）", text,
            [new("相性", "総合", $"{compat.Score}点", compat.Fortune.ToString())], _dir, ReportExportKind.Compatibility, ChartSvgs: [Svg]);

        // This exporter is built without a layout store, which the compatibility report does not
        // need.
        var result = await new SeimeiHandanPdfReportExporter().ExportAsync(request);

        AssertPdf(result.OutputPath, 4, "鈴木", "相性鑑定書", "二人の五格と相性", "相性の図");
    }

    [Fact]
    public async Task Reading_report_exports_the_business_report()
    {
        // The business report is built from the name analysis alone; its request passes no chart
        // SVGs.
        var business = BusinessNameAnalyzer.Analyze("山田商店", Kumazaki);
        var request = new ReportExportRequest(business.Input, "事業運", "熊崎式（標準）",
            $"【事業運の総評】\n総画数は{business.TotalStrokes}画（{business.Fortune}）です。",
            [new("事業運", "総画数", $"{business.TotalStrokes}画", business.Fortune.ToString())], _dir, ReportExportKind.BusinessName);

        var result = await new SeimeiHandanPdfReportExporter().ExportAsync(request);

        AssertPdf(result.OutputPath, 4, "山田商店", "事業運の数理", $"総画数は{business.TotalStrokes}画");
        Assert.Contains("事業運鑑定書", result.Message);
    }

    [Fact]
    public async Task Preview_renders_one_png_per_page_of_the_report()
    {
        var request = Report(ReportExportKind.Summary);
        var pdf = await new SeimeiHandanPdfReportExporter().ExportAsync(request);

        // Rendering is given an empty output directory, since it returns page images instead of
        // writing a file.
        var pages = await new SeimeiHandanPdfReportExporter().RenderPagesAsync(request with { OutputDirectory = "" });

        // Rendering yields one PNG for each page of the exported PDF.
        Assert.Equal(PdfPageCounter.Count(pdf.OutputPath), pages.Count);
        using var first = SKBitmap.Decode(pages[0]);
        // A4 is 210 mm, about 8.27 inches wide, and 8.27 × 150 dpi gives about 1240 pixels.
        Assert.Equal(1240, first.Width); // A4 at 150 dpi
    }

    [Fact]
    public void Lifetime_report_goes_through_the_operation_request()
    {
        // The suggestion is limited to eight candidates, which feed the candidate chapter of the
        // lifetime report.
        var candidates = Engine.SuggestGivenNames(new NameProfile("佐藤", "", "", ""), Kumazaki, new NamingRequest(2, MaxResults: 8));
        var request = new SeimeiLifetimeReportPdfRequest(Sato, "熊崎式（標準）", _dir, Lines(Sato), candidates, [Svg, Svg]);

        var result = new SeimeiLifetimeReportPdfExporter().Export(request);

        AssertPdf(result.OutputPath, 12, "佐藤 太郎", "一生鑑定書", "主運（人格）", "画数と五格の完全解説", "吉数を目指す候補", "総合所見");
    }

    [Fact]
    public void Naming_batch_deep_dive_and_family_naming_export_the_candidates()
    {
        var surname = new NameProfile("佐藤", "", "", "");
        var candidates = Engine.SuggestGivenNames(surname, Kumazaki, new NamingRequest(2, 1, 20, MaxResults: 6));
        var surnameChart = Engine.Calculate(surname, Kumazaki);
        FamilyNamingMember[] members = [new("佐藤 太郎", Sato), new("佐藤 花子", Chart("佐藤", "花子"))];
        var rows = FamilyNamingHarmonyBuilder.Build(Engine, surname, Kumazaki, candidates, members);

        var batch = new NamingBatchPdfExporter().Export(new NamingBatchPdfRequest("佐藤", 2, candidates, _dir));
        var deep = new NamingDeepDivePdfExporter().Export(new NamingDeepDivePdfRequest("佐藤", 2,
            candidates.Select(c => new NamingDeepDivePdfEntry(c, NamingCandidateAdapter.BuildInYouForCandidate(surnameChart.SurnameCharacters, c))).ToList(), _dir));
        var family = new FamilyNamingPdfExporter().Export(new FamilyNamingPdfRequest("佐藤", members, rows, _dir));

        AssertPdf(batch.OutputPath, 4, "佐藤", "命名候補一括レポート");
        Assert.Equal(candidates.Count, batch.CandidateCount);
        // The deep dive needs at least one page per candidate plus two more, and its reported
        // PageCount must match the real count.
        AssertPdf(deep.OutputPath, candidates.Count + 2, "佐藤", "命名サポート深掘りレポート");
        Assert.Equal(PdfPageCounter.Count(deep.OutputPath), deep.PageCount);
        AssertPdf(family.OutputPath, 3, "佐藤 花子", "家族名づけ調和レポート");
        // Comparing tuples checks the member count and the candidate count in one assertion.
        Assert.Equal((2, rows.Count), (family.MemberCount, family.CandidateCount));
    }

    [Fact]
    public void Rename_compare_and_repeater_diff_export_the_name_differences()
    {
        // The diff compares two given names under the same surname, 太郎 and 大輝.
        var diff = NameDiffBuilder.Build(Sato, Chart("佐藤", "大輝"));

        var rename = new RenameComparePdfExporter().Export(new RenameComparePdfRequest(diff, _dir));
        var repeater = new DiffReportPdfExporter().Export(new DiffReportPdfRequest("佐藤 太郎", diff, new DateOnly(2026, 7, 1), false, _dir));

        AssertPdf(rename.OutputPath, 3, "佐藤 大輝", "改名比較レポート");
        AssertPdf(repeater.OutputPath, 3, "佐藤 太郎", "リピーター差分レポート");
    }

    [Fact]
    public void Rule_set_comparison_lists_every_school_of_the_catalog()
    {
        // The user rule set file is never written, so the catalog comes from its defaults plus
        // whatever an empty user store contributes.
        var catalog = new DefaultRuleSetCatalog(new JsonUserRuleSetStore(Path.Combine(_dir, "user-ruleset.json")));
        var reading = new ExecuteReadingUseCase(Engine, catalog, new ProfessionalReadingTextGenerator());
        // Each school in the catalog computes its own chart for the same name through the reading
        // use case, giving one row of five grid counts and a fortune.
        var entries = catalog.GetAll().Select(d =>
        {
            var c = reading.ComputeChart(new ReadingRequest("佐藤", "太郎", "さとう", "たろう", d.RuleSetId, "総合"));
            return new RuleSetComparisonPdfEntry(d.RuleSetId, d.DisplayName, c.Grids.Heaven.Strokes, c.Grids.Person.Strokes,
                c.Grids.Earth.Strokes, c.Grids.Outer.Strokes, c.Grids.Total.Strokes, c.OverallFortune.ToString(), "");
        }).ToList();

        var result = new RuleSetComparisonPdfExporter().Export(new RuleSetComparisonPdfRequest("佐藤 太郎", entries, _dir));

        // Finding the last entry's display name in the text shows the comparison was not cut short
        // before the end of the list.
        AssertPdf(result.OutputPath, 3, "佐藤 太郎", "流派比較レポート", entries[^1].DisplayName);
        Assert.Equal(PdfPageCounter.Count(result.OutputPath), result.PageCount);
    }

    [Fact]
    public void Family_compatibility_draws_the_matrix_of_every_pair()
    {
        FamilyCompatibilityMember[] members = [new("佐藤 太郎", Sato), new("佐藤 花子", Chart("佐藤", "花子")), new("佐藤 一郎", Chart("佐藤", "一郎"))];
        var pairs = new List<FamilyCompatibilityPair>();
        for (var i = 0; i < members.Length; i++)
            for (var j = i + 1; j < members.Length; j++)
                pairs.Add(new(members[i].DisplayName, members[j].DisplayName, Engine.Analyze(members[i].Chart, members[j].Chart), "良い"));

        var result = new FamilyCompatibilityPdfExporter().Export(new FamilyCompatibilityPdfRequest("ご家族", members, pairs, _dir));

        AssertPdf(result.OutputPath, 3, "佐藤 一郎", "家族相性マトリクス");
        Assert.Equal(3, result.PairCount);
    }

    [Fact]
    public void Mail_reading_flows_a_long_draft_over_several_pages()
    {
        var t = MailTemplateSet.Default;
        // The reading text is doubled so the draft is long enough to flow onto a second page.
        var body = string.Concat(Enumerable.Repeat(ReadingText, 2));
        // The {customerName} placeholder in the default greeting and closing is replaced with the
        // customer's name before export.
        var request = new MailReadingPdfRequest("佐藤 太郎", "総合", 6000, body,
            t.Greeting.Replace("{customerName}", "佐藤 太郎"), t.Closing.Replace("{customerName}", "佐藤 太郎"), t.Disclaimer, _dir);

        var result = new MailReadingPdfExporter().Export(request);

        AssertPdf(result.OutputPath, 2, "佐藤 太郎");
        Assert.True(result.PageCount >= 2);
        // CharCount equals the body's string length, which counts UTF-16 units.
        Assert.Equal(body.Length, result.CharCount);
    }

    [Fact]
    public void Lecturer_kit_masks_the_worksheet_and_answers_it()
    {
        var steps = LecturerKitContentBuilder.BuildSteps(Sato, LecturerKitLevel.Intermediate);
        var quiz = LecturerKitContentBuilder.BuildQuiz(Sato, LecturerKitLevel.Intermediate);

        var result = new LecturerKitPdfExporter().Export(new LecturerKitPdfRequest("姓名判断 講師キット", Sato.DisplayName,
            LecturerKitLevel.Intermediate, steps, [new("人格とは？", "姓の最後と名の最初の字の画数の和です。")], quiz, _dir));

        AssertPdf(result.OutputPath, 4, "佐藤 太郎", "講師キット", "人格とは？");
        // The worksheet has one masked cell for each masked step; at intermediate level that makes
        // three.
        Assert.Equal(steps.Count(s => s.IsMasked), result.MaskedCellCount);
    }

    [Fact]
    public void Follow_up_centre_writes_one_letter_per_customer_with_events()
    {
        var today = new DateOnly(2026, 7, 1);
        var events = SeimeiFollowUpDetector.Detect("c1", "佐藤 太郎", new DateOnly(1985, 7, 20), today, 3);
        FollowUpLetterInput[] letters = [new("c1", "佐藤 太郎", PrepSheetContentBuilder.BuildStatusLine(Sato), events, "佐藤 太郎様　いつもありがとうございます。", "またお会いできる日を楽しみにしております。")];

        var result = new FollowUpCenterPdfExporter().Export(new FollowUpCenterPdfRequest(today, today.AddMonths(3), 3, 2, letters, ["鈴木 花子"], "免責事項の本文", _dir));

        AssertPdf(result.OutputPath, 2, "佐藤 太郎", "フォローアップのお便り", "41歳の誕生日", "鈴木 花子");
        // One customer fills two pages, and EventCount equals the number of events detected.
        Assert.Equal((2, 1, events.Count), (result.PageCount, result.CustomerCount, result.EventCount));
    }

    [Fact]
    public void Prep_sheet_gives_a_page_per_appointment()
    {
        var target = new DateOnly(2026, 7, 1);
        // A DateTimeOffset built from an unspecified DateTime takes the local machine's offset.
        var appointment = new AppointmentDto("a1", "佐藤 太郎", new DateTimeOffset(new DateTime(2026, 7, 1, 10, 0, 0)), 5000, "総合", "予約", "再訪");
        var input = PrepSheetContentBuilder.Build(appointment, ("c1", Sato), target, null, null);

        // The second sheet copies the first but has another name and no chart, and it still gets a
        // page of its own: two pages in all.
        var result = new PrepSheetPdfExporter().Export(new PrepSheetPdfRequest(target, [input, input with { CustomerName = "鈴木 花子", Chart = null }], _dir));

        AssertPdf(result.OutputPath, 2, "佐藤 太郎", "鈴木 花子", "鑑定準備シート", "直近の転機");
        Assert.Equal(2, result.PageCount);
    }

    [Theory]
    [InlineData(TextReportFormat.PlainText, ".txt", "姓名判断　鑑定書")]
    [InlineData(TextReportFormat.RtfWord, ".rtf", @"{\rtf1")]
    public void Text_export_writes_the_reading_as_text_or_rtf(TextReportFormat format, string extension, string start)
    {
        var result = new TextReportExporter().Export(new TextReportExportRequest("佐藤 太郎", "総合", "熊崎式（標準）", ReadingText, Lines(Sato), _dir, format));

        Assert.Equal(extension, Path.GetExtension(result.OutputPath));
        var content = File.ReadAllText(result.OutputPath);
        Assert.StartsWith(start, content);
        if (format == TextReportFormat.PlainText)
        {
            Assert.Contains("佐藤 太郎 様", content);
            Assert.Contains("【総合（総合）】", content);
        }
        else
        {
            Assert.Contains(@"\u20304?\u-31260?", content); // 佐藤
            // No raw kanji may remain in the RTF; everything outside ASCII must be escaped.
            Assert.DoesNotContain("佐藤", content);
        }
    }

    [Fact]
    public void Ics_export_writes_one_event_per_appointment_in_the_window()
    {
        var from = new DateOnly(2026, 7, 1);
        AppointmentDto[] appointments =
        [
            new("a", "佐藤 太郎", new DateTimeOffset(new DateTime(2026, 7, 2, 10, 0, 0)), 5000, "総合", "予約", ""),
            new("b", "鈴木 花子", new DateTimeOffset(new DateTime(2026, 7, 3, 14, 0, 0)), 5000, "仕事", "予約", ""),
            new("c", "田中 一郎", new DateTimeOffset(new DateTime(2026, 8, 30, 10, 0, 0)), 5000, "総合", "予約", ""),
        ];

        // The window runs 7 days from its start. The appointments one and two days in fall inside
        // it, and the third, nearly two months later, falls outside.
        var result = new IcsExporter().Export(new IcsExportRequest(appointments, from, 7, _dir));

        Assert.Equal(".ics", Path.GetExtension(result.OutputPath));
        var content = File.ReadAllText(result.OutputPath);
        Assert.Equal(2, result.EventCount);
        // Splitting on a marker that occurs n times gives n + 1 parts, hence the − 1.
        Assert.Equal(2, content.Split("BEGIN:VEVENT").Length - 1);
        Assert.Contains("佐藤 太郎", content);
    }

    [Fact]
    public async Task Trial_marks_every_page_and_locks_lifetime_chapters_three_to_nine()
    {
        var report = await new SeimeiHandanPdfReportExporter().ExportAsync(Report(ReportExportKind.Summary, isTrial: true));
        var lifetime = new SeimeiLifetimeReportPdfExporter().Export(
            new SeimeiLifetimeReportPdfRequest(Sato, "熊崎式（標準）", _dir, Lines(Sato), [], [Svg, Svg], IsTrial: true));

        var text = PdfText(report.OutputPath);
        // The white-space-free trial mark appears exactly as many times as the PDF has pages.
        Assert.Equal(PdfPageCounter.Count(report.OutputPath), text.Split("体験版SAMPLE").Length - 1);
        Assert.Contains("【体験版・SAMPLE】五格と三才の要点", text);
        // In trial mode chapters 3 to 9 are replaced by a product-version notice, so the lifetime
        // report needs only 10 pages. The later chapters, with their complete stroke explanation,
        // still appear.
        AssertPdf(lifetime.OutputPath, 10, "第3章（製品版でご覧いただけます）", "第9章（製品版でご覧いただけます）", "助運（外格）", "画数と五格の完全解説");
        Assert.DoesNotContain("初年運（地格）", PdfText(lifetime.OutputPath));
    }

    [Fact]
    public async Task Design_theme_is_resolved_premium_first_and_paints_the_page()
    {
        // Theme ids are matched without regard to case, so "SUMI-SHU" resolves to "sumi-shu".
        Assert.Equal("sumi-shu", SeimeiHandanProPremiumDesignThemes.Resolve("SUMI-SHU").Id);
        Assert.Equal("kanpaku-wine", SeimeiHandanProPremiumDesignThemes.Resolve("kanpaku-wine").Id);
        // An unknown id falls back to the very object that ReportDesignThemes returns for null.
        Assert.Same(ReportDesignThemes.Resolve(null), SeimeiHandanProPremiumDesignThemes.Resolve("no-such-theme"));

        var pages = await new SeimeiHandanPdfReportExporter().RenderPagesAsync(Report(ReportExportKind.Summary, theme: "sumi-shu"));

        using var page = SKBitmap.Decode(pages[0]);
        // The pixel at (5, 5) lies in the page margin, so it shows the theme's background colour
        // rather than any content.
        Assert.Equal(SKColor.Parse("#F5F3EE"), page.GetPixel(5, 5));
    }

    [Fact]
    public void Empty_lists_give_the_notice_pages()
    {
        // Each exporter is given an empty list, so each must still produce a PDF holding its
        // notice.
        var prep = new PrepSheetPdfExporter().Export(new PrepSheetPdfRequest(new DateOnly(2026, 7, 1), [], _dir));
        var followUp = new FollowUpCenterPdfExporter().Export(new FollowUpCenterPdfRequest(new DateOnly(2026, 7, 1), new DateOnly(2026, 10, 1), 3, 0, [], [], "", _dir));
        var batch = new NamingBatchPdfExporter().Export(new NamingBatchPdfRequest("佐藤", 2, [], _dir));

        AssertPdf(prep.OutputPath, 1, "2026年7月1日の鑑定予定はありません。");
        Assert.Equal(1, prep.PageCount);
        Assert.Contains("予定はありません", prep.Message);
        AssertPdf(followUp.OutputPath, 1, "この期間にフォローの時期を迎える方はいません。");
        Assert.Equal(1, followUp.PageCount);
        Assert.Equal(2, PdfPageCounter.Count(batch.OutputPath)); // cover and closing only
    }
}
