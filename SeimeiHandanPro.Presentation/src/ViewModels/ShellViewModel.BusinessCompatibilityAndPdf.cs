/*
 * Drives the business-name reading, the 81-number dictionary, one-to-one and group compatibility,
 * and PDF export from the shell screen's bound inputs. Each path reads user-entered properties,
 * calls an analyzer or the compatibility engine, then fills observable row collections and status
 * strings. One-to-one compatibility stores its result in LastCompatibility, which the
 * compatibility PDF later reads. The other report kinds need LastChart and PreviewText from a
 * prior reading. Every export resolves a save folder and records it in AppState before building a
 * ReportExportRequest for _exportPdf.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Diagnostics;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using ReadingRequestExtensions = SeimeiHandanPro.Presentation.Models.ReadingRequestExtensions;

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Returns true only when analysis succeeds, so callers can decide whether to switch screens;
    /// false covers both blank input and any thrown exception.
    /// </summary>
    public bool ComputeBusinessName()
    {
        // Rows are cleared first so a blank or failed run never leaves the previous name's
        // per-character rows on screen.
        BusinessCharRows.Clear();
        // A null name becomes empty and is trimmed, so whitespace-only input is treated the same
        // as no input.
        var input = (BusinessName ?? "").Trim();
        if (string.IsNullOrWhiteSpace(input))
        {
            BusinessStatus = "社名・屋号・店名を入力してください。";
            BusinessHeadline = "";
            BusinessEvaluation = "";
            BusinessSupplement = "";
            return false;
        }

        try
        {
            // The selected rule set's profile decides stroke counting; GetRequired is expected to
            // throw for an unknown id, which the catch below turns into a status message.
            var ruleSet = _ruleSetCatalog.GetRequired(SelectedRuleSetId);
            // Manual stroke overrides entered on the reading screen are shared with this analysis,
            // so unregistered glyphs can be resolved there.
            var overrides = ParseStrokeOverrides(IntakeStrokeOverridesText);
            // An empty override map is passed as null rather than an empty collection;
            // includeCorporateForm controls whether the corporate-form part of the name is
            // counted.
            var result = BusinessNameAnalyzer.Analyze(
                input, ruleSet.Profile,
                overrides.Count == 0 ? null : overrides,
                includeCorporateForm: BusinessIncludeCorporateForm);

            foreach (var c in result.Characters)
            {
                // Each character's breakdown formula is shown beside its stroke count. When the
                // resolved glyph is empty, the glyph as typed is displayed instead.
                var breakdown = Core.Services.StrokeBreakdownService.For(c);
                BusinessCharRows.Add(new BusinessCharRow(
                    string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph,
                    c.Strokes, ChartPresenter.SourceLabel(c.Source), breakdown.Formula));
            }

            // The headline centres on the total stroke count and its 81-number lookup; the element
            // is rendered as its kanji via SeimeiCodes.
            BusinessHeadline =
                $"「{result.Input}」総画 {result.TotalStrokes}画（81数理No.{result.LookupNumber}・{result.Fortune}）" +
                $"／五行 {SeimeiCodes.Kanji(result.Element)}";
            // The evaluation sentence from the analyzer carries no final full stop, so one is
            // appended here and in the reading text.
            BusinessEvaluation = result.BusinessEvaluation + "。";
            BusinessSupplement =
                $"補助の読み：先頭字 {result.HeadStrokes}画（{result.HeadFortune}・天格的）／" +
                $"末尾字 {result.TailStrokes}画（{result.TailFortune}・地格的）。" +
                "中心は総画数の事業運です。先頭・末尾の評価は補助的な目安です。";

            // Unknown characters do not fail the reading; the result is still shown, and the
            // status points the user to manual stroke entry.
            if (result.HasUnknownCharacters)
            {
                BusinessStatus =
                    $"「{result.Input}」を鑑定しました。未登録の文字があります（鑑定実行画面の手動画数で指定できます）。";
            }
            else
            {
                BusinessStatus = $"「{result.Input}」の事業運を鑑定しました。";
            }
            // BusinessStatus is the business screen's own message, while StatusMessage is the
            // shell-wide one; both are set on success.
            StatusMessage = $"会社名・屋号「{result.Input}」の事業運を鑑定しました。";
            return true;
        }
        catch (System.Exception ex)
        {
            BusinessStatus = "会社名鑑定でエラーが発生しました: " + ex.Message;
            return false;
        }
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task ExportBusinessPdfReportAsync()
    {
        // The trial gate is checked before any input validation, so trial users get the trial
        // message even with an empty name.
        if (TrialBlocked("会社名・屋号鑑定書PDF"))
        {
            return;
        }

        // Only non-blank input is required. The analysis is re-run below from the current name,
        // overrides and corporate-form flag rather than reused from the displayed rows.
        var input = (BusinessName ?? "").Trim();
        if (string.IsNullOrWhiteSpace(input))
        {
            BusinessStatus = "PDFは社名・屋号・店名を鑑定してから作成できます。";
            return;
        }

        // Declared outside the try so the result survives the analysis block and feeds the
        // separate export block.
        Core.Domain.BusinessNameResult result;
        string folder;
        try
        {
            var ruleSet = _ruleSetCatalog.GetRequired(SelectedRuleSetId);
            var overrides = ParseStrokeOverrides(IntakeStrokeOverridesText);
            result = Core.Services.BusinessNameAnalyzer.Analyze(
                input, ruleSet.Profile,
                overrides.Count == 0 ? null : overrides,
                includeCorporateForm: BusinessIncludeCorporateForm);
        }
        catch (System.Exception ex)
        {
            BusinessStatus = "会社名鑑定でエラーが発生しました: " + ex.Message;
            return;
        }

        // The displayed default folder is used unless the user is asked each time. A cancelled
        // picker stops the export before anything is saved.
        folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var picked = SaveLocationPicker.PickFolder("事業運鑑定書の保存先を選択", folder);
            if (picked == null)
            {
                BusinessStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = picked;
        }
        // The chosen folder, including one picked this time, becomes the new default both for the
        // view model and for persisted app state.
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);

        try
        {
            // The business report passes no SVG renderings; the trial flag and the design theme
            // follow.
            var request = new ReportExportRequest(
                CustomerName: result.Input,
                Theme: "事業運",
                RuleSetName: SelectedRuleSetName,
                ReadingText: BuildBusinessReadingText(result),
                Lines: BuildBusinessReportLines(result),
                OutputDirectory: folder,
                Kind: ReportExportKind.BusinessName,
                Profile: CurrentProfile(),
                ChartSvgs: null,
                IsTrial,
                SelectedDesignThemeId);
            // The use case returns a message and an output path, and the business status shows
            // both on separate lines.
            var exportResult = await _exportPdf.ExecuteAsync(request);
            BusinessStatus = exportResult.Message + "\n" + exportResult.OutputPath;
            StatusMessage = exportResult.Message;
        }
        catch (System.Exception ex)
        {
            BusinessStatus = "事業運PDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Builds the tabular part of the business report: four summary rows, then one stroke row per
    /// character, then one caution row per analyzer warning, in that fixed order.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<ReadingLineDto> BuildBusinessReportLines(Core.Domain.BusinessNameResult result)
    {
        var lines = new System.Collections.Generic.List<ReadingLineDto>
        {
            new("事業運", "総画数", $"{result.TotalStrokes}画（{result.Fortune}）",
                $"81数理No.{result.LookupNumber}・{Core.Domain.SeimeiCodes.Kanji(result.Element)}／{result.Meaning}"),
            new("事業運", "総評", result.Fortune.ToString(), result.BusinessEvaluation),
            new("事業運", "先頭字（補助）", $"{result.HeadStrokes}画（{result.HeadFortune}）", "天格的な補助の読み"),
            new("事業運", "末尾字（補助）", $"{result.TailStrokes}画（{result.TailFortune}）", "地格的な補助の読み"),
        };
        // Uses the same glyph fallback and breakdown formula as the on-screen rows, so the PDF
        // table matches the screen.
        foreach (var c in result.Characters)
        {
            var breakdown = Core.Services.StrokeBreakdownService.For(c);
            lines.Add(new ReadingLineDto("画数", "「" + (string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph) + "」",
                $"{c.Strokes}画", ChartPresenter.SourceLabel(c.Source) + "／" + breakdown.Formula));
        }
        // Warnings appear after the character rows with a dash in the value column, because they
        // carry no stroke count.
        foreach (var w in result.Warnings)
        {
            lines.Add(new ReadingLineDto("画数", "注意", "—", w));
        }
        return lines;
    }

    /// <summary>
    /// Composes the report's free-text body as four headed sections separated by blank lines, each
    /// filled from the same result fields as the table.
    /// </summary>
    public static string BuildBusinessReadingText(Core.Domain.BusinessNameResult result)
    {
        var sb = new StringBuilder();

        sb.AppendLine("【事業運の総評】");
        sb.AppendLine(
            $"「{result.Input}」の総画数は {result.TotalStrokes}画で、81数理では No.{result.LookupNumber}（{result.Fortune}）にあたります。" +
            $"{result.BusinessEvaluation}。");
        sb.AppendLine();

        sb.AppendLine("【五行と数理の意味】");
        sb.AppendLine($"総画数の五行は{Core.Domain.SeimeiCodes.Kanji(result.Element)}です。{result.Meaning}という数意が、事業・商いの方向性の手がかりになります。");
        sb.AppendLine();

        sb.AppendLine("【補助の読み（先頭字・末尾字）】");
        sb.AppendLine(
            $"中心は総画数の数理ですが、補助として先頭字 {result.HeadStrokes}画（{result.HeadFortune}）・" +
            $"末尾字 {result.TailStrokes}画（{result.TailFortune}）も見ます。先頭は事業の打ち出し、末尾は土台や継続の傾向として読みます。");
        sb.AppendLine();

        sb.AppendLine("【活かし方】");
        sb.AppendLine("名称の数理は事業の追い風を見立てる目安です。実際の名称決定では、読みやすさ・覚えやすさ・字面の印象・事業内容との相性も合わせてご検討ください。");

        return sb.ToString();
    }

    /// <summary>
    /// A null or blank query is treated as a request for every entry, and the status text switches
    /// between an all-entries count and a match count.
    /// </summary>
    private void LoadKikkyo81Dictionary(string? query = null)
    {
        // The collection is rebuilt on every search, so results never accumulate across queries.
        Kikkyo81DictRows.Clear();
        foreach (var e in Kikkyo81Dictionary.Search(query))
        {
            Kikkyo81DictRows.Add(new Kikkyo81DictRow(
                e.Number, e.FortuneLabel, e.Meaning, e.Overview, e.Personality, e.Family, e.Career,
                e.Caution, e.Note));
        }
        Kikkyo81Status = string.IsNullOrWhiteSpace(query)
            ? $"1〜81の全 {Kikkyo81DictRows.Count} 件を表示しています。数（例: 24）や意味の語（例: 蓄財）で検索できます。"
            : $"「{query}」に一致する {Kikkyo81DictRows.Count} 件を表示しています。";
    }

    /// <summary>
    /// Runs the search with the current query box text; an empty box restores the full list.
    /// </summary>
    [RelayCommand]
    private void SearchKikkyo81()
    {
        LoadKikkyo81Dictionary(Kikkyo81Query);
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        if (TrialBlocked("相性鑑定"))
        {
            return;
        }
        // The screen only changes to Compatibility when the computation succeeds; on failure the
        // user stays where the error message appears.
        if (ComputeOneToOneCompatibility())
        {
            SelectedScreen = AppScreen.Compatibility;
        }
    }

    /// <summary>
    /// The first person comes from the intake form and the partner from the customer list.
    /// LastCompatibility is only replaced on success, so a failed run keeps the previous result for
    /// export.
    /// </summary>
    public bool ComputeOneToOneCompatibility()
    {
        // On failure the builder returns null and supplies the message through error, which
        // becomes the status text.
        var a = BuildReadingRequestFromIntake(out var error);
        if (a == null) { StatusMessage = error; return false; }
        var b = ResolveCompatibilityPartner();
        if (b == null) { StatusMessage = "相性鑑定の相手が選択されていません。"; return false; }

        try
        {
            // The partner is a list item, not a request, so it is converted with the current rule
            // set before both charts are computed.
            LastCompatibility = ComputePair(a, PartnerToRequest(b));
            StatusMessage = a.DisplayName() + " × " + b.DisplayName + " の相性を計算しました。";
            return true;
        }
        catch (System.Exception ex) { StatusMessage = "相性鑑定でエラーが発生しました: " + ex.Message; return false; }
    }

    /// <summary>
    /// The partner falls back from the explicit choice to the first customer whose id differs from
    /// the selected customer, then to the first customer of any kind. It is null only when the list
    /// is empty.
    /// </summary>
    private CustomerListItem? ResolveCompatibilityPartner()
        => SelectedCompatibilityCustomerB
           ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId)
           ?? Customers.FirstOrDefault();

    /// <summary>
    /// Both charts go through the same reading use case, so compatibility uses the same stroke
    /// rules as a normal reading.
    /// </summary>
    private SeimeiCompatibilityResult ComputePair(ReadingRequest a, ReadingRequest b)
    {
        var chartA = _executeReading.ComputeChart(a);
        var chartB = _executeReading.ComputeChart(b);
        return _engine.Analyze(chartA, chartB);
    }

    private ReadingRequest PartnerToRequest(CustomerListItem partner)
    {
        // The display name is split into family and given parts by SplitName; the theme is fixed
        // and no extra text is passed.
        var (sei, mei) = SplitName(partner.DisplayName);
        // Only the exact labels "男" and "女" map to a gender; any other label, including empty,
        // becomes Unspecified.
        return new ReadingRequest(sei, mei, partner.Kana, "", SelectedRuleSetId, "相性", partner.BirthDate,
                                  partner.GenderLabel == "男" ? FortuneKit.Domain.Gender.Male
                                  : partner.GenderLabel == "女" ? FortuneKit.Domain.Gender.Female
                                  : FortuneKit.Domain.Gender.Unspecified);
    }

    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        if (TrialBlocked("グループ相性"))
        {
            return;
        }
        // Only checked members take part; fewer than two leaves the previous pair rows untouched.
        var selected = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (selected.Count < 2) { GroupSummary = "メンバーを2名以上選んでください。"; return; }

        try
        {
            // Every member's chart is computed before GroupPairs is cleared, so an exception while
            // charting keeps the previous table visible.
            var members = selected.Select(c => (name: c.DisplayName, chart: _executeReading.ComputeChart(PartnerToRequest(c)))).ToList();
            GroupPairs.Clear();
            var scores = new System.Collections.Generic.List<int>();
            // Every unordered pair is analyzed once (j starts after i), so n members give n(n-1)/2
            // rows; 4 members give 6 pairs.
            for (var i = 0; i < members.Count; i++)
            {
                for (var j = i + 1; j < members.Count; j++)
                {
                    var r = _engine.Analyze(members[i].chart, members[j].chart);
                    scores.Add(r.Score);
                    GroupPairs.Add(new GroupPairRow(members[i].name, members[j].name, r.Score, GradeOf(r.Score)));
                }
            }
            // The average is rounded with Math.Round's default to-even midpoint rule, so scores 70
            // and 75 average 72.5 and display 72. The zero-count guard keeps Average from throwing
            // on an empty list.
            var avg = scores.Count == 0 ? 0 : (int)System.Math.Round(scores.Average());
            GroupSummary = $"{selected.Count} 名・{GroupPairs.Count} 組の相性を計算しました（平均スコア {avg}）。";
            StatusMessage = $"{selected.Count} 名のグループ相性を計算しました。";
        }
        catch (System.Exception ex) { GroupSummary = "計算でエラーが発生しました: " + ex.Message; }
    }

    /// <summary>
    /// Thresholds are checked from the top down with inclusive lower bounds: 80 gives 非常に良い, 79
    /// gives 良い, 50 gives 普通, 35 gives やや注意 and 34 gives 要配慮.
    /// </summary>
    private static string GradeOf(int score)
        => score >= 80 ? "非常に良い" : score >= 65 ? "良い" : score >= 50 ? "普通" : score >= 35 ? "やや注意" : "要配慮";

    /// <summary>
    /// Returns null when no compatibility has been computed yet. Blank names fall back to
    /// placeholders so the title never starts with an empty name.
    /// </summary>
    private (string SubjectName, string ReadingText, IReadOnlyList<ReadingLineDto> Lines)? BuildCompatibilityExportContent()
    {
        var compat = LastCompatibility;
        if (compat == null)
        {
            return null;
        }
        var a = compat.A;
        var b = compat.B;
        var nameA = string.IsNullOrWhiteSpace(a.DisplayName) ? "お相手A" : a.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(b.DisplayName) ? "お相手B" : b.DisplayName;
        var text = _compatibilityTextGenerator.Generate(a, b, compat);
        var lines = BuildCompatibilityReportLines(a, b, compat);
        return (nameA + "様＆" + nameB + "様", text, lines);
    }

    /// <summary>
    /// The command parameter chooses the report kind. Compatibility draws only on
    /// LastCompatibility, while every other kind needs a completed reading in LastChart and
    /// PreviewText.
    /// </summary>
    [RelayCommand]
    private async System.Threading.Tasks.Task ExportPdfReportAsync(string? kind = null)
    {
        // Matching is case-insensitive, and null or any unrecognised kind falls back to the
        // standard report.
        var normalized = (kind ?? "").ToLowerInvariant();
        var exportKind = normalized switch
        {
            "summary" => ReportExportKind.Summary,
            "naming"  => ReportExportKind.NamingSupport,
            "compatibility" => ReportExportKind.Compatibility,
            _ => ReportExportKind.Standard
        };

        // 相性鑑定書は相性結果から出す（鑑定実行の LastChart ではない）。
        (string SubjectName, string ReadingText, IReadOnlyList<ReadingLineDto> Lines)? compatContent = null;
        if (exportKind == ReportExportKind.Compatibility)
        {
            compatContent = BuildCompatibilityExportContent();
            if (compatContent == null)
            {
                PdfStatusMessage = "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。";
                return;
            }
        }
        else if (LastChart == null || string.IsNullOrWhiteSpace(PreviewText))
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }

        var folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var picked = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (picked == null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = picked;
        }
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);

        try
        {
            // SVGs are built per report kind before either request is created, so both branches
            // share the same renderings.
            var svgs = BuildPdfSvgs(exportKind);
            // The compatibility branch takes its title, text and lines from the precomputed
            // content. The other branch uses the chart's subject, preferring the edited reading
            // text over the preview.
            var request = compatContent != null
                ? new ReportExportRequest(
                    CustomerName: compatContent.Value.SubjectName,
                    Theme: "相性鑑定",
                    RuleSetName: SelectedRuleSetName,
                    ReadingText: compatContent.Value.ReadingText,
                    Lines: compatContent.Value.Lines,
                    OutputDirectory: folder,
                    Kind: exportKind,
                    Profile: CurrentProfile(),
                    ChartSvgs: svgs,
                    IsTrial,
                    SelectedDesignThemeId)
                : new ReportExportRequest(
                    CustomerName: LastChart!.Input.DisplayName,
                    Theme: IntakeThemeText,
                    RuleSetName: SelectedRuleSetName,
                    ReadingText: ReadingEditorText ?? PreviewText ?? "",
                    Lines: BuildReportLines(LastChart),
                    OutputDirectory: folder,
                    Kind: exportKind,
                    Profile: CurrentProfile(),
                    ChartSvgs: svgs,
                    IsTrial,
                    SelectedDesignThemeId);
            // Any exception from building SVGs, building lines or exporting is caught below and
            // shown only in the PDF status.
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (System.Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Lists the five grids in a fixed reading order (person, total, earth, outer, heaven), then
    /// the sansai, yin-yang and overall rows, then one row per life stage.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<ReadingLineDto> BuildLifetimeReportLines(SeimeiChart chart)
    {
        var lines = new System.Collections.Generic.List<ReadingLineDto>();
        var grids = chart.Grids;
        lines.Add(new ReadingLineDto("一生の見取り図", "人格（主運）", $"{grids.Person.Strokes}画（{grids.Person.Fortune}）", $"No.{grids.Person.LookupNumber}：{grids.Person.Meaning}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "総格（晩年運）", $"{grids.Total.Strokes}画（{grids.Total.Fortune}）", $"No.{grids.Total.LookupNumber}：{grids.Total.Meaning}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "地格（初年運）", $"{grids.Earth.Strokes}画（{grids.Earth.Fortune}）", $"No.{grids.Earth.LookupNumber}：{grids.Earth.Meaning}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "外格（助運）", $"{grids.Outer.Strokes}画（{grids.Outer.Fortune}）", $"No.{grids.Outer.LookupNumber}：{grids.Outer.Meaning}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "天格（祖運）", $"{grids.Heaven.Strokes}画（{grids.Heaven.Fortune}）", $"No.{grids.Heaven.LookupNumber}：{grids.Heaven.Meaning}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "三才", chart.Sansai.Pattern, $"{chart.Sansai.Fortune}：{chart.Sansai.Note}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "陰陽", chart.InYou.Pattern, $"{chart.InYou.Fortune}：{chart.InYou.Note}"));
        lines.Add(new ReadingLineDto("一生の見取り図", "総合", chart.OverallFortune.ToString(), ""));
        // The stages come in LifeStageMaster's life order; each looks up its grid by kind and
        // shows that stage's age band as the note.
        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            var gv = chart.Grids[stage.Kind];
            lines.Add(new ReadingLineDto("人生五段階（五運）", stage.StageName + "（" + gv.KindName + "）", $"{gv.Strokes}画（{gv.Fortune}）", stage.AgeBand));
        }
        return lines;
    }

}
