/*
 * The shared part of a FortuneKit product's main screen: the licence state and offline activation,
 * the trial flags, the start route and the first-run diagnostics, the database backup, the AI
 * assistant chat, the social-post draft, the practitioner profile and the PDF save settings. The
 * constructor only stores the services; the derived shell calls LoadBranding, RunDiagnostics,
 * RefreshLicense, LoadPdfSettings and RouteToStartScreen itself, once its own lists exist.
 * IsActivated comes from the licence status, read at start without OnActivationStateChanged (the
 * derived constructor applies its restrictions next); a later change calls that hook at once.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Models;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    /// <summary>
    /// Use cases and stores passed in by the derived shell; they are read-only and are only called
    /// from the commands and load methods below.
    /// </summary>
    private readonly RunFirstDiagnosticsUseCase _runDiagnostics;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly CreateManualActivationRequestUseCase _createManualActivation;
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly CreateBackupUseCase _createBackup;
    private readonly IPractitionerProfileStore _profileStore;
    private readonly GenerateSocialPostUseCase _generateSocialPost;
    /// <summary>
    /// The last profile loaded or saved; CurrentProfile falls back to DefaultProfile while this is
    /// null.
    /// </summary>
    private PractitionerProfile? _profile;
    /// <summary>
    /// Backing field for IsActivated; RefreshLicense writes it directly, so the setter's
    /// notifications and hook are skipped at start.
    /// </summary>
    private bool _isActivated;
    private string? _pdfSaveFolder;
    private bool _askPdfLocationEachTime;
    private string? _selectedDesignThemeId;

    protected FortuneShellViewModelBase(
        RunFirstDiagnosticsUseCase runDiagnostics,
        GetStartupRouteUseCase getStartupRoute,
        IAppStateStore appState,
        CreateManualActivationRequestUseCase createManualActivation,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        ISaveLocationPicker saveLocationPicker,
        AskAiAssistantUseCase askAiAssistant,
        CreateBackupUseCase createBackup,
        IPractitionerProfileStore profileStore,
        GenerateSocialPostUseCase generateSocialPost)
    {
        _runDiagnostics = runDiagnostics;
        _getStartupRoute = getStartupRoute;
        AppState = appState;
        _createManualActivation = createManualActivation;
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        SaveLocationPicker = saveLocationPicker;
        _askAiAssistant = askAiAssistant;
        _createBackup = createBackup;
        _profileStore = profileStore;
        _generateSocialPost = generateSocialPost;
    }

    /// <summary>
    /// Exposed to derived shells so they can read and save their own settings in the same state
    /// store.
    /// </summary>
    protected IAppStateStore AppState { get; }

    protected ISaveLocationPicker SaveLocationPicker { get; }

    // ---- 製品・エディション（派生側が決める） ----

    public abstract string ProductName { get; }

    /// <summary>既定の保存先（ドキュメント配下）のフォルダ名。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>プロフィールを読めないときに使う既定のプロフィール。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    /// <summary>未認証でも体験版として使わせるか。false なら未認証は認証画面に固定される。</summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>AIアシスタント・SNS投稿下書きを使えるか。</summary>
    protected virtual bool IsAiEnabledForUser => IsActivated;

    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    /// <summary>認証状態が変わった直後に呼ばれる。</summary>
    protected virtual void OnActivationStateChanged()
    {
    }

    /// <summary>デザインテーマが変わった直後に呼ばれる。</summary>
    protected virtual void OnDesignThemeChanged()
    {
    }

    /// <summary>
    /// The shared status line that the licence, profile and activation-request commands write to.
    /// </summary>
    [ObservableProperty]
    private string? _statusMessage;

    // ---- ライセンス・体験版 ----

    /// <summary>製品版として認証済みか。ライセンスの状態から決まる。</summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            // SetProperty returns false when the value is unchanged, so the hook and dependent
            // notifications only fire on a real change.
            if (!SetProperty(ref _isActivated, value)) return;
            OnPropertyChanged(nameof(IsTrial));
            OnPropertyChanged(nameof(IsLocked));
            OnPropertyChanged(nameof(IsNavigationEnabled));
            // ProductName is raised as well, since a derived shell may show a different name once
            // activated.
            OnPropertyChanged(nameof(ProductName));
            OnActivationStateChanged();
        }
    }

    /// <summary>未認証で、体験版として動いている。</summary>
    public bool IsTrial => !IsActivated && AllowTrialUsage;

    /// <summary>未認証で体験版も許されず、認証画面しか使えない。</summary>
    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    /// <summary>
    /// With trial allowed, navigation stays enabled even before activation.
    /// </summary>
    public bool IsNavigationEnabled => !IsLocked;

    /// <summary>ライセンスの状態（画面表示用）。</summary>
    [ObservableProperty]
    private string _licenseState = LicenseManager.NotActivatedDetail;

    /// <summary>販売者から届いたライセンスキー（申請コードの作成に使う）。</summary>
    [ObservableProperty]
    private string _licenseKeyInput = "";

    /// <summary>販売者へ送る申請コード。</summary>
    [ObservableProperty]
    private string? _activationRequestCode;

    /// <summary>販売者から届いた認証キー（またはそのファイルのパス）。</summary>
    [ObservableProperty]
    private string _activationTokenInput = "";

    protected void RefreshLicense()
    {
        var status = _getLicenseStatus.Execute();
        LicenseState = status.Detail;
        // Because only the field is set, no PropertyChanged fires for IsActivated, IsTrial or
        // IsLocked here.
        _isActivated = status.IsActivated;
    }

    [RelayCommand]
    private void CreateActivationRequest()
    {
        // Nothing is generated for an empty or whitespace key; the status line asks for input
        // instead.
        if (string.IsNullOrWhiteSpace(LicenseKeyInput))
        {
            StatusMessage = "ライセンスキーを入力してください。";
            return;
        }
        // The request ties the trimmed key to this installation's ID.
        var request = _createManualActivation.Execute(LicenseKeyInput.Trim(), LicenseManager.CurrentInstallationId);
        ActivationRequestCode = request.RequestCode;
        StatusMessage = "申請コードを作成しました。販売者へお送りください。";
    }

    [RelayCommand]
    private void Activate()
    {
        // The input is trimmed before use; on failure LicenseState keeps its previous value and
        // only the status line shows the failure detail.
        var status = _activateLicense.Execute(ActivationTokenInput.Trim());
        if (!status.IsActivated)
        {
            StatusMessage = "認証できませんでした: " + status.Detail;
            return;
        }
        LicenseState = status.Detail;
        // Setting the property rather than the field raises the dependent notifications and runs
        // OnActivationStateChanged before the dashboard opens.
        IsActivated = true;
        StatusMessage = "ライセンスを認証しました。";
        NavigateToDashboard();
    }

    // ---- 起動・初回診断 ----

    public ObservableCollection<string> DiagnosticsLines { get; } = [];

    /// <summary>
    /// Filled from the diagnostics report; empty until RunDiagnostics runs.
    /// </summary>
    [ObservableProperty]
    private string _recommendedAiMode = "";

    protected void RunDiagnostics()
    {
        // Clearing before refilling makes a repeat run replace the lines instead of appending
        // them.
        var report = _runDiagnostics.Execute();
        DiagnosticsLines.Clear();
        foreach (var line in report.Lines) DiagnosticsLines.Add(line);
        RecommendedAiMode = report.RecommendedAiMode;
    }

    protected void RouteToStartScreen()
    {
        // AllowTrialUsage is passed so the route can skip activation when trial use is allowed;
        // any route not listed opens the dashboard.
        switch (_getStartupRoute.Execute(AllowTrialUsage))
        {
            case StartupRoute.FirstRunDiagnostics: NavigateToDiagnostics(); break;
            case StartupRoute.Activation: NavigateToActivation(); break;
            default: NavigateToDashboard(); break;
        }
    }

    /// <summary>初回診断を終えて作業を始める（次回からは診断を出さない）。</summary>
    [RelayCommand]
    private void StartWork()
    {
        // The stored state is loaded and copied with only FirstRunCompleted changed, so the other
        // saved settings are kept.
        AppState.Save(AppState.Load() with { FirstRunCompleted = true });
        // A locked shell cannot reach the dashboard, so it goes to activation instead.
        if (IsLocked) NavigateToActivation();
        else NavigateToDashboard();
    }

    // ---- バックアップ ----

    [ObservableProperty]
    private string? _backupStatus;

    /// <summary>
    /// Errors never leave the command; the outcome is reported in BackupStatus.
    /// </summary>
    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        // The picker opens at the current PDF folder, or at the Documents default when none is
        // set.
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", PdfSaveFolderDisplay);
        if (folder is null)
        {
            BackupStatus = "バックアップをキャンセルしました。";
            return;
        }
        try
        {
            // Any exception from the backup, including a missing database file, lands in the catch
            // below and its message is shown.
            var file = await _createBackup.ExecuteAsync(folder);
            BackupStatus = "バックアップを作成しました:\n" + file.FilePath;
        }
        catch (Exception ex)
        {
            BackupStatus = "バックアップに失敗しました: " + ex.Message;
        }
    }

    // ---- AIアシスタント ----

    public virtual string AssistantIntroText => "アプリの使い方や用語についてお答えします。";

    public virtual string AssistantInputPlaceholder => "質問を入力";

    /// <summary>
    /// Holds both sides of the chat in order; welcome bubbles are kept for display but left out of
    /// the history sent to the AI.
    /// </summary>
    public ObservableCollection<ChatBubble> ChatMessages { get; } = [];

    [ObservableProperty]
    private string _chatInput = "";

    /// <summary>AIへ渡す指示文。派生側が鑑定内容などの根拠を加える。</summary>
    protected virtual string BuildAssistantSystemPrompt(string question) =>
        $"あなたは『{ProductName}』の使い方を案内する日本語アシスタントです。敬体で簡潔に答えてください。";

    [RelayCommand]
    private async Task SendChat()
    {
        // ChatInput is treated as empty when null, and a blank question sends nothing and leaves
        // the input as it is.
        var question = (ChatInput ?? "").Trim();
        if (question.Length == 0) return;
        // History is taken before the new question is added, so the question travels only as the
        // request's own field and is not duplicated in the history.
        var history = ChatMessages.Where(m => !m.IsWelcome).Select(m => new AiChatTurn(m.IsUser, m.Text)).ToList();
        ChatMessages.Add(new ChatBubble { IsUser = true, Text = question });
        ChatInput = "";
        // Without AI access the question still appears in the chat, answered by a fixed message
        // instead of a call.
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatBubble { Text = "AIアシスタントは製品版でご利用いただけます（設定→ライセンス）。" });
            return;
        }
        try
        {
            // The system prompt is rebuilt for each question, so a derived shell can ground it on
            // that question.
            var answer = await _askAiAssistant.ExecuteAsync(new AiAssistantRequest(BuildAssistantSystemPrompt(question), question, history));
            ChatMessages.Add(new ChatBubble { Text = answer });
        }
        catch (Exception ex)
        {
            // Failures become an assistant bubble with the exception message instead of
            // propagating.
            ChatMessages.Add(new ChatBubble { Text = "回答を作成できませんでした: " + ex.Message });
        }
    }

    // ---- SNS投稿下書き ----

    /// <summary>投稿の話題にする内容の要約（無ければ null）。</summary>
    protected virtual string? BuildSocialPostTopicSummary() => null;

    /// <summary>
    /// Default is an empty list; derived shells supply their own seeds.
    /// </summary>
    protected virtual IReadOnlyList<string> SocialPostHashtagSeeds => [];

    /// <summary>投稿文に載せない語（お客様の氏名など）。</summary>
    protected virtual IReadOnlyList<string> SocialPostForbiddenTerms => [];

    [ObservableProperty]
    private string? _socialPostDraftText;

    [ObservableProperty]
    private string _socialPostStatus = "「下書きを作成」を押すと、今日の投稿文の下書きを作ります。";

    [RelayCommand]
    private async Task GenerateSocialPost()
    {
        // Without AI access no request is made and any earlier draft is left in place.
        if (!IsAiEnabledForUser)
        {
            SocialPostStatus = "SNS投稿下書きは製品版でご利用いただけます（設定→ライセンス）。";
            return;
        }
        try
        {
            // The date is the local calendar day.
            var result = await _generateSocialPost.ExecuteAsync(new SocialPostRequest(
                DateOnly.FromDateTime(DateTime.Today),
                BuildSocialPostTopicSummary(),
                SocialPostHashtagSeeds,
                SocialPostForbiddenTerms));
            // The status text comes from the use case's result, replacing the prompt text set
            // above.
            SocialPostDraftText = result.Text;
            SocialPostStatus = result.Status;
        }
        catch (Exception ex)
        {
            SocialPostStatus = "下書きを作成できませんでした: " + ex.Message;
        }
    }

    // ---- 鑑定者プロフィール ----

    [ObservableProperty]
    private string _brandName = "";

    [ObservableProperty]
    private string _practitionerName = "";

    [ObservableProperty]
    private string _practitionerContact = "";

    protected void LoadBranding()
    {
        // The loaded profile is kept so that CurrentProfile later copies its other fields.
        _profile = _profileStore.Load();
        BrandName = _profile.Brand;
        PractitionerName = _profile.PractitionerName;
        PractitionerContact = _profile.Contact;
    }

    /// <summary>画面で編集中の屋号・鑑定者名・連絡先を反映したプロフィール。</summary>
    public PractitionerProfile CurrentProfile() =>
        (_profile ?? DefaultProfile) with { Brand = BrandName, PractitionerName = PractitionerName, Contact = PractitionerContact };

    [RelayCommand]
    private void SaveProfile()
    {
        // Storing the copy keeps _profile equal to what was saved, so later edits start from it.
        _profile = CurrentProfile();
        _profileStore.Save(_profile);
        StatusMessage = "鑑定者プロフィールを保存しました。";
    }

    // ---- PDF の保存先・デザイン ----

    [ObservableProperty]
    private string? _pdfStatusMessage;

    /// <summary>選んだ保存先。未設定なら null（既定はドキュメント配下）。</summary>
    public string? PdfSaveFolder
    {
        get => _pdfSaveFolder;
        set
        {
            // The display path depends on this value, so its notification is raised too.
            if (SetProperty(ref _pdfSaveFolder, value)) OnPropertyChanged(nameof(PdfSaveFolderDisplay));
        }
    }

    /// <summary>
    /// A null or whitespace folder falls back to the DocumentsFolderName folder inside the user's
    /// Documents folder.
    /// </summary>
    public string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName)
        : PdfSaveFolder;

    /// <summary>PDF を作るたびに保存先を尋ねるか（保存される）。</summary>
    public bool AskPdfLocationEachTime
    {
        get => _askPdfLocationEachTime;
        set
        {
            // The state is saved only on a real change, copying the stored record with just this
            // flag replaced.
            if (SetProperty(ref _askPdfLocationEachTime, value))
                AppState.Save(AppState.Load() with { AskPdfLocationEachTime = value });
        }
    }

    /// <summary>標準のデザインテーマ（ID は FortuneKit.Pdf の ReportDesignThemes と同じ）。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; } =
    [
        new("kanpaku-navy", "寛白・紺（標準）"),
        new("kanpaku-wine", "寛白・ワイン"),
        new("kanpaku-forest", "寛白・深緑"),
        new("kanpaku-mono", "寛白・墨"),
    ];

    /// <summary>鑑定書のデザインテーマ（保存され、変わるとプレビューを作り直す）。</summary>
    public string? SelectedDesignThemeId
    {
        get => _selectedDesignThemeId;
        set
        {
            // An unchanged theme neither saves nor calls OnDesignThemeChanged.
            if (!SetProperty(ref _selectedDesignThemeId, value)) return;
            AppState.Save(AppState.Load() with { DesignThemeId = value });
            OnDesignThemeChanged();
        }
    }

    protected void LoadPdfSettings()
    {
        // Values go straight into the fields so loading neither writes them back to the store nor
        // calls OnDesignThemeChanged; notifications are raised by hand below.
        var state = AppState.Load();
        _pdfSaveFolder = state.LastPdfFolder;
        _askPdfLocationEachTime = state.AskPdfLocationEachTime;
        _selectedDesignThemeId = state.DesignThemeId;
        OnPropertyChanged(nameof(PdfSaveFolder));
        OnPropertyChanged(nameof(PdfSaveFolderDisplay));
        OnPropertyChanged(nameof(AskPdfLocationEachTime));
        OnPropertyChanged(nameof(SelectedDesignThemeId));
    }

    [RelayCommand]
    private void ChoosePdfSaveFolder()
    {
        var folder = SaveLocationPicker.PickFolder("PDFの保存先を選択", PdfSaveFolderDisplay);
        // Cancelling keeps the current folder.
        if (folder is null) return;
        PdfSaveFolder = folder;
        // The PdfSaveFolder setter does not persist, so the chosen folder is saved here.
        AppState.SetLastPdfFolder(folder);
    }
}
