/*
 * Holds the bindable state of the main shell screen and wires its services together. The
 * constructor keeps most of the injected use cases in private fields, passes eleven to the base
 * class, and builds the child view models from the rest. It then runs a startup sequence whose
 * order matters: branding, empty lists, the default rule set, diagnostics, license, trial limits,
 * stored settings, customers, intake, chart, practice data, alerts, dictionary and the welcome
 * chat, and only then routing and navigation sync. Each [ObservableProperty] field becomes a
 * generated property that raises change notification, and the intake and naming fields hold the
 * inputs for later readings.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Models;
using SeimeiHandanPro.Presentation.Navigation;
using AppScreen = SeimeiHandanPro.Presentation.Navigation.AppScreen;

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// A public const is compiled into any assembly that reads it, so other assemblies keep the old
    /// value of 5 until they are rebuilt.
    /// </summary>
    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// The source generator turns this field into SelectedScreen. Code must set that property and
    /// not the field, or no change notification is raised and bound views go stale.
    /// </summary>
    [ObservableProperty]
    private AppScreen _selectedScreen;

    [ObservableProperty]
    private NavItem? _selectedNavItem;

    /// <summary>
    /// These four child view models are get-only and are created once in the constructor, so
    /// bindings to them stay valid for the life of the shell.
    /// </summary>
    public ReportStudioViewModel ReportStudio { get; }

    public LiveCockpitViewModel Cockpit { get; }

    public MailReadingPackViewModel MailPack { get; }

    public PresentationModeViewModel PresentationMode { get; }

    /// <summary>
    /// Unlike the others, this child needs no dependencies, so a field initializer builds it before
    /// the constructor body runs.
    /// </summary>
    public LibraryViewerViewModel Library { get; } = new();

    /// <summary>
    /// All of these collections are get-only and never replaced, so code must refresh them in place
    /// (Clear/Add) for bound lists to follow.
    /// </summary>
    public ObservableCollection<CustomerListItem> Customers { get; } = new();

    public ObservableCollection<SelectableMember> GroupMembers { get; } = new();

    public ObservableCollection<GroupPairRow> GroupPairs { get; } = new();

    public ObservableCollection<FortuneKit.Application.Practice.MonthlyRevenueDto> MonthlyRevenue { get; } = new();

    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; } = new();

    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; } = new();

    public ObservableCollection<BatchReadingRow> BatchResults { get; } = new();

    public ObservableCollection<NamingCandidateRow> NamingCandidates { get; } = new();

    public ObservableCollection<KyokusuAlertRow> KyokusuAlerts { get; } = new();

    public ObservableCollection<BusinessCharRow> BusinessCharRows { get; } = new();

    public ObservableCollection<Kikkyo81DictRow> Kikkyo81DictRows { get; } = new();

    public ObservableCollection<LearningStepRow> ExplanationSteps { get; } = new();

    /// <summary>
    /// This shares the catalog's list reference rather than copying it.
    /// </summary>
    public IReadOnlyList<LearningFaqRow> LearningFaqRows { get; } = MasterCatalog.LearningFaq;

    [ObservableProperty]
    private CustomerListItem? _selectedCustomer;

    [ObservableProperty]
    private CustomerListItem? _selectedCompatibilityCustomerB;

    /// <summary>
    /// Changing the surname or given name also raises a change for IntakeDisplayName. Any other
    /// field that affects that name needs the same attribute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IntakeDisplayName))]
    private string _intakeSurname = "佐藤";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IntakeDisplayName))]
    private string _intakeGivenName = "太郎";

    /// <summary>
    /// The readings are not linked to IntakeDisplayName, so editing them does not refresh it.
    /// </summary>
    [ObservableProperty]
    private string _intakeSurnameReading = "さとう";

    [ObservableProperty]
    private string _intakeGivenReading = "たろう";

    [ObservableProperty]
    private string _intakeStrokeOverridesText = "";

    [ObservableProperty]
    private string _intakeBirthDateText = "";

    /// <summary>
    /// The default is the first entry of GenderOptions.
    /// </summary>
    [ObservableProperty]
    private string _intakeGenderText = "男";

    public IReadOnlyList<string> GenderOptions { get; } = ["男", "女", "不明"];

    /// <summary>
    /// The default "総合" is the first entry of ReadingThemeOptions, and NewAppointmentTheme starts
    /// with the same value.
    /// </summary>
    [ObservableProperty]
    private string _intakeThemeText = "総合";

    public IReadOnlyList<string> ReadingThemeOptions { get; } =
        ["総合", "性格", "仕事", "適職", "恋愛", "結婚", "家庭", "金運", "健康", "対人"];

    /// <summary>
    /// This field is nullable, but the constructor sets "SEIMEI_KUMAZAKI" before any loading or
    /// chart computation runs.
    /// </summary>
    [ObservableProperty]
    private string? _selectedRuleSetId;

    [ObservableProperty]
    private string _namingSurname = "佐藤";

    /// <summary>
    /// The default of 2 is one of NamingCharCountOptions (1, 2, 3).
    /// </summary>
    [ObservableProperty]
    private int _namingGivenCharCount = 2;

    public IReadOnlyList<int> NamingCharCountOptions { get; } = [1, 2, 3];

    /// <summary>
    /// The minimum and maximum start at 1 and 20. Nothing here checks that the minimum stays at or
    /// below the maximum.
    /// </summary>
    [ObservableProperty]
    private int _namingMinStroke = 1;

    [ObservableProperty]
    private int _namingMaxStroke = 20;

    [ObservableProperty]
    private bool _namingRequireSansai = true;

    [ObservableProperty]
    private string _namingAvoidNumbersText = "";

    [ObservableProperty]
    private string _namingStatus = "姓を入力し、名の文字数・画数範囲・回避数を指定して「候補を探す」を押してください。";

    [ObservableProperty]
    private string _businessName = "山田商店";

    [ObservableProperty]
    private string _businessStatus = "社名・屋号・店名を入力し「事業運を鑑定」を押してください（株式会社などの法人格は自動で除外します）。";

    [ObservableProperty]
    private string _businessHeadline = "";

    [ObservableProperty]
    private string _businessEvaluation = "";

    [ObservableProperty]
    private string _businessSupplement = "";

    /// <summary>
    /// Each option list is built once from RuleSetAxisLabels for its enum type. The matching User*
    /// text fields below start empty, and the constructor calls LoadUserRuleSet after they are
    /// initialized.
    /// </summary>
    public IReadOnlyList<string> UserGlyphStyleOptions { get; } =
        RuleSetAxisLabels.Labels<GlyphStyleMode>(RuleSetAxisLabels.GlyphStyle);

    public IReadOnlyList<string> UserRadicalStrokeOptions { get; } =
        RuleSetAxisLabels.Labels<RadicalStrokeMode>(RuleSetAxisLabels.RadicalStroke);

    public IReadOnlyList<string> UserReisuOptions { get; } =
        RuleSetAxisLabels.Labels<ReisuMode>(RuleSetAxisLabels.Reisu);

    public IReadOnlyList<string> UserGaikakuOptions { get; } =
        RuleSetAxisLabels.Labels<GaikakuMode>(RuleSetAxisLabels.Gaikaku);

    [ObservableProperty]
    private string _userGlyphStyle = "";

    [ObservableProperty]
    private string _userRadicalStroke = "";

    [ObservableProperty]
    private string _userReisu = "";

    [ObservableProperty]
    private string _userGaikaku = "";

    [ObservableProperty]
    private string _kyokusuSummary = "鑑定すると、五格の凶数と開運のヒントを表示します。";

    [ObservableProperty]
    private string _kikkyo81Query = "";

    [ObservableProperty]
    private string _kikkyo81Status = "";

    [ObservableProperty]
    private string _learningHeadline = "鑑定を実行すると、その方の画数・五格・81数理・三才・陰陽が「なぜそうなったのか」を順番に解説します。";

    [ObservableProperty]
    private string _userRuleSetStatus = "ユーザー定義流派の各項目を選び「ユーザー定義流派を保存」を押してください。";

    [ObservableProperty]
    private string _newAppointmentName = "";

    /// <summary>
    /// The value is captured once, when the shell is constructed. In a .NET custom format, "/" and
    /// ":" become the current culture's date and time separators, so the text depends on the
    /// culture as well as the clock.
    /// </summary>
    [ObservableProperty]
    private string _newAppointmentDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");

    /// <summary>
    /// The fee is held as text, so this initializer does no numeric check.
    /// </summary>
    [ObservableProperty]
    private string _newAppointmentFee = "8000";

    [ObservableProperty]
    private string _newAppointmentTheme = "総合";

    /// <summary>
    /// This placeholder shows zero bookings and zero revenue; the constructor calls LoadPractice
    /// after it is set.
    /// </summary>
    [ObservableProperty]
    private string _revenueSummaryText = "予約 0 件 / 今月売上 0 円";

    [ObservableProperty]
    private string _groupSummary = "メンバーを2名以上選び「グループ相性を計算」を押してください。";

    [ObservableProperty]
    private bool _businessIncludeCorporateForm;

    [ObservableProperty]
    private string _readingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";

    [ObservableProperty]
    private string _batchCsvPath = "";

    [ObservableProperty]
    private string _batchStatus = "姓,名,姓ふりがな,名ふりがな 形式のCSVのパスを入れて「一括鑑定」を押してください。";

    [ObservableProperty]
    private string _alertSummary = "顧客の誕生日が近い方を表示します。";

    [ObservableProperty]
    private bool _hasKyokusuAlerts;

    [ObservableProperty]
    private bool _isLearningMode;

    [ObservableProperty]
    private string? _previewText;

    [ObservableProperty]
    private string? _readingEditorText;

    [ObservableProperty]
    private string? _mailDraftText;

    [ObservableProperty]
    private string? _jsonExportStatus;

    public IReadOnlyList<MasterRow> MasterRows { get; } = MasterCatalog.BuildMasterRows();

    public IReadOnlyList<GlossaryEntry> GlossaryRows { get; } = MasterCatalog.Glossary;

    /// <summary>
    /// The collection expression [] creates an empty ObservableCollection; each element holds one
    /// page as a byte array.
    /// </summary>
    public ObservableCollection<byte[]> PreviewPages { get; } = [];

    /// <summary>
    /// A private constant whose text states that the trial allows only viewing a sample reading and
    /// lists the features reserved for the full edition.
    /// </summary>
    private const string TrialTextFooterNotice = "\n\n────────\n※体験版では、サンプル鑑定（佐藤 太郎 様）の閲覧までをお試しいただけます。命名サポート・会社名鑑定・相性鑑定・PDF鑑定書・顧客管理・AIアシスタントは製品版の機能です。";

    [ObservableProperty]
    private bool _isPreviewBusy;

    [ObservableProperty]
    private string? _previewStatus;

    /// <summary>
    /// This text is only for display, so editing it changes no computed result. Its rules:
    /// one-character surnames or given names add a reisu of 1 to 天格 or 地格, but never to 総格. 外格 is
    /// 総格 minus 人格. Numbers above 81 fold by subtracting 80, so 85 reads as 5.
    /// </summary>
    private const string KumazakiRuleSummary = "熊崎式（本ソフト標準）の計算ルール:\n・画数: 旧字体・正字（康熙字典体）で数える。部首は康熙字典の独立字としての画数で数える（氵=水4・艹=艸6・扌=手4・阝(右)=邑7）。\n・五格: 天格=姓の合計(1字姓は霊数+1) / 人格=姓の末字+名の頭字(霊数なし) / 地格=名の合計(1字名は霊数+1) / 総格=姓名すべての合計(霊数なし) / 外格=総格−人格。\n・霊数(添え画): 1字の姓・名に1を補う考え方。総格には加えない。\n・81数理: 各格の画数を1〜81に当てはめて吉凶(大吉/吉/半吉/凶/大凶)を読む。81超は−80で畳む。\n・三才: 各格の一の位→五行(1,2木/3,4火/5,6土/7,8金/9,0水)。天→人→地が相生・比和なら吉、相剋は注意。\n・陰陽: 各字の画数が奇数=陽○・偶数=陰●。偏らず適度に交互だと良い。\n・総合: 人格(主運)を最重視し、総格・三才を次に、外格・地格を補助に加重。天格は家系の参考。";

    /// <summary>
    /// This is a plain field, not an observable one, so changing it raises no notification.
    /// </summary>
    private string _previewKind = "standard";

    private bool _previewRedrawPending;

    [ObservableProperty]
    private ChartPresenter? _presenter;

    private readonly ExecuteReadingUseCase _executeReading;

    private readonly GetRuleSetsUseCase _getRuleSets;

    private readonly ISeimeiCalculationEngine _engine;

    private readonly SeimeiHandanPro.Rulesets.IRuleSetCatalog _ruleSetCatalog;

    private readonly SeimeiHandanPro.Rulesets.IUserRuleSetStore _userRuleSetStore;

    private readonly FortuneKit.Application.Operations.ExportPdfReportUseCase _exportPdf;

    private readonly SeimeiHandanPro.Application.Operations.ISeimeiLifetimeReportPdfExporter _lifetimeExporter;

    private readonly FortuneKit.Application.Customers.DeleteCustomerUseCase _deleteCustomer;

    private readonly IConfirmationDialog _confirmationDialog;

    private readonly IReadingReportPreviewer _previewer;

    private readonly SeimeiHandanPro.Application.Readings.ICompatibilityReadingTextGenerator _compatibilityTextGenerator;

    private readonly FortuneKit.Application.Operations.PolishReadingTextUseCase _polishText;

    private bool _isSyncingNav;

    private readonly FortuneKit.Application.Customers.InitializeCustomerStoreUseCase _initializeCustomerStore;

    private readonly FortuneKit.Application.Customers.SearchCustomersUseCase _searchCustomers;

    private readonly FortuneKit.Application.Customers.CreateCustomerUseCase _createCustomer;

    private readonly FortuneKit.Application.Customers.CreateReadingSessionUseCase _createReadingSession;

    private readonly FortuneKit.Application.Customers.ListReadingSessionsUseCase _listReadingSessions;

    private readonly FortuneKit.Application.Practice.InitializePracticeStoreUseCase _initializePractice;

    private readonly FortuneKit.Application.Practice.CreateAppointmentUseCase _createAppointment;

    private readonly FortuneKit.Application.Practice.ListAppointmentsUseCase _listAppointments;

    private readonly FortuneKit.Application.Practice.GetRevenueSummaryUseCase _getRevenue;

    private readonly FortuneKit.Application.Practice.GetMonthlyRevenueUseCase _getMonthlyRevenue;

    private string? _readingSubjectKey;

    /// <summary>
    /// The constructor stores what this class uses and forwards the shared services to the base.
    /// reportLayoutStore, cockpitNoteStore, mailTemplateStore and mailReadingPdfExporter are used
    /// only to build child view models.
    /// </summary>
    public ShellViewModel(
        FortuneKit.Diagnostics.RunFirstDiagnosticsUseCase runDiagnostics,
        FortuneKit.Application.Startup.GetStartupRouteUseCase getStartupRoute,
        FortuneKit.Application.Startup.IAppStateStore appState,
        FortuneKit.Licensing.CreateManualActivationRequestUseCase createManualActivation,
        FortuneKit.Licensing.GetLicenseStatusUseCase getLicenseStatus,
        FortuneKit.Licensing.ActivateLicenseUseCase activateLicense,
        FortuneKit.Presentation.Services.ISaveLocationPicker saveLocationPicker,
        FortuneKit.Application.Operations.AskAiAssistantUseCase askAiAssistant,
        FortuneKit.Application.Operations.CreateBackupUseCase createBackup,
        FortuneKit.Application.Operations.IPractitionerProfileStore profileStore,
        SeimeiHandanPro.Application.Readings.ExecuteReadingUseCase executeReading,
        SeimeiHandanPro.Application.RuleSets.GetRuleSetsUseCase getRuleSets,
        SeimeiHandanPro.Core.Services.ISeimeiCalculationEngine engine,
        SeimeiHandanPro.Rulesets.IRuleSetCatalog ruleSetCatalog,
        SeimeiHandanPro.Rulesets.IUserRuleSetStore userRuleSetStore,
        FortuneKit.Application.Operations.ExportPdfReportUseCase exportPdf,
        SeimeiHandanPro.Application.Operations.ISeimeiLifetimeReportPdfExporter lifetimeExporter,
        SeimeiHandanPro.Application.Operations.IReportLayoutStore reportLayoutStore,
        SeimeiHandanPro.Application.Operations.ICockpitNoteStore cockpitNoteStore,
        SeimeiHandanPro.Application.Operations.IMailTemplateStore mailTemplateStore,
        SeimeiHandanPro.Application.Operations.IMailReadingPdfExporter mailReadingPdfExporter,
        FortuneKit.Application.Customers.DeleteCustomerUseCase deleteCustomer,
        FortuneKit.Presentation.Services.IConfirmationDialog confirmationDialog,
        FortuneKit.Application.Operations.IReadingReportPreviewer previewer,
        SeimeiHandanPro.Application.Readings.ICompatibilityReadingTextGenerator compatibilityTextGenerator,
        FortuneKit.Application.Operations.PolishReadingTextUseCase polishText,
        FortuneKit.Application.Customers.InitializeCustomerStoreUseCase initializeCustomerStore,
        FortuneKit.Application.Customers.SearchCustomersUseCase searchCustomers,
        FortuneKit.Application.Customers.CreateCustomerUseCase createCustomer,
        FortuneKit.Application.Customers.CreateReadingSessionUseCase createReadingSession,
        FortuneKit.Application.Customers.ListReadingSessionsUseCase listReadingSessions,
        FortuneKit.Application.Practice.InitializePracticeStoreUseCase initializePractice,
        FortuneKit.Application.Practice.CreateAppointmentUseCase createAppointment,
        FortuneKit.Application.Practice.ListAppointmentsUseCase listAppointments,
        FortuneKit.Application.Practice.GetRevenueSummaryUseCase getRevenue,
        FortuneKit.Application.Practice.GetMonthlyRevenueUseCase getMonthlyRevenue,
        FortuneKit.Application.Operations.GenerateSocialPostUseCase generateSocialPost)
        : base(runDiagnostics, getStartupRoute, appState, createManualActivation, getLicenseStatus, activateLicense, saveLocationPicker, askAiAssistant, createBackup, profileStore, generateSocialPost)
    {
        _executeReading = executeReading;
        _getRuleSets = getRuleSets;
        _engine = engine;
        _ruleSetCatalog = ruleSetCatalog;
        _userRuleSetStore = userRuleSetStore;
        _exportPdf = exportPdf;
        _lifetimeExporter = lifetimeExporter;
        // The child view models are constructed here rather than injected. Cockpit reuses the
        // shell's confirmationDialog, and MailPack reuses the same executeReading and profileStore
        // instances.
        ReportStudio = new ReportStudioViewModel(reportLayoutStore);
        Cockpit = new LiveCockpitViewModel(cockpitNoteStore, confirmationDialog);
        MailPack = new MailReadingPackViewModel(executeReading, mailTemplateStore, mailReadingPdfExporter, profileStore);
        PresentationMode = new PresentationModeViewModel();
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _previewer = previewer;
        _compatibilityTextGenerator = compatibilityTextGenerator;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        // Branding loads before any list or state is set up.
        LoadBranding();
        // These lists are assigned empty before any of the loading calls below, so every later
        // step starts from empty lists.
        NavItems = [];
        RuleSets = [];
        SelectedRuleSetId = "SEIMEI_KUMAZAKI";
        RuleSetComparisonRows = [];
        Appointments = [];
        // Diagnostics run first, then license status is refreshed before trial restrictions are
        // applied, and both happen before user settings and customers load.
        RunDiagnostics();
        RefreshLicense();
        ApplyTrialRestrictions();
        LoadUserRuleSet();
        LoadPdfSettings();
        // FirstOrDefault returns null when no customers were loaded, so in that case
        // ApplyCustomerToIntake receives null. Setting SelectedCustomer through the generated
        // property raises its change notification.
        LoadCustomers();
        SelectedCustomer = Customers.FirstOrDefault();
        ApplyCustomerToIntake(SelectedCustomer);
        // The chart is computed only after the intake fields have been filled, either from the
        // first customer or from the defaults above.
        RecomputeChart();
        LoadPractice();
        RefreshCustomerAlerts();
        // This passes null rather than the empty Kikkyo81Query text.
        LoadKikkyo81Dictionary(null);
        // The greeting is added as an assistant bubble flagged IsWelcome, after all data has
        // loaded and before routing.
        ChatMessages.Add(new FortuneKit.Presentation.Models.ChatBubble
        {
            IsUser = false,
            IsWelcome = true,
            Text = "こんにちは。このソフトの使い方や、姓名判断の用語（五格・天格・人格・地格・外格・総格・三才・陰陽・81数理・霊数・命名サポートなど）についてお答えします。鑑定を実行すると、表示中の鑑定結果についてもご質問いただけます。\n例：「PDFの保存先を変えたい」「人格って何？」「画数の数え方を教えて」"
        });
        // Routing and navigation sync run last, so the start screen and the selected nav item are
        // chosen with licenses, customers and practice data already in place.
        RouteToStartScreen();
        SyncNavSelection();
    }

    /// <summary>
    /// Picks one of four fixed titles from two flags, the edition kind and IsTrial. For example,
    /// Premium with IsTrial true gives the premium trial title, and a non-Premium edition with
    /// IsTrial false gives the standard professional title. The value is recomputed on every read.
    /// </summary>
    public override string ProductName =>
        AppEdition.Kind == FortuneEditionKind.Premium
            ? (IsTrial ? "姓名判断プロプレミアム鑑定ソフト 体験版" : "姓名判断プロプレミアム鑑定ソフト")
            : (IsTrial ? "姓名判断鑑定ソフト 体験版" : "姓名判断プロ鑑定ソフト");
}
