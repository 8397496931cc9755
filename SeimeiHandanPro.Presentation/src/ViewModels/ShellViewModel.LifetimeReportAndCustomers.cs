/*
 * Builds the report content for a name-reading chart and drives the shell screen's lifetime PDF
 * export, page preview, text polishing, customer registration, reading history and birthday
 * alerts. The two static builders turn a SeimeiChart into ReadingLineDto rows from the premium
 * dictionaries and the 81-number master. The lifetime export spreads those rows after
 * BuildLifetimeReportLines into one request. Inherited state (LastChart, LastCompatibility,
 * Presenter, PreviewText) decides whether export and preview can run at all. Preview and export
 * both build their requests through BuildExportRequest, so the previewed pages come from the same
 * data as the output. The Customers list feeds the trial limit, the group member list and the
 * birthday alerts, and SelectedCustomer drives the history list.
 */
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Text;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using TextLibrary = SeimeiHandanPro.Text.Library;

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// 研究版の深読み行（数理人格・掛合・陰陽・格の理・三才・音・特殊・人生段階・命名テーマ）。
    /// 研究版の独自辞書を使い、無料版の核文は変えない。無料版では空のまま。
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildLifetimePremiumDeepDiveLines(SeimeiChart chart)
    {
        var lines = new List<ReadingLineDto>();
        // When the premium library is disabled, the list comes back empty, so spreading it into
        // the PDF lines adds nothing.
        if (!TextLibrary.PremiumReadingLibrary.Enabled) return lines;

        var person = chart.Grids[GridKind.Person];
        var total = chart.Grids[GridKind.Total];
        // Each dictionary is keyed by the lookup number as a string; a number with no entry simply
        // adds no line instead of failing.
        if (TextLibrary.JinkakuNumberLibrary.Find(person.LookupNumber.ToString()) is { } jin)
            lines.Add(new("人格数理深読み", $"人格{person.LookupNumber}", jin.Title, jin.Body));
        if (TextLibrary.SoukakuNumberLibrary.Find(total.LookupNumber.ToString()) is { } sou)
            lines.Add(new("総格数理深読み", $"総格{total.LookupNumber}", sou.Title, sou.Body));

        // The pattern from the in-you sequence is joined with each of five aspects into keys such
        // as "{pattern}-work", so this section adds at most five lines, one per aspect that has an
        // entry.
        var inYouPattern = ProfessionalReadingTextGenerator.ClassifyInYouPattern(chart.InYou.Sequence);
        foreach (var aspect in new[] { "personality", "work", "social", "family", "growth" })
            if (TextLibrary.InyouLibrary.Find($"{inYouPattern}-{aspect}") is { } iny)
                lines.Add(new("陰陽配置深読み", $"陰陽配置×{aspect}", iny.Title, iny.Body));

        var earth = chart.Grids[GridKind.Earth];
        var outer = chart.Grids[GridKind.Outer];
        if (TextLibrary.ChigaiKakuLibrary.FindEarth(earth.LookupNumber) is { } earthE)
            lines.Add(new("地格数理深読み", $"地格{earth.LookupNumber}", earthE.Title, earthE.Body));
        if (TextLibrary.ChigaiKakuLibrary.FindOuter(outer.LookupNumber) is { } outerE)
            lines.Add(new("外格数理深読み", $"外格{outer.LookupNumber}", outerE.Title, outerE.Body));

        if (TextLibrary.SansaiLibrary.Find(chart.Sansai.Pattern) is { } san)
            lines.Add(new("三才パターン深読み", $"三才{chart.Sansai.Pattern}", san.Title, san.Body));

        // A blank or whitespace-only given reading falls back to the surname reading, so the sound
        // line still has text to classify.
        var ototext = string.IsNullOrWhiteSpace(chart.Input.GivenReading) ? chart.Input.SurnameReading : chart.Input.GivenReading;
        // Both the row classification and the "-impression" lookup must succeed, or the sound line
        // is skipped.
        if (TextLibrary.OtoGogyouLibrary.ClassifyRow(ototext) is { } otoRow
            && TextLibrary.OtoGogyouLibrary.Find($"{otoRow}-impression") is { } oto)
            lines.Add(new("音の響き深読み", $"音{otoRow}", oto.Title, oto.Body));

        // Adds one line for each detected special pattern that has a "-general" entry, in
        // detection order.
        foreach (var tokushu in TextLibrary.TokushuLibrary.DetectPatterns(chart.Grids))
            if (TextLibrary.TokushuLibrary.Find($"{tokushu}-general") is { } tok)
                lines.Add(new("特殊数理深読み", $"特殊{tokushu}", tok.Title, tok.Body));

        // Stages follow LifeStageMaster order, and each is looked up by grid kind together with
        // that grid's fortune value.
        foreach (var stage in Core.Masters.LifeStageMaster.InLifeOrder)
        {
            var v = chart.Grids[stage.Kind];
            if (TextLibrary.LifeStageLibrary.Find(stage.Kind, v.Fortune) is { } life)
                lines.Add(new("人生段階深読み", $"{stage.Kind}×{v.Fortune}", life.Title, life.Body));
        }

        // Uses the person grid's lookup number, the same key as the person deep-dive line at the
        // top.
        if (TextLibrary.NamingThemeLibrary.FindForLookupNumber(person.LookupNumber) is { } naming)
            lines.Add(new("命名テーマ深読み", $"命名{person.LookupNumber}", naming.Title, naming.Body));

        return lines;
    }


    /// <summary>
    /// 81数理 完全ガイド（研究版）。盤面に実際に現れた数理を、格ごとに「総合運・性格・
    /// 家庭・適職・注意」の観点で記し、三才の関係と領域ごとの読みを添える。無料版では空。
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildGokakuGuideLines(SeimeiChart chart)
    {
        var lines = new List<ReadingLineDto>();
        // This gate is the edition flag, whereas the deep-dive builder checks the premium
        // library's Enabled flag.
        if (!Navigation.AppEdition.IsPremium) return lines;

        // The set makes grids that share a lookup number produce only one six-line block. For
        // example, if the person and total grids are both 24, the block for 24 is written once,
        // and its header lists both grid kind names.
        var seen = new HashSet<int>();
        foreach (var g in chart.Grids.All)
        {
            if (!seen.Add(g.LookupNumber)) continue;
            var entry = Core.Masters.Kikkyo81Dictionary.Lookup(g.LookupNumber);
            // Collects every grid with this number, not only the current one, so the header names
            // all grids covered by the block.
            var keys = string.Join("・", chart.Grids.All.Where(x => x.LookupNumber == g.LookupNumber).Select(x => x.KindName));

            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}", $"{g.LookupNumber}番　{entry.Meaning}（{entry.FortuneLabel}）", $"該当する格：{keys}"));
            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}-overview", "総合運", entry.Overview));
            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}-personality", "性格・気質", entry.Personality));
            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}-family", "家庭・対人", entry.Family));
            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}-career", "適職・仕事", entry.Career));
            lines.Add(new("81数理完全ガイド", $"{g.LookupNumber}-caution", "注意点", entry.Caution));
        }

        // The sansai section has the pattern line first, then one line per edge from the advisor,
        // then two fixed reference lines on generation and control.
        lines.Add(new("三才完全ガイド", "三才の配置", $"{chart.Sansai.Pattern}（{chart.Sansai.Fortune}）", chart.Sansai.Note));
        foreach (var edge in GokakuCorrelationAdvisor.SansaiEdges(chart))
            lines.Add(new("三才完全ガイド", $"{edge.From}-{edge.To}",
                $"{SeimeiCodes.Kanji(edge.From)}（{SeimeiCodes.Kanji(edge.FromElement)}）→{SeimeiCodes.Kanji(edge.To)}（{SeimeiCodes.Kanji(edge.ToElement)}）",
                edge.Label + "の関係です。"));
        lines.Add(new("三才完全ガイド", "五行の相生（参考）", "相生（生み出す関係）", "木は火を、火は土を、土は金を、金は水を、水は木を生みます。"));
        lines.Add(new("三才完全ガイド", "五行の相剋（参考）", "相剋（抑える関係）", "木は土を、土は水を、水は火を、火は金を、金は木を剋します。"));

        // Each domain in master order gets one line. The focus text is picked by the domain's
        // label, and any unlisted label falls back to the overview text.
        foreach (var domain in Core.Masters.DomainReadingMaster.InLifeOrder)
        {
            var v = chart.Grids[domain.Kind];
            var stage = Core.Masters.LifeStageMaster.For(domain.Kind);
            var entry = Core.Masters.Kikkyo81Dictionary.Lookup(v.LookupNumber);
            var focus = domain.FocusLabel switch
            {
                "適職・仕事" => entry.Career,
                "家庭・対人" => entry.Family,
                "性格・気質" => entry.Personality,
                _ => entry.Overview,
            };
            lines.Add(new("領域リーディング", domain.DomainName + "（" + v.KindName + "）", $"{v.Strokes}画（{v.Fortune}）　{stage.AgeBand}", $"{stage.Role}\n【{domain.FocusLabel}】{focus}"));
        }
        return lines;
    }

    public IReadOnlyList<NamingCandidate> ComputeLifetimeNamingCandidates(SeimeiChart chart, int maxResults = 8)
    {
        try
        {
            // Only the surname is carried into the profile; the given name is what the engine
            // suggests.
            var profile = new NameProfile(chart.Input.Surname, "", "", "", null, FortuneKit.Domain.Gender.Unknown, null);
            // The given-name length follows the chart but is clamped to 1–3. For example, a
            // four-character given name asks for 3 characters, and an empty one asks for 1.
            var request = new NamingRequest(Math.Clamp(chart.GivenCharacters.Count, 1, 3), 1, 20, true, null, maxResults);
            return _engine.SuggestGivenNames(profile, chart.Profile, request);
        }
        catch
        {
            // Any engine failure gives no candidates, so the lifetime export still runs without
            // them.
            return [];
        }
    }

    [RelayCommand]
    private async Task ExportLifetimePdfReportAsync()
    {
        if (LastChart is null)
        {
            PdfStatusMessage = "一生鑑定書は鑑定実行後に作成できます。";
            return;
        }

        var folder = PdfSaveFolderDisplay;
        // A cancelled picker stops before the folder is stored or anything is exported.
        if (AskPdfLocationEachTime)
        {
            var picked = SaveLocationPicker.PickFolder("一生鑑定書の保存先を選択", folder);
            if (picked is null) { PdfStatusMessage = "一生鑑定書の作成をキャンセルしました（保存先が選択されていません）。"; return; }
            folder = picked;
        }
        // The folder is remembered before the export starts, so it is kept even if the export then
        // fails.
        PdfSaveFolder = folder; AppState.SetLastPdfFolder(folder);
        try
        {
            var chart = LastChart;
            // Diagrams are only included when a presenter exists; otherwise null is passed.
            string[]? lifetimeSvgs = Presenter is null ? null : [ChartSvgBuilder.FiveGridSvg(Presenter), ChartSvgBuilder.GokakuCorrelationSvg(Presenter)];
            var namingCandidates = ComputeLifetimeNamingCandidates(chart, 8);
            // Lines are combined in a fixed order: base lines, deep-dive lines, then the 81-number
            // guide. The two premium builders contribute nothing in the free edition.
            var request = new SeimeiLifetimeReportPdfRequest(
                chart,
                SelectedRuleSetName,
                folder,
                [
                    .. BuildLifetimeReportLines(chart),
                    .. BuildLifetimePremiumDeepDiveLines(chart),
                    .. BuildGokakuGuideLines(chart),
                ],
                namingCandidates,
                lifetimeSvgs,
                CurrentProfile(),
                IsTrial,
                SelectedDesignThemeId);
            // Export runs on the thread pool. Any exception lands in the catch below, which
            // updates only the PDF status, not the general status.
            var result = await Task.Run(() => _lifetimeExporter.Export(request));
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "一生鑑定書の作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Arms are tried in order. A compatibility request with no result falls through to the
    /// presenter arm. Naming diagrams are built whether or not a presenter exists.
    /// </summary>
    private IReadOnlyList<string>? BuildPdfSvgs(ReportExportKind kind) => kind switch
    {
        ReportExportKind.NamingSupport => [ChartSvgBuilder.NamingSvg(NamingSurname, [.. NamingCandidates])],
        ReportExportKind.Compatibility when LastCompatibility is not null =>
            [ChartSvgBuilder.CompatibilitySvg(LastCompatibility.A.DisplayName, LastCompatibility.B.DisplayName, BuildCompatibilityScoreRows(LastCompatibility))],
        _ when Presenter is not null => ChartSvgBuilder.Build(Presenter),
        _ => null,
    };

    /// <summary>現在の鑑定内容からPDFと同じ実ページのプレビューを生成する（命名書は鑑定なしでも可）。</summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // A blank argument keeps the previous kind, so a redraw after a theme change re-renders
        // the same report kind.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        var reportKind = MapPdfKind(_previewKind);
        // Compatibility only needs a computed result; every other kind needs both a chart and
        // preview text.
        if (reportKind == ReportExportKind.Compatibility)
        {
            if (LastCompatibility is null) { PreviewStatus = "相性鑑定書は「相性鑑定」画面で相性を計算してからプレビューできます。"; return; }
        }
        else if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            PreviewStatus = "プレビューは鑑定実行後に表示できます。"; return;
        }
        // A request arriving while a render is in progress is dropped, not queued.
        if (IsPreviewBusy) return;
        IsPreviewBusy = true; PreviewStatus = "プレビューを生成中…";
        try
        {
            // Rendering goes to the temp folder through the same request builder as export.
            var request = BuildExportRequest(reportKind, Path.GetTempPath());
            if (request is null) { PreviewStatus = "プレビューを生成できませんでした。"; return; }
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            // The old pages are replaced only after rendering succeeds; on an error they stay on
            // screen.
            PreviewPages.Clear();
            foreach (var page in pages) PreviewPages.Add(page);
            var themeName = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ ／ デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex) { PreviewStatus = "プレビュー生成でエラー: " + ex.Message; }
        finally
        {
            IsPreviewBusy = false;
            // A design change during the render redraws once more, now in the new design.
            if (_previewRedrawPending) { _previewRedrawPending = false; _ = RefreshPreviewAsync(_previewKind); }
        }
    }

    /// <summary>デザインを切り替えたら、表示中のプレビューを新デザインで作り直す。</summary>
    protected override void OnDesignThemeChanged()
    {
        // Only redraws when a preview exists or is being made; one being made is redrawn when it
        // ends. The task is discarded, and its errors are caught inside RefreshPreviewAsync.
        if (IsPreviewBusy) _previewRedrawPending = true;
        else if (PreviewPages.Count > 0) _ = RefreshPreviewAsync(_previewKind);
    }

    /// <summary>
    /// Matching ignores case. Null or unknown kinds map to the standard report.
    /// </summary>
    private static ReportExportKind MapPdfKind(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.Summary,
        "naming" => ReportExportKind.NamingSupport,
        "compatibility" => ReportExportKind.Compatibility,
        _ => ReportExportKind.Standard
    };

    private ReportExportRequest? BuildExportRequest(ReportExportKind reportKind, string outputDirectory)
    {
        if (reportKind == ReportExportKind.Compatibility)
        {
            var content = BuildCompatibilityExportContent();
            // No compatibility content yields a null request, which the preview reports as a
            // failure.
            if (content is null) return null;
            return new ReportExportRequest(
                content.Value.SubjectName,
                "相性鑑定",
                SelectedRuleSetName,
                content.Value.ReadingText,
                content.Value.Lines,
                outputDirectory,
                reportKind,
                CurrentProfile(),
                BuildPdfSvgs(reportKind),
                IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }
        if (LastChart is null) return null;
        return new ReportExportRequest(
            LastChart.Input.DisplayName,
            IntakeThemeText,
            SelectedRuleSetName,
            ReadingEditorText ?? PreviewText ?? "",
            BuildReportLines(LastChart),
            outputDirectory,
            reportKind,
            CurrentProfile(),
            BuildPdfSvgs(reportKind),
            IsTrial,
            DesignThemeId: SelectedDesignThemeId);
    }

    /// <summary>
    /// Produces seven rows, each with its score, a grade from GradeOf and a detail string. The five
    /// grid rows show A's element×B's element, and the sansai row shows the two patterns.
    /// </summary>
    private static IReadOnlyList<CompatibilityScoreRow> BuildCompatibilityScoreRows(SeimeiCompatibilityResult c) =>
    [
        new("人格", c.PersonScore, GradeOf(c.PersonScore), SeimeiCodes.Kanji(c.A.Grids.Person.Element) + "×" + SeimeiCodes.Kanji(c.B.Grids.Person.Element)),
        new("総格", c.TotalScore, GradeOf(c.TotalScore), SeimeiCodes.Kanji(c.A.Grids.Total.Element) + "×" + SeimeiCodes.Kanji(c.B.Grids.Total.Element)),
        new("天格", c.HeavenScore, GradeOf(c.HeavenScore), SeimeiCodes.Kanji(c.A.Grids.Heaven.Element) + "×" + SeimeiCodes.Kanji(c.B.Grids.Heaven.Element)),
        new("地格", c.EarthScore, GradeOf(c.EarthScore), SeimeiCodes.Kanji(c.A.Grids.Earth.Element) + "×" + SeimeiCodes.Kanji(c.B.Grids.Earth.Element)),
        new("外格", c.OuterScore, GradeOf(c.OuterScore), SeimeiCodes.Kanji(c.A.Grids.Outer.Element) + "×" + SeimeiCodes.Kanji(c.B.Grids.Outer.Element)),
        new("三才", c.SansaiScore, GradeOf(c.SansaiScore), c.A.Sansai.Pattern + "×" + c.B.Sansai.Pattern),
        new("総合", c.Score, GradeOf(c.Score), c.Fortune.ToString()),
    ];

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        if (TrialBlocked("AI文章仕上げ")) return;
        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }
        // The status bar shows the Mode reported with the polished result.
        var polished = await _polishText.ExecuteAsync(source);
        ReadingEditorText = polished.Text;
        StatusMessage = polished.Mode;
    }

    /// <summary>
    /// 顧客を台帳へ登録する。体験版では5件を上限とする。
    /// ライセンス認証済みは無制限。
    /// </summary>
    [RelayCommand]
    private void CreateCustomer()
    {
        if (TrialBlocked("顧客の登録")) return;
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null) { StatusMessage = error; return; }

        // The limit of 5 is counted on the in-memory Customers list, not in the database.
        if (IsTrial && Customers.Count >= 5)
        {
            StatusMessage = $"体験版では顧客登録は{5}件までです。ライセンス認証で無制限になります（設定→ライセンス）。";
            return;
        }

        var gender = request.Gender;
        // A temporary id from the time of day down to milliseconds; it is replaced by the database
        // id when the save succeeds.
        var temporaryId = $"C-{DateTime.Now:HHmmssfff}";
        var reading = (request.SurnameReading + " " + request.GivenReading).Trim();
        // A missing birth date is stored as 2000-01-01, which also feeds the age shown in birthday
        // alerts.
        var birth = request.BirthDate ?? new DateOnly(2000, 1, 1);
        var row = new CustomerListItem(
            temporaryId,
            request.DisplayName(),
            reading,
            birth,
            BirthTime: null,
            GenderLabel(gender),
            "未実行");
        try
        {
            // Blocks the calling thread until the async save completes.
            var dto = _createCustomer.ExecuteAsync(new CreateCustomerRequest(
                request.DisplayName(), reading, birth, null, gender,
                "", "")).GetAwaiter().GetResult();
            row = row with { CustomerId = dto.CustomerId };
        }
        catch (Exception ex)
        {
            // On a save failure the row is still listed with its temporary id, so the screen stays
            // usable.
            StatusMessage = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message;
            Customers.Insert(0, row);
            GroupMembers.Insert(0, new SelectableMember(row));
            SelectedCustomer = row;
            return;
        }
        // New customers go to the top of both the customer list and the group member list.
        Customers.Insert(0, row);
        GroupMembers.Insert(0, new SelectableMember(row));
        SelectedCustomer = row;
        StatusMessage = $"顧客「{request.DisplayName()}」を登録しました。";
    }

    /// <summary>
    /// 選んだ顧客の保存済み鑑定（直近50件）を鑑定履歴として一覧に読み込む。
    /// </summary>
    private void RefreshReadingHistory()
    {
        // Cleared first, so having no selection or a load failure leaves an empty list rather than
        // the previous customer's rows.
        ReadingHistory.Clear();
        if (SelectedCustomer is null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }
        try
        {
            // Fetches at most 50 sessions and waits synchronously.
            var sessions = _listReadingSessions
                .ExecuteAsync(SelectedCustomer.CustomerId, 50)
                .GetAwaiter().GetResult();
            foreach (var dto in sessions)
            {
                // The rule set id is shown as its display name when a matching rule set is loaded,
                // otherwise as the raw id.
                ReadingHistory.Add(new ReadingHistoryRow(
                    dto.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    dto.Theme,
                    RuleSets.FirstOrDefault(r => r.RuleSetId == dto.RuleSetId)?.DisplayName ?? dto.RuleSetId));
            }
            ReadingHistoryStatus = sessions.Count == 0
                ? SelectedCustomer.DisplayName + " 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            // Any exception from the load is reported with this one message.
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>今日から30日以内に誕生日を迎える顧客を一覧にする。</summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var c in Customers)
        {
            // The day is clamped to the month's length. For example, a Feb 29 birthday falls on
            // Feb 28 in a non-leap year.
            var next = new DateOnly(today.Year, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year, c.BirthDate.Month)));
            // A birthday already past this year moves to next year, so the day count below is
            // never negative.
            if (next < today) next = new DateOnly(today.Year + 1, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, c.BirthDate.Month)));
            // Dates are compared by day numbers; a birthday today gives 0 and is included.
            var days = next.DayNumber - today.DayNumber;
            // The age is the one being reached on that birthday, calculated as next.Year minus the
            // birth year.
            if (days >= 0 && days <= 30) BirthdayAlerts.Add(new CustomerAlert(c.DisplayName, $"{next:M/d}（あと{days}日）", $"{next.Year - c.BirthDate.Year}歳の誕生日"));
        }
        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }
}
