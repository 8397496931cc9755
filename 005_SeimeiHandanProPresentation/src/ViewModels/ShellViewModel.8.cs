/*
 * Partial shell view-model that turns property changes and commands into chart recomputation,
 * readings and saved output. Every intake edit, rule-set change and customer change ends in
 * RecomputeChart. The reading commands build a person from the intake, compute a chart through
 * either the chart application service or the separate calc and reading services, and pass the
 * result to LoadWorkbenchAsync. The chart, reading and tsuhenji workspace fields that a reading
 * leaves behind feed the PDF exports and the preview, so a reading must run first. Long commands
 * clear their busy flags in finally and report errors through StatusMessage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application;
using SeimeiHandanPro.Application.Reading;
using SeimeiHandanPro.Core;
using SeimeiHandanPro.Core.Calc;
using SeimeiHandanPro.Core.DomainModel;
using SeimeiHandanPro.Core.Input;
using SeimeiHandanPro.Core.Rules;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
#pragma warning disable IDE0005
using CommunityToolkit.Mvvm.ComponentModel;
using SeimeiHandanPro.Core.Reference;
using SeimeiHandanPro.Presentation.Views;
#pragma warning restore IDE0005

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Backs a generated UserGlyphStyle property; the user glyph and stroke fields start as "明朝"
    /// and empty strings, not null.
    /// </summary>
    [ObservableProperty]
    private string _userGlyphStyle = "明朝";

    [ObservableProperty]
    private string _userRadicalStroke = "";

    [ObservableProperty]
    private string _userReisu = "";

    [ObservableProperty]
    private string _userGaikaku = "";

    [ObservableProperty]
    private string _userRuleSetStatus = "";

    /// <summary>
    /// Status line for the preview panel, kept apart from StatusMessage so preview progress and
    /// failures don't overwrite the main status.
    /// </summary>
    [ObservableProperty]
    private string? _previewStatus = "";

    /// <summary>
    /// True only while RefreshPreviewAsync is building a preview; it is set and cleared together
    /// with _previewRefreshInFlight.
    /// </summary>
    [ObservableProperty]
    private bool _isPreviewBusy;

    /// <summary>
    /// Runs only when the generated setter sees a new value, so the reassignments below re-enter
    /// this handler once with the replacement screen.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // While the app is locked, every screen request is redirected to ManualActivation, and
        // that redirect then passes this check on re-entry.
        if (IsLocked && value != AppScreen.ManualActivation) {
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        // Screens not allowed for the edition fall back to the Dashboard instead of being
        // rejected, so the selection always lands somewhere valid.
        if (!AppScreenPolicy.IsAllowed(value)) {
            SelectedScreen = AppScreen.Dashboard;
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        // Keeps the nav list's selection in step with a screen change that did not come from the
        // nav list.
        SyncNavSelection();
    }

    /// <summary>
    /// Selecting a customer reloads the intake from that customer, recomputes the chart and reloads
    /// the reading history, in that order, so the chart and history reflect the newly applied
    /// intake values.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        // The delete command caches its CanExecute result, so it must be told that the selection
        // changed.
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        RecomputeChart();
        RefreshReadingHistory();
    }

    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    /// <summary>
    /// Each intake field below recomputes the chart on every change, so typing a name recomputes
    /// once per edit.
    /// </summary>
    partial void OnIntakeSurnameChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGivenNameChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeSurnameReadingChanged(string? value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGivenReadingChanged(string? value)
    {
        RecomputeChart();
    }

    partial void OnIntakeStrokeOverridesTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeBirthDateTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnIntakeGenderTextChanged(string value)
    {
        RecomputeChart();
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // A selection made while _isSyncingNav is set is ignored, so mirroring the screen into the
        // nav list cannot feed back into SelectedScreen; clearing the nav selection to null never
        // changes the screen.
        if (_isSyncingNav || value is null) {
            return;
        }

        SelectedScreen = value.Screen;
    }

    partial void OnKikkyo81QueryChanged(string value)
    {
        LoadKikkyo81Dictionary(value);
    }

    /// <summary>
    /// Only updates the status text; the question-answering path reads IsLearningMode itself when
    /// building a request.
    /// </summary>
    partial void OnIsLearningModeChanged(bool value)
    {
        StatusMessage = value
            ? "学習モード（教えてモード）をオンにしました。AIが根拠（式・ルール）を示して段階的に説明します。"
            : "学習モードをオフにしました。";
    }

    [RelayCommand]
    private void UpgradeToPro()
    {
        PlanStatusMessage = "本アプリは故障紗綾の鑑定にて無料でご利用いただけます。";
    }

    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        if (SelectedCustomer is null) {
            return;
        }

        // Deletion needs the persistent app variant; other app types keep the customer and only
        // report that deletion is unavailable.
        if (App is SeimeiPersistentApp persistent) {
            persistent.DeleteCustomer(SelectedCustomer.Id);
            RefreshCustomers();
            StatusMessage = "選択中の顧客を削除しました。";
        } else {
            StatusMessage = "この版では顧客の削除を利用できません。";
        }
    }

    /// <summary>
    /// Backs the delete command's CanExecute; the command body still rechecks for null in case it
    /// is invoked directly.
    /// </summary>
    private bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        // Unlike OnSelectedScreenChanged, a disallowed target leaves the current screen unchanged
        // and only sets a message.
        if (!AppScreenPolicy.IsAllowed(screen)) {
            StatusMessage = "この版ではアクセスできない画面です。";
            return;
        }

        SelectedScreen = screen;
    }

    [RelayCommand]
    private async Task AskLearningQuestion(string? question)
    {
        // A blank argument falls back to LearningQuestion, and the result is trimmed; for example
        // a null argument with LearningQuestion "  なぜ? " gives "なぜ?", while an all-whitespace
        // question gives an empty string and stops here.
        string q = (string.IsNullOrWhiteSpace(question) ? LearningQuestion : question)?.Trim() ?? "";
        if (q.Length == 0) {
            StatusMessage = "教えて／学習したい質問を入力してください。";
            return;
        }

        // The trimmed question is written back so the input box shows exactly what was sent.
        LearningQuestion = q;
        IsChatBusy = true;
        string modeLabel = IsLearningMode ? "学習モード" : "一般相談モード";
        StatusMessage = $"{modeLabel}で回答を作成しています…";
        try
        {
            // The request uses CancellationToken.None, so it cannot be cancelled from here; an
            // exception escapes the command, but the finally block still clears IsChatBusy.
            AiChatResponse response = await _services.AiChat.GetAnswerAsync(BuildLearningChatRequest(q), CancellationToken.None);
            LearningAnswer = response.Text;
            AppendToConversation(q, response.Text);
            // The fallback message takes priority, so a local-rule answer is reported as such even
            // in learning mode.
            StatusMessage = response.UsedLocalFallback
                ? "クラウド接続なしのため、手元のルールで回答しました。"
                : IsLearningMode ? "学習説明を表示しました。" : "AIが回答しました（一般相談モード）。";
        }
        finally
        {
            IsChatBusy = false;
        }
    }

    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // A blank rule-set id stops the reading before any busy state is raised.
        if (string.IsNullOrWhiteSpace(SelectedRuleSetId)) {
            StatusMessage = "鑑定基準が選択されていません。";
            return;
        }

        IsExecuting = true;
        StatusMessage = "計算中です。";
        try
        {
            Core.Person person = BuildCurrentPerson();
            TsuhenjiVariantResolver.Resolve(person, SelectedRuleSetId, _ruleSets);
            // An empty array is passed when no extra gogyo relationships were added, so the
            // services always receive a non-null list.
            IReadOnlyList<GogyoEngine.GogyouRelationship> additional = _gogyoAdditionalRelationships.Count > 0
                ? _gogyoAdditionalRelationships
                : Array.Empty<GogyoEngine.GogyouRelationship>();
            // With the combined chart service, one call yields the chart, reading, sections and a
            // resolved person that replaces the locally built one; otherwise the three pieces come
            // from the reading, calc and polish services separately.
            if (_services.Chart is SeimeiChartApplicationService chartService)
            {
                SeimeiChartComputeResult result = chartService.Compute(person, SelectedRuleSetId, additional);
                // The engine may settle on a different rule set than the one requested; if the id
                // changes, the generated setter fires OnSelectedRuleSetIdChanged and so recomputes
                // the chart.
                SelectedRuleSetId = result.Chart.RulesetId;
                person = result.ResolvedPerson;
                await LoadWorkbenchAsync(person, result.Chart, result.Reading, result.ReadingSections, existingCustomerId: null);
            }
            else
            {
                Reading reading = _services.Readings.Generate(person, SelectedRuleSetId, additional);
                FutsuuManifest chart = _services.Calc.Compute(person, SelectedRuleSetId, additional);
                IReadOnlyList<SeimeiHandanPro.Application.Reading.ReadingSection> readingSections = _services.Polish.BuildReadingSections(reading, chart);
                SelectedRuleSetId = chart.RulesetId;
                await LoadWorkbenchAsync(person, chart, reading, readingSections, existingCustomerId: null);
            }

            LastCalcChoice = SelectedRuleSetDisplayName;

            RefreshCustomers();
            // The customer list is refreshed before reading SelectedCustomer, so the current
            // customer id comes from the reloaded list.
            CurrentCustomerId = SelectedCustomer?.Id;
            // A fresh reading counts as saved state; only the polishing command marks the text
            // dirty.
            _isDirty = false;
            StatusMessage = $"本プログラム：{SelectedRuleSetDisplayName}で計算しました。";
            VisibilityChanged();
            // There is no catch block, so any failure skips the status update and the result
            // window, and only IsExecuting is reset.
            ShowResultWindow();
        }
        finally
        {
            IsExecuting = false;
        }
    }

    [RelayCommand]
    private async void ApplyVariant(VariantOption? variant)
    {
        if (variant is null) {
            return;
        }

        IsExecuting = true;
        try
        {
            Core.Person person = BuildCurrentPerson();
            // The variant's manifest is resolved against the variant's rule set and written into
            // the person before any chart is computed, so the chart and reading below see the
            // variant's tsuhenji.
            TsuhenjiManifest tsuhenji = TsuhenjiVariantResolver.Resolve(
                person,
                variant.RulesetId,
                _ruleSets);
            TsuhenjiCalculator.ApplyManifestToPerson(person, tsuhenji);

            IReadOnlyList<GogyoEngine.GogyouRelationship> additional = _gogyoAdditionalRelationships.Count > 0
                ? _gogyoAdditionalRelationships
                : Array.Empty<GogyoEngine.GogyouRelationship>();

            // Only the concrete SeimeiChartApplicationService is asked for ComputeForRuleSet; any
            // other chart service falls back to the calc service.
            TenaiManifest tenai = _services.Chart is SeimeiChartApplicationService
                ? _services.Chart.ComputeForRuleSet(person, variant.RulesetId, additional)
                : _services.Calc.Compute(person, variant.RulesetId, additional);

            SelectedRuleSetId = tenai.RulesetId;
            // Alternatives are populated on the person before the tsuhenji panel is refreshed,
            // which reads from that same person.
            KanjiLookupService.PopulateTsuhenjiAlternatives(person, variant.RulesetId);
            await RefreshTsuhenjiPanelAsync(person, variant.RulesetId);

            // The reading is generated with the id the chart actually used, not the variant's
            // requested id, so reading and chart agree.
            Reading reading = _services.Readings.Generate(person, tenai.RulesetId, additional);
            IReadOnlyList<SeimeiHandanPro.Application.Reading.ReadingSection> sections = _services.Polish.BuildReadingSections(reading, tenai);
            LastCalcChoice = $"通変異体: {variant.DisplayLabel}";

            // An existing current customer id wins; otherwise the customer store is searched by
            // person, and it may find none.
            string? customerId = CurrentCustomerId ?? _services.Customers.FindIdForPerson(person);
            await LoadWorkbenchAsync(person, tenai, reading, sections, customerId);

            RefreshCustomers();
            if (!string.IsNullOrWhiteSpace(customerId))
            {
                CurrentCustomerId = customerId;
                // Reselecting the customer fires OnSelectedCustomerChanged, which reapplies that
                // customer's intake and recomputes the chart after the variant result has been
                // loaded.
                SelectedCustomer = Customers.FirstOrDefault(customer => string.Equals(customer.Id, customerId, StringComparison.Ordinal));
            }

            _isDirty = false;
            StatusMessage = $"通変異体「{variant.DisplayLabel}」を反映しました。";
            VisibilityChanged();
        }
        finally
        {
            IsExecuting = false;
        }
    }

    [RelayCommand]
    private void SearchNamingCandidates()
    {
        NamingViewModel.SearchCandidates();
        // The first candidate is selected and a proposal built only when the last search found
        // candidates; an empty search leaves the previous selection in place.
        if (_runtime?.Naming.LastSearchResult is { Candidates.Count: > 0 })
        {
            NamingViewModel.SelectedCandidate = NamingViewModel.Candidates.FirstOrDefault();
            PopulateNamingProposal(_runtime.Naming.LastSearchResult.Query, NamingViewModel.Candidates.FirstOrDefault());
        }
    }

    [RelayCommand]
    private void AnalyzeBusinessName()
    {
        if (string.IsNullOrWhiteSpace(BusinessTradeName)) {
            StatusMessage = "屋号を入力してください。";
            return;
        }

        try
        {
            IReadOnlyList<LegalKind> legalEnum = _services.LegalKinds.Load();
            // If no legal-kind entry has the id in BusinessLegalKind, kind becomes the type's
            // default value and is passed on unchanged.
            LegalKind kind = legalEnum.Where(item => item.Id == BusinessLegalKind).Select(item => item.Kind).FirstOrDefault();
            BusinessNameResult result = _services.BusinessName.Diagnose(kind, BusinessTradeName, BusinessLegalOrder);
            PopulateBusinessNameMetrics(result);
            StatusMessage = $"屋号鑑定しました（{result.TradeNameStrokes}＋{result.LegalStrokes}）。";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task ExportBusinessPdfReportAsync()
    {
        if (!CanUsePdfReport()) {
            StatusMessage = "無料プランではPDF出力を利用できません。";
            return;
        }

        if (string.IsNullOrWhiteSpace(BusinessTradeName)) {
            StatusMessage = "屋号を入力してください。";
            return;
        }

        try
        {
            IReadOnlyList<LegalKind> legalEnum = _services.LegalKinds.Load();
            LegalKind kind = legalEnum.Where(item => item.Id == BusinessLegalKind).Select(item => item.Kind).FirstOrDefault();
            // The diagnosis is rerun here instead of reusing the last analysis, so the PDF always
            // matches the current trade-name inputs.
            BusinessNameResult result = _services.BusinessName.Diagnose(kind, BusinessTradeName, BusinessLegalOrder);
            PopulateBusinessNameMetrics(result);
            string fullName = kind.BuildRegisteredName(BusinessTradeName, BusinessLegalOrder);
            // Control characters are dropped before SanitizeFileName so they cannot reach the file
            // name; SanitizeFileName then handles the rest.
            string safeName = string.Concat(fullName.Where(ch => !char.IsControl(ch)));
            // The file name joins the cleaned registered name, a fixed label, the diagnosed gogyo
            // value and the local date formatted as yyyyMMdd.
            string fileName = $"{SanitizeFileName(safeName)}_会社名_{result.Gogyo}_{DateTime.Now:yyyyMMdd}.pdf";
            // The same font name goes to both building and rendering, so the layout and the drawn
            // glyphs use one typeface.
            const string jaFont = "Noto Sans CJK JP";
            ReportDocument doc = _services.PdfReport.BuildBusinessReport(
                kind,
                BusinessTradeName,
                BusinessLegalOrder,
                result,
                Page1ClientIntroLabel,
                jaFont);
            // Order: render bytes, save the file, persist the services, save stroke-database
            // changes, and only then open the preview, so the preview only appears after saving
            // succeeds.
            byte[] bytes = _services.PdfReport.Render(doc, jaFont);
            _services.Report.Save(fileName, bytes, "application/pdf");
            _services.Persist();
            KanjiStrokeDatabase.SaveChanges();
            OpenReportPreview($"{result.TradeNameStrokes}＋{result.LegalStrokes}", fileName, bytes);
            StatusMessage = App.Language.IsJapanese
                ? $"PDFを保存しました：{fileName}"
                : $"Saved PDF: {fileName}";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void SearchKikkyo81()
    {
        LoadKikkyo81Dictionary(Kikkyo81Query);
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        if (CompatibilityMembers.Count < 2) {
            StatusMessage = "2人以上登録してください。";
            return;
        }

        CompatibilityResult result = _services.Compatibility.Compare(Application.CompatibilityMode.Pair, CompatibilityMembers);
        PopulateCompatibilityPanels(result, "ペア相性");
        StatusMessage = $"2者相性を計算しました（総合{result.Overall.Score}／{result.Overall.Band}）。";
    }

    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        if (CompatibilityMembers.Count < 2) {
            StatusMessage = "2人以上登録してください。";
            return;
        }

        CompatibilityResult result = _services.GroupCompatibility.Evaluate(CompatibilityMembers);
        PopulateCompatibilityPanels(result, "組相性");
        StatusMessage = $"{CompatibilityMembers.Count}人の組相性を計算しました（平均{result.Overall.Score}／{result.Overall.Band}）。";
    }

    [RelayCommand]
    private async Task ExportPdfReportAsync(string? exportMode)
    {
        if (!CanUsePdfReport()) {
            StatusMessage = "無料プランではPDF出力を利用できません。";
            return;
        }

        // All three require an earlier reading; _currentTenaiPerson is checked even though the
        // report is built from the chart and reading fields.
        if (_lastChart is null || _lastReading is null || _currentTenaiPerson is null) {
            StatusMessage = "先に鑑定を実行してください。";
            return;
        }

        try
        {
            const string jaFont = "Noto Sans CJK JP";
            ReportDocument doc = _services.PdfReport.BuildDualReport(
                _lastChart.Sessei,
                _lastChart.Chart,
                _lastReading,
                _lastReading.Polished,
                _workspaceTsuhenjiTitle,
                _workspaceTsuhenjiName,
                _workspaceTsuhenjiRuleSet,
                _workspaceTsuhenjiMetrics,
                _workspaceTsuhenjiUtant,
                Page1ClientIntroLabel,
                jaFont);

            // Only the exact, case-sensitive string "single" selects one page per sheet; null or
            // any other value gives the four-quadrant layout.
            PdfPageLayout? layout = string.Equals(exportMode, "single", StringComparison.Ordinal)
                ? PdfPageLayout.SinglePerPage
                : PdfPageLayout.MultiQuadrant;
            byte[] bytes = _services.PdfReport.Render(doc, jaFont, layout);
            string reportName = FilingName();
            // The file-name label is picked by the same test as the layout, so it always matches
            // the rendered layout.
            string mode = string.Equals(exportMode, "single", StringComparison.Ordinal) ? "1変" : "4分割";
            string fileName = $"{SanitizeFileName(reportName)}_{DateTime.Now:yyyyMMdd}_{mode}.pdf";
            _services.Report.Save(fileName, bytes, "application/pdf");
            _services.Persist();
            // The preview title joins the tenkaku, jinkaku and chikaku strokes with full-width
            // plus signs, for example 12, 20 and 15 give "12＋20＋15".
            string kakuDisp = $"{_lastChart.TenkakuStroke}＋{_lastChart.JinkakuStroke}＋{_lastChart.ChikakuStroke}";
            OpenReportPreview(kakuDisp, fileName, bytes);
            StatusMessage = App.Language.IsJapanese
                ? $"PDFを保存しました：{fileName}"
                : $"Saved PDF: {fileName}";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task ExportLifetimePdfReportAsync()
    {
        if (!CanUsePdfReport()) {
            StatusMessage = "無料プランではPDF出力を利用できません。";
            return;
        }

        // The lifetime text must exist before the reading check, so this message wins when both
        // are missing.
        if (string.IsNullOrWhiteSpace(LifetimeReportText)) {
            StatusMessage = "生涯運を生成してからお試してください。";
            return;
        }

        if (_lastChart is null || _currentPerson is null) {
            StatusMessage = "先に鑑定を実行してください。";
            return;
        }

        try
        {
            const string jaFont = "Noto Sans CJK JP";
            // Saved section JSON is reused when present; otherwise sections are rebuilt from the
            // last reading, with an empty Reading used when none exists.
            IReadOnlyList<SeimeiHandanPro.Application.Reading.ReadingSection> sections = string.IsNullOrWhiteSpace(_lastReadingSectionsJson)
                ? _services.Reading.Polish.BuildReadingSections(_lastReading ?? new Reading(), _lastChart)
                : _services.Reading.Polish.DeserializeSections(_lastReadingSectionsJson);
            // Missing influence JSON yields an empty list, so the report is still built without
            // rule-set influences.
            IReadOnlyList<RulesetInfluence> influences = string.IsNullOrWhiteSpace(_lastInfluencesJson)
                ? Array.Empty<RulesetInfluence>()
                : _services.Reading.Polish.DeserializeInfluences(_lastInfluencesJson);
            ReportDocument doc = _services.PdfReport.BuildLifetimeReport(
                _lastChart.Sessei,
                _lastChart.Chart,
                sections,
                influences,
                SelectedAiModel,
                L3IsCompleteOnDevice,
                LifetimeReportText,
                Page1ClientIntroLabel,
                jaFont);

            byte[] bytes = _services.PdfReport.Render(doc, jaFont);
            // Control characters are stripped from the filing name before sanitizing, as in the
            // business report.
            string safeName = string.Concat(FilingName().Where(static ch => !char.IsControl(ch)));
            string fileName = $"{SanitizeFileName(safeName)}_生涯運_{DateTime.Now:yyyyMMdd}.pdf";
            _services.Report.Save(fileName, bytes, "application/pdf");
            _services.Persist();
            string kakuDisp = $"{_lastChart.TenkakuStroke}＋{_lastChart.JinkakuStroke}＋{_lastChart.ChikakuStroke}";
            OpenReportPreview(kakuDisp, fileName, bytes);
            StatusMessage = App.Language.IsJapanese
                ? $"PDFを保存しました：{fileName}"
                : $"Saved PDF: {fileName}";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task RefreshPreviewAsync(string? exportMode)
    {
        if (!CanUsePdfReport()) {
            StatusMessage = "無料プランではPDF出力を利用できません。";
            return;
        }

        if (_lastChart is null || _lastReading is null) {
            StatusMessage = "先に鑑定を実行してください。";
            return;
        }

        // A refresh already in progress makes further requests return silently, with no status
        // change.
        if (_previewRefreshInFlight) {
            return;
        }

        _previewRefreshInFlight = true;
        IsPreviewBusy = true;
        // L chooses between the Japanese and English message; the preview status uses it, while
        // most other statuses here are Japanese only.
        PreviewStatus = L("最新内容でプレビューを更新しています…", "Refreshing the preview…");

        try {
            const string jaFont = "Noto Sans CJK JP";
            ReportDocument doc = _services.PdfReport.BuildDualReport(
                _lastChart.Sessei,
                _lastChart.Chart,
                _lastReading,
                _lastReading.Polished,
                _workspaceTsuhenjiTitle,
                _workspaceTsuhenjiName,
                _workspaceTsuhenjiRuleSet,
                _workspaceTsuhenjiMetrics,
                _workspaceTsuhenjiUtant,
                Page1ClientIntroLabel,
                jaFont);

            PdfPageLayout layout = string.Equals(exportMode, "single", StringComparison.Ordinal)
                ? PdfPageLayout.SinglePerPage
                : PdfPageLayout.MultiQuadrant;

            // The preview is rendered straight to a visual; PreviewReportPdf and the file name are
            // cleared, so the preview is not tied to any saved PDF.
            PreviewReportVisual = _services.Report.RenderPreview(doc, jaFont, layout);
            HasPreviewReport = true;
            PreviewReportPdf = null;
            PreviewReportFileName = "";
            PreviewReportTitle = $"{_lastChart.TenkakuStroke}＋{_lastChart.JinkakuStroke}＋{_lastChart.ChikakuStroke}";
            PreviewReportSubtitle = L("鑑定報告書（最新プレビュー）", "Chart report (up-to-date preview)");
            LoadPendingSocialPostPreviewIfAny();
            PreviewStatus = L("下のプレビューを更新しました。印刷されるイメージはこちらでご確認ください。", "The preview below has been updated. Review it for the final print layout.");
        }
        catch (Exception ex) {
            PreviewStatus = L("プレビューの更新に失敗しました: ", "Failed to refresh the preview: ") + ex.Message;
        }
        finally {
            // The flags are reset in finally, so a failed refresh never blocks later refreshes.
            _previewRefreshInFlight = false;
            IsPreviewBusy = false;
        }
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        if (string.IsNullOrWhiteSpace(ReadingBodyText)) {
            StatusMessage = "整える鑑定文がありません。";
            return;
        }

        IsExecuting = true;
        StatusMessage = "AI がOCRで読めた言葉の意味を理解して文章へ組んでいます。";
        try
        {
            // Both values fall back to empty strings so the polisher never receives null.
            string ruleSet = SelectedRuleSetDisplayName ?? "";
            string rawText = ReadingBodyText ?? "";
            TextFlowPolisher.Result polished = await _services.Polish.PolishAsync(rawText, ruleSet);
            ReadingBodyText = polished.Text;
            ApplyPolishedReading(polished);
            StatusMessage = "AIが元文を生かして読みやすく整えました。";
            // AI-polished text differs from the computed reading, so the workbench is marked
            // dirty, unlike after a fresh reading.
            _isDirty = true;
        }
        finally
        {
            IsExecuting = false;
            // The polish debug JSON is written in finally, so it is saved even when polishing
            // throws.
            SavePolishDebugJson();
        }
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        if (_runtime is null) {
            StatusMessage = "顧客を保存する準備ができていません。";
            return;
        }

        try
        {
            Core.Person person = BuildCurrentPerson();
            string? origin = SelectedOriginRuleSetId();
            // A customer is a variant only when an origin rule set exists and differs from the
            // selected one; for example origin "A" with selection "B" calls CreateVariant, while a
            // null origin or "A" with "A" saves a plain customer.
            bool isDerived = !string.IsNullOrWhiteSpace(origin) && !string.Equals(origin, SelectedRuleSetId, StringComparison.Ordinal);

            string customerId;
            if (isDerived && !string.IsNullOrWhiteSpace(origin)) {
                customerId = _runtime.Customers.CreateVariant(person, origin!, SelectedRuleSetId, SelectedTenkakuHandan, SelectedJinkakuHandan);
            } else {
                customerId = _runtime.Customers.Save(person);
            }

            RefreshCustomers();
            CurrentCustomerId = customerId;
            // Selecting the saved customer fires OnSelectedCustomerChanged, so the intake is
            // reloaded from the stored record before the tab data refresh.
            SelectedCustomer = Customers.FirstOrDefault(customer => string.Equals(customer.Id, customerId, StringComparison.Ordinal));
            RefreshCustomerTabData();
            StatusMessage = "顧客を保存しました。";
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void AddAppointment()
    {
        if (_practice is null) {
            StatusMessage = "予約台帳を利用できません。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NewAppointmentCustomerName)) {
            StatusMessage = "顧客名を入力してください。";
            return;
        }

        // The missing-time prompt wording depends on the edition: the Trial text leaves out the
        // local-time note.
        if (NewAppointmentAtUtc is null) {
            StatusMessage = AppEdition.Kind == FortuneEditionKind.Trial
                ? "開始時刻を入力してください（yyyy-MM-dd HH:mm）。"
                : "開始時刻を入力してください（yyyy-MM-dd HH:mm、ローカル時刻）。";
            return;
        }

        // The name is passed trimmed, while the confirmation message below uses the untrimmed
        // text.
        _practice.Practice.AddAppointment(
            NewAppointmentCustomerName.Trim(),
            NewAppointmentAtUtc.Value,
            NewAppointmentDurationMinutes,
            NewAppointmentAmountYen,
            NewAppointmentNote);
        StatusMessage = $"{NewAppointmentCustomerName}さんの予約を追加しました。";
        // The name and note are cleared before repopulating from the current customer, which may
        // fill the name in again.
        NewAppointmentCustomerName = "";
        NewAppointmentNote = "";
        PopulateNewAppointmentFromCurrentCustomer();
        RefreshPractice();
    }

    [RelayCommand]
    private void GenerateMailDraft()
    {
        // Of the built pack, only the SNS summary is stored here.
        ConsultantCopyPack pack = ConsultantCopy.Build(MailDraft);
        SocialPostText = pack.SnsSummary;
        StatusMessage = "メール下書き・相談員原稿・SNS文を更新しました。";
    }

    [RelayCommand]
    private void ExportChartJson()
    {
        if (_currentPerson is null) {
            StatusMessage = "先に鑑定を実行してください。";
            return;
        }

        // Invariant culture keeps numbers in the JSON the same whatever the user's locale.
        string json = ChartExportService.ExportJson(_currentPerson, _lastChart, CultureInfo.InvariantCulture);
        // The file name uses the current Unix time in milliseconds, so exports made in different
        // milliseconds get different names.
        string name = $"chart_{DateTimeOffset.Now.ToUnixTimeMilliseconds()}.json";
        _services.Report.Save(name, System.Text.Encoding.UTF8.GetBytes(json), "application/json");
        StatusMessage = $"JSONエクスポート: {name}";
    }

    [RelayCommand]
    private void RunBatchReading()
    {
        // TrimEntries also strips a trailing '\r', so text with Windows line endings splits
        // cleanly, and blank lines are dropped.
        string[] lines = BatchReadingText
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (lines.Length == 0) {
            StatusMessage = "一括処理する行がありません。（1行に1人分：姓 名）";
            return;
        }

        var members = new List<Core.Person>();
        // Ids for the batch count up from one fresh base number, one per parsed person, so skipped
        // lines use no id.
        int baseSeq = FreshNumber("batch_");
        int id = baseSeq;
        foreach (string line in lines) {
            string[] parts = line.Split(new[] { ' ', '　', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) {
                continue;
            }

            var person = new Core.Person(
                $"seimei_handan_pro_batch_{id,03}",
                $"{parts[0]} {parts[1]}",
                parts[0],
                parts[1],
                Core.Strokes.OfText(parts[0]),
                Core.Strokes.OfText(parts[1]),
                null);
            members.Add(person);
            id++;
        }

        if (members.Count == 0) {
            StatusMessage = "解析可能な行がありません。";
            return;
        }

        // The rule set is checked only after parsing, so a batch with no parsable lines reports
        // that first.
        if (SelectedRuleset is null) {
            StatusMessage = "鑑定基準が未選択です。";
            return;
        }

        string headers = "番号,氏,名,天格,人格,地格,総格,外格,三才,陰陽,人数,鑑定基準";
        var rows = new List<List<string>> { new() { headers.Replace("番号", "#").Replace("氏", "氏名").Replace("名", "名").Replace("三才", "三才").Replace("陰陽", "陰陽").Replace("人数", "人数").Replace("鑑定基準", "鑑定基準") } };
        foreach (Core.Person person in members) {
            // Each person is computed with no extra gogyo relationships, unlike the interactive
            // reading, so batch results ignore the user's added relationships.
            TenaiManifest chart = _runtime!.Calc.Compute(person, SelectedRuleset.RuleSetId, Array.Empty<GogyoEngine.GogyouRelationship>());
            Reading reading = _runtime!.Readings.Generate(person, SelectedRuleset.RuleSetId, Array.Empty<GogyoEngine.GogyouRelationship>());
            rows.Add(new List<string> {
                person.CustomerNumber ?? "-",
                person.Family ?? "-",
                person.Given ?? "-",
                chart.TenkakuStroke.ToString(CultureInfo.InvariantCulture),
                chart.JinkakuStroke.ToString(CultureInfo.InvariantCulture),
                chart.ChikakuStroke.ToString(CultureInfo.InvariantCulture),
                chart.SougakuStroke.ToString(CultureInfo.InvariantCulture),
                chart.GaikakuStroke.ToString(CultureInfo.InvariantCulture),
                reading.Sanzai.ToString(CultureInfo.InvariantCulture),
                reading.Yinyang.ToString(CultureInfo.InvariantCulture),
                members.Count.ToString(CultureInfo.InvariantCulture),
                SelectedRuleSetDisplayName,
            });
        }

        _services.Batch.SaveCsv(members, rows);
        string batchFileName = $"batch_{baseSeq}_{DateTime.Now:yyyyMMdd_HHmm}.csv";
        StatusMessage = $"一括計算（ベース番号{baseSeq}）：{members.Count}人分が1組として保存されました（{batchFileName}）。";
    }

    [RelayCommand]
    private void SaveUserRuleSet()
    {
        UserRuleSet? draft = BuildUserRuleSetDraft();
        // A null draft ends the save silently; no status is set here.
        if (draft is null) {
            return;
        }

        // A blank description is replaced with the built-in default in both the input field and
        // the draft, so the validator never sees an empty description.
        if (string.IsNullOrWhiteSpace(draft.Description)) {
            UserRuleDescription = BuiltinUserRuleMaster.DefaultDescription;
            draft = draft with { Description = BuiltinUserRuleMaster.DefaultDescription };
        }

        // Validation runs before saving; on failure the reason goes to the rule-set status and
        // nothing is stored.
        if (!_userRuleSets.Validate(draft, out string invalidReason)) {
            UserRuleSetStatus = $"内容に不備: {invalidReason}";
            StatusMessage = "ルールセットの保存に失敗しました。";
            return;
        }

        UserRuleSet saved = _userRuleSets.Save(draft);
        IntakeSuggestionRefresh();
        RefreshRuleset();
        // The saved rule set is reselected by its id; if it is not in the refreshed rows, the
        // first row is selected instead.
        SelectedUserRuleSet = UserRuleSetRows.FirstOrDefault(item => item.UserRuleId == saved.UserRuleId) ?? UserRuleSetRows.FirstOrDefault();
        var currentSelection = SelectedUserRuleSet ?? UserRuleSetRows.FirstOrDefault();
        if (currentSelection is not null) {
            LoadRulesetInputsFrom(currentSelection);
        }

        UserRuleSetStatus = $"保存済み: {saved.Name}（出典: {SourceReferenceProjectSetKakusu.ReferenceIdSetKakusu}）";
        StatusMessage = "当ソフト独自のルールセットを保存しました。";

        // The diff runs against the new selection before moving to the rule-set settings screen.
        DiffSelectedRuleSets();
        SelectedScreen = AppScreen.RuleSetSettings;
    }

    /// <summary>
    /// The full menu, in display order; the third NavItem argument is an empty string for every
    /// entry.
    /// </summary>
    private static readonly IReadOnlyList<NavItem> EditionNavItems =
    [
        new NavItem(AppScreen.Dashboard, "ダッシュボード", ""),
        new NavItem(AppScreen.CustomerManagement, "顧客管理", ""),
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "結果（五格盤）", ""),
        new NavItem(AppScreen.SansaiInYou, "三才・陰陽", ""),
        new NavItem(AppScreen.Naming, "命名サポート", ""),
        new NavItem(AppScreen.BusinessName, "会社名・屋号鑑定", ""),
        new NavItem(AppScreen.Kikkyo81Dictionary, "81数理事典", ""),
        new NavItem(AppScreen.Learning, "学習・計算の根拠", ""),
        new NavItem(AppScreen.RuleSetComparison, "流派比較", ""),
        new NavItem(AppScreen.Compatibility, "相性鑑定", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", ""),
        new NavItem(AppScreen.PdfReport, "PDF出力", ""),
        new NavItem(AppScreen.Practice, "予約・売上", ""),
        new NavItem(AppScreen.RuleSetSettings, "流派・マスタ", ""),
        new NavItem(AppScreen.AiAssistant, "AIアシスタント", ""),
        new NavItem(AppScreen.SocialPost, "SNS投稿下書き", ""),
        new NavItem(AppScreen.Settings, "設定", ""),
    ];

    /// <summary>
    /// A reduced menu of four screens; it includes Settings, which the full list also ends with.
    /// </summary>
    private static readonly IReadOnlyList<NavItem> TrialNavItems =
    [
        new NavItem(AppScreen.IntakeExecution, "鑑定実行", ""),
        new NavItem(AppScreen.ChartWorkbench, "結果（五格盤）", ""),
        new NavItem(AppScreen.ReadingTextEditor, "鑑定文", ""),
        new NavItem(AppScreen.Settings, "設定", ""),
    ];

    /// <summary>
    /// Glossary terms for core concepts, kept as fixed data in this order.
    /// </summary>
    private static readonly string[] CoreGlossaryTerms =
    [
        "五格", "天格", "人格", "地格", "外格", "総格", "三才", "陰陽", "81数理", "霊数", "命名サポート", "部首独立画数",
    ];

    /// <summary>
    /// Keywords about stroke counting and the five-grid calculation, stored as fixed data.
    /// </summary>
    private static readonly string[] LearningKeywords =
    [
        "なぜ", "画数", "部首", "独立", "旧字", "正字", "霊数", "五格", "天格", "人格", "地格", "外格", "総格",
        "81数理", "数理", "三才", "五行", "陰陽", "相生", "相剋", "手順", "計算", "康熙",
    ];
}
