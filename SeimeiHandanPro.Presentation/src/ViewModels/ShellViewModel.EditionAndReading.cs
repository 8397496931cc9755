/*
 * Drives the main window of the name-reading app: it picks the visible screen, rebuilds the
 * navigation and rule-set lists, and runs readings from the intake fields. Two separate switches
 * shape it: AppEdition.IsPremium chooses titles, themes and extra screens, while IsActivated
 * (trial versus full licence) gates input, AI and commands. A reading flows from
 * BuildReadingRequestFromIntake through _executeReading into LastChart, whose setter rebuilds the
 * presenter, the alerts and the learning steps. RefreshCockpit then hands the chart and text to
 * the cockpit, mail pack and presentation views. Activation changes go through
 * OnActivationStateChanged, which rebuilds the lists and re-raises every property that depends on
 * IsActivated.
 */
using System.Collections.ObjectModel;
using FortuneKit.Application.Customers;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Core.Domain;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Operations;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Rulesets;
using ReportDesignThemeInfo = FortuneKit.Application.Operations.ReportDesignThemeInfo;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>画面遷移とアプリ全体状態を管理する画面コントローラ。</summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Depends only on the build edition, not on the licence, so a trial premium build still shows
    /// the premium title.
    /// </summary>
    public string TitleBarText => AppEdition.IsPremium
        ? "姓名判断プロプレミアム鑑定ソフト" : "姓名判断プロ鑑定ソフト";

    /// <summary>左サイドバーのブランド名。</summary>
    public string SidebarBrandName => AppEdition.IsPremium
        ? "姓名判断プロプレミアム" : "姓名判断プロ鑑定";

    public string SidebarEditionLabel => AppEdition.IsPremium
        ? "Professional Premium Edition" : "Professional Edition";

    /// <summary>
    /// Fixed by the build; the licence state is exposed separately through IsProEdition and
    /// IsActivated.
    /// </summary>
    public bool IsPremiumEdition => AppEdition.IsPremium;

    /// <summary>
    /// Premium builds get a new list on every read: the base DesignThemeOptions followed by two
    /// extra themes. Other builds return the base list itself.
    /// </summary>
    public IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions =>
        AppEdition.IsPremium
            ? [.. DesignThemeOptions, new ReportDesignThemeInfo("sumi-shu", "墨朱（墨×朱・プレミアム限定）"),
                new ReportDesignThemeInfo("kinari-ai", "生成り藍（生成り×藍・プレミアム限定）")]
            : DesignThemeOptions;

    protected override string DocumentsFolderName => "SeimeiHandanPro";

    protected override PractitionerProfile DefaultProfile => SeimeiHandanBranding.DefaultProfile;

    public override string AssistantIntroText =>
        "アプリの使い方や、姓名判断の用語、表示中の鑑定結果についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder => "質問を入力（例：人格って何？／画数が違うのはなぜ？）";

    /// <summary>
    /// Lets the app run without a licence; what the user may do then is limited by the IsTrial
    /// checks in this class.
    /// </summary>
    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// AI access follows the licence only, whatever the build edition.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    /// <summary>製品版表示（Pro）。</summary>
    public bool IsProEdition => IsActivated;

    /// <summary>入力・鑑定を受け付けるか（体験版は固定サンプルのみ）。</summary>
    public bool CanEditInput => IsActivated;

    /// <summary>AIアシスタント（参考回答）を使えるか。</summary>
    public bool CanUseAi => IsActivated;

    public bool IsTrialBannerVisible => IsTrial;

    public string TrialNoticeText =>
        "体験版です。サンプル鑑定（佐藤 太郎 様）のみご覧いただけます。" +
        "ご自身の鑑定・命名サポート・AI・顧客登録・予約管理などは製品版でご利用いただけます。" +
        "ライセンスキーの入力で、その場で製品版へ切り替わります。";

    /// <summary>
    /// Returns true and shows a message naming the feature when in trial, so commands can exit
    /// early with a single check; with a licence it returns false and changes nothing.
    /// </summary>
    bool TrialBlocked(string feature)
    {
        if (!IsTrial) return false;
        StatusMessage = "体験版では" + feature + "はご利用いただけません。製品版（設定→ライセンス）でご利用ください。";
        return true;
    }

    [RelayCommand]
    private void UpgradeToPro() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>体験版の状態に固定し、サンプル鑑定を描画する。</summary>
    public void ApplyTrialStateForRender()
    {
        // IsActivated is cleared first because the steps below test IsTrial. RecomputeChart runs
        // last, so the chart is built from the pinned sample and the chosen customer.
        IsActivated = false;
        LoadCustomers();
        SelectedCustomer = Customers.FirstOrDefault();
        EnforceTrialSample();
        RecomputeChart();
    }

    /// <summary>入力を体験版のサンプル（佐藤 太郎 様・男性）に固定する。</summary>
    void EnforceTrialSample()
    {
        // Does nothing once licensed, so it is safe to call from any refresh path.
        if (!IsTrial) return;
        IntakeSurname = "佐藤";
        IntakeGivenName = "太郎";
        IntakeSurnameReading = "さとう";
        IntakeGivenReading = "たろう";
        // Stroke overrides are cleared so the sample chart cannot be changed by leftover manual
        // stroke counts.
        IntakeStrokeOverridesText = "";
        IntakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
        IntakeGenderText = "男";
    }

    private void ApplyTrialRestrictions()
    {
        var trial = IsTrial;
        // Rebuilds the menu in place, so the view bound to NavItems sees the change without
        // swapping the collection.
        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(item);
        }
        // Premium screens are added only outside trial. A trial premium build therefore shows the
        // trial menu only.
        if (!trial && AppEdition.IsPremium)
        {
            NavItems.Add(new NavItem(AppScreen.ReportStudio, "鑑定書スタジオ"));
            NavItems.Add(new NavItem(AppScreen.LibraryViewer, "解説文庫"));
            NavItems.Add(new NavItem(AppScreen.LiveCockpit, "ライブ鑑定コックピット"));
            NavItems.Add(new NavItem(AppScreen.MailReadingPack, "メール鑑定パック"));
            NavItems.Add(new NavItem(AppScreen.PresentationMode, "プレゼンモード"));
        }

        var ruleSets = _getRuleSets.Execute();
        // In trial only the SEIMEI_KUMAZAKI rule set is kept; if the catalog has no such entry,
        // the list ends up empty.
        if (trial) ruleSets = ruleSets.Where(x => x.RuleSetId == "SEIMEI_KUMAZAKI").ToArray();
        RuleSets.Clear();
        foreach (var item in ruleSets)
        {
            RuleSets.Add(new RuleSetViewItem(item.RuleSetId, item.DisplayName, item.Description, item.Editable));
        }
        // A selection that is no longer listed moves to the first entry. For example, a trial user
        // who had picked another school is moved to SEIMEI_KUMAZAKI. An empty list keeps the old
        // selection.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // Runs after the rule-set reset so the sample intake is pinned again whenever the
        // restrictions are reapplied.
        if (trial) EnforceTrialSample();
    }

    protected override void OnActivationStateChanged()
    {
        // The menu and rule sets are rebuilt before the notifications below fire. These computed
        // properties read IsActivated and would not refresh on their own.
        ApplyTrialRestrictions();
        OnPropertyChanged(nameof(IsProEdition));
        OnPropertyChanged(nameof(CanEditInput));
        OnPropertyChanged(nameof(CanUseAi));
        OnPropertyChanged(nameof(IsTrialBannerVisible));
        // Only the switch to a licence reloads customers; going back to trial only reapplies the
        // restrictions above.
        if (IsActivated)
        {
            LoadCustomers();
            SelectedCustomer = Customers.FirstOrDefault();
            RefreshCustomerAlerts();
            StatusMessage = "製品版へ切り替わりました。全機能・ご自身の鑑定をご利用いただけます。";
        }
    }

    protected override void NavigateToActivation() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>
    /// Trial has no dashboard use, so its start screen is intake.
    /// </summary>
    protected override void NavigateToDashboard() =>
        SelectedScreen = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRunDiagnostics;

    public ObservableCollection<NavItem> NavItems { get; }

    public ObservableCollection<RuleSetViewItem> RuleSets { get; }

    public ObservableCollection<RuleSetComparisonRow> RuleSetComparisonRows { get; }

    public ObservableCollection<AppointmentDto> Appointments { get; }

    /// <summary>入力姓名から組み立てた「姓 名」表示。</summary>
    public string IntakeDisplayName =>
        string.IsNullOrWhiteSpace(IntakeGivenName)
            ? IntakeSurname.Trim()
            : IntakeSurname.Trim() + " " + IntakeGivenName.Trim();

    /// <summary>
    /// Backing field for the latest chart; RefreshPresenter and RefreshExplanationSteps read it
    /// directly.
    /// </summary>
    private SeimeiChart? _lastChart;
    public SeimeiChart? LastChart
    {
        get => _lastChart;
        // The setter is private and acts only when SetProperty reports a change. It then rebuilds
        // the presenter, the alerts and the learning steps, and passes the chart to Library.
        private set { if (SetProperty(ref _lastChart, value)) { RefreshPresenter(); Library.SetChart(value); } }
    }

    private SeimeiCompatibilityResult? _lastCompatibility;
    public SeimeiCompatibilityResult? LastCompatibility
    {
        get => _lastCompatibility;
        private set => SetProperty(ref _lastCompatibility, value);
    }

    /// <summary>
    /// Falls back to a fixed label when the selected ID is not in the list, for example while the
    /// list is empty.
    /// </summary>
    public string SelectedRuleSetName =>
        RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "熊崎式（標準）";

    /// <summary>現在表示中の画面のタイトル（中央ペインのヘッダに出す）。</summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動・自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力・鑑定実行",
        AppScreen.ChartWorkbench => "鑑定結果（五格盤）",
        AppScreen.ChartDetails => "各格の詳細・画数確認",
        AppScreen.SansaiInYou => "三才・陰陽",
        AppScreen.Naming => "命名サポート",
        AppScreen.BusinessName => "会社名・屋号・店名 鑑定",
        AppScreen.Kikkyo81Dictionary => "81数理事典",
        AppScreen.Learning => "学習・計算の根拠（段階解説）",
        AppScreen.RuleSetComparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.RuleSetSettings => "流派ルール設定",
        AppScreen.MasterDataManagement => "マスタ管理",
        AppScreen.Practice => "予約・売上",
        AppScreen.AiAssistant => "AIアシスタント（使い方・用語の案内）",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.Settings => "設定・バックアップ・ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫ビューア",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード",
        _ => ProductName
    };

    /// <summary>遷移先が一覧に無いときは先頭メニューへフォールバックする。</summary>
    private void SyncNavSelection()
    {
        // Used both for screens reached from outside the menu and as the second fallback below.
        var startFallback = IsTrial ? AppScreen.IntakeExecution : AppScreen.Dashboard;
        var target = SelectedScreen switch
        {
            // 初回診断・手動認証は開始画面のナビ項目を選ぶ
            AppScreen.FirstRunDiagnostics or AppScreen.ManualActivation => startFallback,
            // 鑑定結果から派生する内部画面は「鑑定結果（五格盤）」のナビ項目に紐付ける
            AppScreen.ChartDetails => AppScreen.ChartWorkbench,
            // マスタ登録は「流派ルール設定」のナビ項目から入る
            AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
            _ => SelectedScreen
        };

        // The flag is raised only while SelectedNavItem is set here; finally clears it even if the
        // assignment throws.
        _isSyncingNav = true;
        try
        {
            // Tries the mapped screen, then the start screen, then the first item, and may be null
            // if the menu is empty. For example, ReportStudio selected in trial has no menu item
            // there, so the IntakeExecution item is chosen.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                              ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                              ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    private void RefreshPresenter()
    {
        // Presenter must be replaced before RefreshKyokusuAlerts, which reads it. A null chart
        // gives a null presenter, and both refreshes then show their placeholder text.
        Presenter = _lastChart is null ? null : new ChartPresenter(_lastChart);
        RefreshKyokusuAlerts();
        RefreshExplanationSteps();
    }

    /// <summary>
    /// 学習モードの段階解説（四則演算で何が行われたか）を現在の鑑定から組み立てる。
    /// </summary>
    private void RefreshExplanationSteps()
    {
        // Cleared first so the steps of an earlier chart never stay on screen next to the
        // placeholder headline.
        ExplanationSteps.Clear();
        if (_lastChart is null)
        {
            LearningHeadline = "鑑定を実行すると、その方の画数・五格・81数理・三才・陰陽が「なぜそうなったのか」を順番に解説します。";
            return;
        }

        foreach (var step in Application.Learning.CalculationExplainer.Explain(_lastChart))
        {
            ExplanationSteps.Add(new LearningStepRow(step.Index, step.Title, step.Rule, step.Derivation, step.Result));
        }

        var c = _lastChart;
        // The headline repeats the person and total grid values from the same chart as the steps
        // above, so the two always match.
        LearningHeadline =
            $"{c.Input.DisplayName} 様（{c.Profile.DisplayName}）の計算を6つの手順で解説します。" +
            $"人格 {c.Grids.Person.Strokes}画（{c.Grids.Person.Fortune}）・総格 {c.Grids.Total.Strokes}画（{c.Grids.Total.Fortune}）。" +
            "数値はすべて計算済みの確定値です。";
    }

    /// <summary>
    /// 現在の鑑定から凶数アラート一覧を更新する。
    /// </summary>
    private void RefreshKyokusuAlerts()
    {
        KyokusuAlerts.Clear();
        if (Presenter is null)
        {
            HasKyokusuAlerts = false;
            KyokusuSummary = "鑑定すると、五格の凶数と開運のヒントを表示します。";
            return;
        }

        foreach (var alert in Presenter.KyokusuAlerts)
        {
            KyokusuAlerts.Add(alert);
        }

        // The flag and summary come from the presenter rather than the list count, so the
        // presenter decides what they say.
        HasKyokusuAlerts = Presenter.HasKyokusu;
        KyokusuSummary = Presenter.KyokusuSummary;
    }

    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        // The selection is captured first because a failed delete returns early and must leave
        // both the list and the selection unchanged.
        var target = SelectedCustomer;
        if (target is null) return;
        if (!_confirmationDialog.Confirm(
                "顧客の削除",
                $"顧客「{target.DisplayName}」を削除します。\nこの顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }

        try
        {
            // Blocks until the delete finishes, so the in-memory list is changed only after the
            // store delete succeeds.
            _deleteCustomer.ExecuteAsync(target.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }
        Customers.Remove(target);
        // After a delete the first remaining customer is selected, or none if the list is now
        // empty.
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = $"顧客「{target.DisplayName}」を削除しました。";
    }

    /// <summary>
    /// 学習モード：AIアシスタント画面へ遷移し、質問を入力欄へ入れて参考回答を生成する。
    /// </summary>
    [RelayCommand]
    private async Task AskLearningQuestion(string? question)
    {
        // A blank question does nothing; otherwise the screen and the input are set before
        // sending, so SendChatCommand picks up this text.
        if (string.IsNullOrWhiteSpace(question)) return;
        IsLearningMode = true;
        SelectedScreen = AppScreen.AiAssistant;
        ChatInput = question;
        await SendChatCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // Trial users cannot run their own readings here; in trial the sample is rendered by
        // ApplyTrialStateForRender and RecomputeChart instead.
        if (TrialBlocked("ご自身の鑑定実行")) return;
        // A null request means the intake failed validation, and error holds the message shown to
        // the user.
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null)
        {
            StatusMessage = error;
            return;
        }

        try
        {
            // The calculation runs off the UI thread; the assignments after the await update the
            // bound properties.
            var output = await Task.Run(() => _executeReading.Execute(request));
            LastChart = output.Chart;
            PreviewText = ApplyTrialTextCap(output.ReadingText);
            // An explicit run always overwrites the editor draft, unlike RecomputeChart, which
            // keeps a draft for the same subject.
            ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            // Stored so that a later RecomputeChart can tell whether the subject has changed since
            // this run.
            _readingSubjectKey = MakeReadingSubjectKey(request);

            // An explicit run always rebuilds the school comparison, whereas RecomputeChart builds
            // it only when it is empty.
            RebuildRuleSetComparison(request);
            // 鑑定セッションとして保存
            string? saveError = null;
            if (SelectedCustomer is not null)
            {
                try
                {
                    // The session is saved only when a customer is selected, and a failed save
                    // does not undo or hide the reading that was shown; the status tells of it.
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId,
                        SelectedRuleSetId,
                        IntakeThemeText));
                }
                catch (Exception ex) { saveError = ex.Message; }
            }
            // Must follow the text updates, because RefreshCockpit reads ReadingEditorText.
            RefreshCockpit();

            StatusMessage = saveError is null
                ? "鑑定を実行しました。"
                : "鑑定を実行しましたが、鑑定履歴の保存に失敗しました: " + saveError;
            // Navigation to the chart happens only on success; any exception leaves the current
            // screen and shows the message.
            SelectedScreen = AppScreen.ChartWorkbench;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>鑑定対象（姓名・読み・性別・流派・テーマ）の同一性キー。対象が変わったら下書きを捨てる判定に使う。</summary>
    private static string MakeReadingSubjectKey(ReadingRequest request) =>
        $"{request.Surname}|{request.GivenName}|{request.SurnameReading}|{request.GivenReading}|" +
        $"{request.Gender}|{request.RuleSetId}|{request.Theme}";

    /// <summary>体験版では鑑定文の末尾に案内文を付ける。</summary>
    private string ApplyTrialTextCap(string text)
    {
        // Empty or null text is returned unchanged, so a footer never stands alone.
        if (!IsTrial || string.IsNullOrEmpty(text)) return text;
        return text + TrialTextFooterNotice;
    }

    /// <summary>
    /// 入力欄の姓名・性別を読み取り、計算→鑑定文生成を行って五格盤・鑑定文を更新する。
    /// </summary>
    public void RecomputeChart()
    {
        // Runs the calculation on the calling thread, so intake edits can refresh the chart
        // directly.
        var request = BuildReadingRequestFromIntake(out var error);
        if (request is null)
        {
            // 体験版：サンプル範囲を外れた入力は案内文で伝える（内部エラー名は出さない）
            if (IsTrial && error == TrialInputPolicy.OutOfRangeMessage)
            {
                StatusMessage = error;
            }
            return;
        }

        try
        {
            // PreviewText is always refreshed, but the editor text is replaced only when it is
            // empty or the subject key differs.
            var output = _executeReading.Execute(request);
            LastChart = output.Chart;
            PreviewText = ApplyTrialTextCap(output.ReadingText);
            var subjectKey = MakeReadingSubjectKey(request);
            if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
            {
                ReadingEditorText = ApplyTrialTextCap(output.ReadingText);
            }
            // Updated after the comparison so the next call compares against this request.
            _readingSubjectKey = subjectKey;

            // 流派比較が未作成なら現在の入力を基準に組み立てる
            if (RuleSetComparisonRows.Count == 0)
            {
                RebuildRuleSetComparison(request);
            }

            RefreshCockpit();
        }
        catch
        {
            // 入力途中など鑑定不能な状態は黙って更新を打ち切る
        }
    }

    /// <summary>ライブ鑑定コックピット・メール鑑定パック・プレゼンモードに現在の鑑定を渡す。</summary>
    private void RefreshCockpit()
    {
        // With no customer selected, an empty key is passed.
        var key = SelectedCustomer?.CustomerId ?? "";
        // The editor draft wins over the preview; the preview is used only when the draft is null,
        // not when it is empty.
        var text = ReadingEditorText ?? PreviewText;
        Cockpit.SetChart(LastChart, key, text);
        MailPack.SetChart(LastChart, SelectedRuleSetId, key);
        PresentationMode.SetChart(LastChart, key, text);
    }

    /// <summary>
    /// 「同音の字」候補をクリック：該当する姓/名の1文字を候補の字へ差し替える。
    /// </summary>
    [RelayCommand]
    private void ApplyVariant(VariantOption? option)
    {
        if (option is null) return;
        // The name is split with NameProfile.SplitChars so that CharIndex counts the same units
        // used to build the variant options.
        var chars = Core.Domain.NameProfile.SplitChars(option.IsSurname ? IntakeSurname : IntakeGivenName).ToList();
        // An index outside the current name is ignored. For example, index 2 on a two-character
        // name changes nothing.
        if (option.CharIndex < 0 || option.CharIndex >= chars.Count) return;
        chars[option.CharIndex] = option.Glyph;
        // For example, given name "太郎", index 1 and glyph "朗" give "太朗". Setting the intake
        // property is the only step; no recompute is started here.
        var rebuilt = string.Concat(chars);
        if (option.IsSurname) IntakeSurname = rebuilt;
        else IntakeGivenName = rebuilt;
        StatusMessage = $"「{option.Glyph}」（{option.Strokes}画）に切り替えました。";
    }

    private void RebuildRuleSetComparison(ReadingRequest baseRequest)
    {
        RuleSetComparisonRows.Clear();
        // Uses every catalog rule set, not the trial-filtered RuleSets list.
        foreach (var descriptor in _ruleSetCatalog.GetAll())
        {
            try
            {
                // The with-expression copies the request and changes only RuleSetId, so every
                // school gets the same name, reading and gender.
                var chart = _executeReading.ComputeChart(baseRequest with { RuleSetId = descriptor.RuleSetId });
                RuleSetComparisonRows.Add(new RuleSetComparisonRow(
                    descriptor.DisplayName,
                    chart.Grids.Heaven.Strokes,
                    chart.Grids.Person.Strokes,
                    chart.Grids.Earth.Strokes,
                    chart.Grids.Outer.Strokes,
                    chart.Grids.Total.Strokes,
                    chart.OverallFortune.ToString(),
                    DiffMemo(descriptor.Profile)));
            }
            catch
            {
                // 計算に失敗した流派は比較から外す
            }
        }
    }

    /// <summary>
    /// Builds a short memo of the profile's settings. For example, kyujitai, independent radicals
    /// and no reisu give "旧字体・部首独立・霊数なし".
    /// </summary>
    private static string DiffMemo(CalculationProfile p)
    {
        var parts = new List<string>
        {
            p.GlyphStyle == GlyphStyleMode.Kyujitai ? "旧字体" : "新字体",
            p.RadicalStroke == RadicalStrokeMode.KangxiIndependent ? "部首独立" : "部首通常",
        };
        if (p.Reisu == ReisuMode.Disabled) parts.Add("霊数なし");
        // Optional parts are added only for the non-default modes tested here, so other modes
        // leave the memo at its two fixed parts.
        if (p.Gaikaku == GaikakuMode.HeadPlusTail) parts.Add("外格=姓頭+名尾");
        return string.Join("・", parts);
    }

    /// <summary>命名サポート画面：入力中の姓から名の候補を算出する。</summary>
    [RelayCommand]
    private void SearchNamingCandidates()
    {
        // Old candidates are cleared after the trial check, so a blocked call leaves the list as
        // it was.
        if (TrialBlocked("命名サポート")) return;
        NamingCandidates.Clear();
        var surname = NamingSurname.Trim();
        if (string.IsNullOrWhiteSpace(surname))
        {
            NamingStatus = "姓を入力してください。";
            return;
        }

        try
        {
            var descriptor = _ruleSetCatalog.GetRequired(SelectedRuleSetId);
            // Only the trimmed surname is filled in, and gender is unspecified, because the given
            // name is what the engine searches for.
            var input = new Core.Domain.NameProfile(surname, "", "", "", null, FortuneKit.Domain.Gender.Unspecified);
            // The character count is kept in the range 1 to 3. For example, 5 becomes 3 and 0
            // becomes 1.
            var charCount = Math.Clamp(NamingGivenCharCount, 1, 3);
            var avoid = ParseIntList(NamingAvoidNumbersText);
            // The stroke range is repaired rather than rejected. For example, min 10 and max 4
            // become 10 to 10, and min 0 is raised to 1. An empty avoid list is passed as null.
            var request = new Core.Domain.NamingRequest(
                GivenCharCount: charCount,
                MinStrokePerChar: Math.Max(1, NamingMinStroke),
                MaxStrokePerChar: Math.Max(NamingMinStroke, NamingMaxStroke),
                RequireSansaiKichi: NamingRequireSansai,
                AvoidNumbers: avoid.Count == 0 ? null : avoid,
                MaxResults: 30);
            // The descriptor comes from SelectedRuleSetId; an unknown ID makes GetRequired fail,
            // and the catch below reports it.
            var candidates = _engine.SuggestGivenNames(input, descriptor.Profile, request);
            foreach (var c in candidates)
            {
                NamingCandidates.Add(new NamingCandidateRow(
                    string.Join("-", c.GivenStrokes),
                    c.Grids.Heaven.Strokes,
                    c.Grids.Person.Strokes,
                    c.Grids.Earth.Strokes,
                    c.Grids.Outer.Strokes,
                    c.Grids.Total.Strokes,
                    $"{c.Sansai.Pattern}({c.Sansai.Fortune})",
                    c.Score,
                    c.Overall.ToString(),
                    c.Summary));
            }

            // Both messages use the same list count, so the status text and the rows always agree.
            NamingStatus = candidates.Count == 0
                ? $"「{surname}」姓で条件に合う候補は見つかりませんでした。画数範囲を広げるか、三才吉の要求を外してお試しください。"
                : $"「{surname}」姓・名{request.GivenCharCount}字で {candidates.Count} 件の候補が見つかりました（スコア順）。各候補の画数は名の各字の画数です。";
            StatusMessage = $"命名候補を {candidates.Count} 件算出しました。";
        }
        catch (Exception ex)
        {
            NamingStatus = "命名候補の算出でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>会社名・屋号・店名鑑定を実行する。</summary>
    [RelayCommand]
    private void AnalyzeBusinessName()
    {
        // Same trial check as the other paid features; ComputeBusinessName does the actual work.
        if (TrialBlocked("会社名・屋号鑑定")) return;
        ComputeBusinessName();
    }
}
