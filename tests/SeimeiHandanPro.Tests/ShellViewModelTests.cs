/*
 * Builds the application shell with its real use cases, stores and exporters over files in a
 * temporary folder, then drives it as a trial user. The tests cover start-up state, refusal of
 * each paid command, navigation and the activation request, the AI fallbacks, PDF export and
 * preview, the 81-number dictionary and the learning steps. The harness sets XDG_DATA_HOME and the
 * LLM variable to its own values and restores them on dispose. Because of this, the tests share
 * the "Environment" collection with other tests that touch those variables.
 */
using System.Text;
using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using SeimeiHandanPro.Application.Licensing;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Pdf;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Presentation.ViewModels;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;

namespace SeimeiHandanPro.Tests;

/// <summary>
/// The shell as App.ConfigureServices wires it, every file in a temporary folder; the desktop's
/// confirmation dialog and folder picker are small doubles. Nothing is activated: a new user in trial.
/// </summary>
public sealed class ShellHarness : IDisposable
{
    /// <summary>
    /// Both variables are captured before the constructor changes them. Dispose puts them back, and
    /// a null value leaves the variable unset.
    /// </summary>
    private readonly string? _savedXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string? _savedLlm = Environment.GetEnvironmentVariable("SEIMEI_PRO_DISABLE_LLM");
    private readonly LlamaServerHost _host;

    public ShellHarness()
    {
        // The first-run probe checks %LOCALAPPDATA%\SeimeiHandanPro, which on Linux follows XDG_DATA_HOME.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
        // Set before the LlamaServerHost is built, because its options name this same variable.
        Environment.SetEnvironmentVariable("SEIMEI_PRO_DISABLE_LLM", "1");
        // Every file sits in Dir/SeimeiHandanPro, the folder the first-run probe inspects, so the
        // probe and the stores see the same place.
        string At(string name) => Path.Combine(Dir, "SeimeiHandanPro", name);

        // No token file exists at this path, which is why the shell starts in trial.
        var license = new LicenseManager(new LicenseService(), SeimeiHandanLicensing.PublicKeyPem, At("license-premium.token"));
        var userRuleSets = new JsonUserRuleSetStore(At("user-ruleset.json"));
        var catalog = new DefaultRuleSetCatalog(userRuleSets);
        var engine = new SeimeiCalculationEngine();
        var executeReading = new ExecuteReadingUseCase(engine, catalog, new ProfessionalReadingTextGenerator());
        var layout = new JsonReportLayoutStore(At("report-layout.json"));
        var exporter = new SeimeiHandanPdfReportExporter(layout);
        // One host instance serves the chat service, the text polisher and the social post
        // generator below; the harness owns it and disposes it.
        _host = new LlamaServerHost(new LocalAiOptions(
            "SeimeiHandanPro", "SEIMEI_PRO_DISABLE_LLM", "SEIMEI_PRO_LLM_MODEL", "qwen2.5-1.5b-instruct-q4_k_m.gguf",
            "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
            "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e", 1_117_320_736));
        // The backup service is given the same database path, so a backup reads this file.
        var dataOptions = new SqliteDataOptions(At(Path.Combine("Data", "seimei-pro.db")), "test-key");
        var connections = new SqliteConnectionFactory(dataOptions);
        var customers = new SqliteCustomerRepository(connections);
        var practice = new SqlitePracticeRepository(connections);
        var profiles = new JsonPractitionerProfileStore(At("practitioner-profile.json"), SeimeiHandanBranding.DefaultProfile);
        var appState = new JsonAppStateStore(At("app-state.json"));

        // The tests inspect start-up state right after this call, so the constructor itself takes
        // the shell through its route, diagnostics and sample data. Arguments are positional and
        // follow the constructor's order.
        Shell = new ShellViewModel(
            new RunFirstDiagnosticsUseCase(new DiagnosticsService(new SystemEnvironmentProbe("SeimeiHandanPro"))),
            new GetStartupRouteUseCase(appState, license),
            appState,
            new CreateManualActivationRequestUseCase(license),
            new GetLicenseStatusUseCase(license),
            new ActivateLicenseUseCase(license),
            Picker,
            new AskAiAssistantUseCase(new LocalAiChatService(_host, "このPCでは軽量AIが利用できないため、AIによる回答はできません。")),
            new CreateBackupUseCase(new EncryptedBackupService(dataOptions.DatabasePath, new BackupFormatOptions("SEIMEI_BACKUP_V1", "SeimeiProBackup", "seimei-pro"))),
            profiles,
            executeReading,
            new GetRuleSetsUseCase(catalog),
            engine,
            catalog,
            userRuleSets,
            new ExportPdfReportUseCase(exporter),
            new SeimeiLifetimeReportPdfExporter(layout),
            layout,
            new JsonCockpitNoteStore(At("cockpit-notes.json")),
            new JsonMailTemplateStore(At("mail-templates.json")),
            new MailReadingPdfExporter(),
            new DeleteCustomerUseCase(customers),
            Confirm,
            exporter,
            new CompatibilityReadingTextGenerator(),
            new PolishReadingTextUseCase(new LlamaServerTextPolisher(_host, "鑑定文を整える", new OfflineTextPolisher("本鑑定は傾向整理です。"))),
            new InitializeCustomerStoreUseCase(customers),
            new SearchCustomersUseCase(customers),
            new CreateCustomerUseCase(customers),
            new CreateReadingSessionUseCase(customers),
            new ListReadingSessionsUseCase(customers),
            new InitializePracticeStoreUseCase(practice),
            new CreateAppointmentUseCase(practice),
            new ListAppointmentsUseCase(practice),
            new GetRevenueSummaryUseCase(practice),
            new GetMonthlyRevenueUseCase(practice),
            new GenerateSocialPostUseCase(new LlamaServerSocialPostGenerator(_host, new OfflineSocialPostComposer())));
    }

    /// <summary>
    /// Property initializers run before the constructor body, so the temporary folder already
    /// exists when the constructor uses Dir.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("seimei-shell-").FullName;

    public FolderPicker Picker { get; } = new();

    public YesDialog Confirm { get; } = new();

    public ShellViewModel Shell { get; }

    /// <summary>
    /// Mirrors the constructor's At helper so tests can inspect files the shell wrote.
    /// </summary>
    public string AppFile(string name) => Path.Combine(Dir, "SeimeiHandanPro", name);

    /// <summary>
    /// Restoring the variables undoes the constructor's changes before the next test in the
    /// collection builds its own harness.
    /// </summary>
    public void Dispose()
    {
        _host.Dispose();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _savedXdg);
        Environment.SetEnvironmentVariable("SEIMEI_PRO_DISABLE_LLM", _savedLlm);
        Directory.Delete(Dir, recursive: true);
    }

    /// <summary>The desktop's folder picker: answers with the folder it was given.</summary>
    public sealed class FolderPicker : ISaveLocationPicker
    {
        /// <summary>
        /// Set by a test before the pick command. PickFolder returns it whatever title or start
        /// folder it is called with.
        /// </summary>
        public string? Folder { get; set; }

        public string? PickFolder(string title, string initialFolder) => Folder;
    }

    /// <summary>The desktop's confirmation dialog: always "yes", counting the questions.</summary>
    public sealed class YesDialog : IConfirmationDialog
    {
        /// <summary>
        /// Counts calls so a test can check how many confirmations a command asked for.
        /// </summary>
        public int Asked { get; private set; }

        public bool Confirm(string title, string message)
        {
            Asked++;
            return true;
        }
    }
}

/// <summary>
/// Tests in one xUnit collection never run in parallel, which keeps the process-wide environment
/// variables from changing under another test.
/// </summary>
[Collection("Environment")]
public sealed class ShellViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit creates a class instance per test, so every test gets its own harness, folder and
    /// shell.
    /// </summary>
    private readonly ShellHarness _harness = new();

    private ShellViewModel Shell => _harness.Shell;

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Start_NewUserInTrial_SeesTrialMenuDiagnosticsAndTheSampleReading()
    {
        Assert.True(Shell.IsTrial);
        Assert.Equal(AppScreen.FirstRunDiagnostics, Shell.SelectedScreen);
        Assert.NotEmpty(Shell.DiagnosticsLines);
        Assert.Equal(
            [AppScreen.IntakeExecution, AppScreen.ChartWorkbench, AppScreen.ReadingTextEditor, AppScreen.Settings],
            Shell.NavItems.Select(n => n.Screen));
        Assert.Equal("C-SAMPLE", Assert.Single(Shell.Customers).CustomerId);
        Assert.Equal(("佐藤", "太郎", "1985/06/15"), (Shell.IntakeSurname, Shell.IntakeGivenName, Shell.IntakeBirthDateText));

        // Starting work moves from the diagnostics screen to intake, and the recompute produces a
        // chart for the pre-filled name.
        Shell.StartWorkCommand.Execute(null);
        Shell.RecomputeChart();

        Assert.Equal(AppScreen.IntakeExecution, Shell.SelectedScreen);
        Assert.Equal("佐藤 太郎", Shell.LastChart!.Input.DisplayName);
        // The chart presenter holds the very same chart object, not a copy.
        Assert.Same(Shell.LastChart, Shell.Presenter!.Chart);
        // The note's ending reflects the default 熊崎式 profile, which keeps 霊数.
        Assert.EndsWith("・霊数あり）", Shell.Presenter.EffectiveNote);
        Assert.EndsWith("製品版の機能です。", Shell.PreviewText);
        Assert.Contains("※体験版では、サンプル鑑定（佐藤 太郎 様）", Shell.ReadingEditorText);
        Assert.Equal("姓名判断プロプレミアム鑑定ソフト 体験版", Shell.ProductName);
    }

    [Fact]
    public void Trial_RefusesEachPaidCommandWithItsMessage_AndChangesNothing()
    {
        // Snapshots to compare after every paid command has been refused.
        var chart = Shell.LastChart;
        var editor = Shell.ReadingEditorText;
        // Inputs are filled in so each command has something to act on, so a refusal must come
        // from the trial check and not from empty input.
        Shell.NamingSurname = "山田";
        Shell.NewAppointmentName = "予約の方";
        Shell.BatchCsvPath = Path.Combine(_harness.Dir, "names.csv");
        File.WriteAllText(Shell.BatchCsvPath, "山田,花子,やまだ,はなこ\n");
        // Async commands are waited on synchronously, so each status message is set before it is
        // checked.
        var refusals = new (Action Run, string Feature)[]
        {
            (() => Shell.ExecuteReadingCommand.ExecuteAsync(null).GetAwaiter().GetResult(), "ご自身の鑑定実行"),
            (() => Shell.SearchNamingCandidatesCommand.Execute(null), "命名サポート"),
            (() => Shell.AnalyzeBusinessNameCommand.Execute(null), "会社名・屋号鑑定"),
            (() => Shell.ExecuteCompatibilityCommand.Execute(null), "相性鑑定"),
            (() => Shell.PolishReadingTextCommand.ExecuteAsync(null).GetAwaiter().GetResult(), "AI文章仕上げ"),
            (() => Shell.CreateCustomerCommand.Execute(null), "顧客の登録"),
            (() => Shell.AddAppointmentCommand.Execute(null), "予約・売上の登録"),
            (() => Shell.GenerateMailDraftCommand.Execute(null), "AI下書き生成"),
            (() => Shell.ExportChartJsonCommand.Execute(null), "鑑定結果のエクスポート"),
            (() => Shell.RunBatchReadingCommand.Execute(null), "CSV一括鑑定"),
            (() => Shell.SaveUserRuleSetCommand.Execute(null), "ユーザー定義流派の保存"),
        };

        foreach (var (run, feature) in refusals)
        {
            // Cleared each round so a message left by the previous command cannot satisfy the next
            // assertion.
            Shell.StatusMessage = null;
            run();
            // Every refusal shares one sentence in which only the feature name changes, for
            // example 相性鑑定.
            Assert.Equal("体験版では" + feature + "はご利用いただけません。製品版（設定→ライセンス）でご利用ください。", Shell.StatusMessage);
        }

        Assert.Same(chart, Shell.LastChart);
        Assert.Equal(editor, Shell.ReadingEditorText);
        Assert.Equal(AppScreen.FirstRunDiagnostics, Shell.SelectedScreen);
        Assert.Null(Shell.LastCompatibility);
        Assert.Empty(Shell.NamingCandidates);
        Assert.Empty(Shell.BusinessCharRows);
        Assert.Single(Shell.Customers);
        Assert.Empty(Shell.Appointments);
        // The refused appointment keeps its typed name instead of clearing the form.
        Assert.Equal("予約の方", Shell.NewAppointmentName);
        Assert.Null(Shell.MailDraftText);
        Assert.Null(Shell.JsonExportStatus);
        Assert.Empty(Shell.BatchResults);
        // The refused save leaves no user rule set file behind.
        Assert.False(File.Exists(_harness.AppFile("user-ruleset.json")));
    }

    [Fact]
    public void Navigation_FollowsThePolicyAndTheTrialMenu_UpgradeOpensActivation_WhereARequestCodeIsMade()
    {
        // ReportStudio is reachable by command though it has no trial menu entry, and the
        // highlighted menu item is IntakeExecution.
        Shell.NavigateCommand.Execute(AppScreen.ReportStudio);
        Assert.Equal(AppScreen.ReportStudio, Shell.SelectedScreen);
        Assert.Equal("鑑定書スタジオ", Shell.CurrentScreenTitle);
        Assert.Equal(AppScreen.IntakeExecution, Shell.SelectedNavItem!.Screen);

        Shell.SelectedNavItem = Shell.NavItems.Single(n => n.Screen == AppScreen.ReadingTextEditor);
        Assert.Equal(AppScreen.ReadingTextEditor, Shell.SelectedScreen);

        // Upgrade opens the activation screen, and the menu highlight again shows IntakeExecution.
        Shell.UpgradeToProCommand.Execute(null);
        Assert.Equal(AppScreen.ManualActivation, Shell.SelectedScreen);
        Assert.Equal(AppScreen.IntakeExecution, Shell.SelectedNavItem!.Screen);

        // The key is typed with surrounding spaces, and the request carries it trimmed.
        Shell.LicenseKeyInput = " SHP-TEST-0001 ";
        Shell.CreateActivationRequestCommand.Execute(null);
        // The request code is base64url text wrapping JSON with the license key and a machine
        // hash. ToBase64 turns it into standard Base64 for decoding.
        using var request = JsonDocument.Parse(Convert.FromBase64String(ToBase64(Shell.ActivationRequestCode!)));
        Assert.Equal("SHP-TEST-0001", request.RootElement.GetProperty("licenseKey").GetString());
        Assert.False(string.IsNullOrEmpty(request.RootElement.GetProperty("machineHash").GetString()));

        // An unreadable token leaves the shell in trial and on the activation screen.
        Shell.ActivationTokenInput = "not-a-token";
        Shell.ActivateCommand.Execute(null);
        Assert.False(Shell.IsActivated);
        Assert.True(Shell.IsTrial);
        Assert.Equal(AppScreen.ManualActivation, Shell.SelectedScreen);
    }

    [Fact]
    public void Trial_AiAssistantAndSocialPost_AnswerOnlyThatTheyAreForTheFullEdition()
    {
        // Asking a question opens the AI assistant screen. The reply is the trial notice, not the
        // unavailable-AI text given to LocalAiChatService in the harness.
        Shell.AskLearningQuestionCommand.ExecuteAsync("人格って何？").GetAwaiter().GetResult();
        Shell.GenerateSocialPostCommand.ExecuteAsync(null).GetAwaiter().GetResult();

        Assert.Equal(AppScreen.AiAssistant, Shell.SelectedScreen);
        Assert.Equal(["人格って何？", "AIアシスタントは製品版でご利用いただけます（設定→ライセンス）。"],
            Shell.ChatMessages.Where(m => !m.IsWelcome).Select(m => m.Text));
        Assert.Equal("SNS投稿下書きは製品版でご利用いただけます（設定→ライセンス）。", Shell.SocialPostStatus);
        Assert.Null(Shell.SocialPostDraftText);
    }

    private static string ToBase64(string base64Url)
    {
        // Base64url uses - and _ where Base64 uses + and /, and may drop the = padding.
        var s = base64Url.Replace('-', '+').Replace('_', '/');
        // Pads the length to a multiple of four. For example, 10 characters need (4 - 10 % 4) % 4
        // = 2 signs, while 8 characters need (4 - 0) % 4 = 0.
        return s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
    }

    [Fact]
    public void Pdf_StandardAndLifetimeReportsFromTheShell_CarryTheTrialMarkAndLockedChapters_AndThePreviewHasPages()
    {
        // The double picker will answer with this folder. Choosing it makes it the export target
        // and records it in app state.
        _harness.Picker.Folder = Path.Combine(_harness.Dir, "pdf");
        Shell.ChoosePdfSaveFolderCommand.Execute(null);

        Shell.ExportPdfReportCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        // The second line of the status message holds the written file's path.
        var standard = Shell.PdfStatusMessage!.Split('\n')[1];
        Shell.ExportLifetimePdfReportCommand.ExecuteAsync(null).GetAwaiter().GetResult();
        var lifetime = Shell.PdfStatusMessage!.Split('\n')[1];
        Shell.RefreshPreviewCommand.ExecuteAsync(null).GetAwaiter().GetResult();

        foreach (var path in new[] { standard, lifetime })
        {
            Assert.Equal(_harness.Picker.Folder, Path.GetDirectoryName(path));
            // Each page carries the 体験版SAMPLE mark once: splitting on it gives one more piece than
            // there are marks, so the mark count must equal the page count.
            Assert.Equal(PdfPageCounter.Count(path), PdfTests.PdfText(path).Split("体験版SAMPLE").Length - 1);
        }
        // In the lifetime report, chapter 3 is replaced by a locked notice and its 初年運（地格） heading
        // is absent.
        Assert.Contains("第3章（製品版でご覧いただけます）", PdfTests.PdfText(lifetime));
        Assert.DoesNotContain("初年運（地格）", PdfTests.PdfText(lifetime));
        // A fresh store reads the file, proving the chosen folder was written to disk.
        Assert.Equal(_harness.Picker.Folder, new JsonAppStateStore(_harness.AppFile("app-state.json")).Load().LastPdfFolder);
        Assert.NotEmpty(Shell.PreviewPages);
        // Every preview page starts with the PNG signature. Latin-1 maps each byte to one
        // character, so the check sees the 0x89 byte followed by the letters PNG.
        Assert.All(Shell.PreviewPages, png => Assert.Equal("\x89PNG", Encoding.Latin1.GetString(png, 0, 4)));
        Assert.StartsWith($"全{Shell.PreviewPages.Count}ページ", Shell.PreviewStatus);
    }

    [Fact]
    public void Kikkyo81Dictionary_SearchesByNumberAndWord()
    {
        // With no query, every one of the 81 numbers is listed.
        Assert.Equal(81, Shell.Kikkyo81DictRows.Count);

        // Setting the query filters at once, with no search command; a number matches on the row
        // number.
        Shell.Kikkyo81Query = "24";
        Assert.Contains(Shell.Kikkyo81DictRows, r => r.Number == 24);
        Assert.StartsWith("「24」に一致する", Shell.Kikkyo81Status);

        // A word matches if it occurs in any of the row's text fields.
        Shell.Kikkyo81Query = "蓄財";
        Assert.NotEmpty(Shell.Kikkyo81DictRows);
        Assert.All(Shell.Kikkyo81DictRows, r => Assert.Contains("蓄財", string.Join(" ", r.Meaning, r.Overview, r.Personality, r.Family, r.Career, r.Caution, r.Note)));
    }

    [Fact]
    public void Learning_ExplainsTheSampleChartStepByStep()
    {
        var chart = Shell.LastChart!;

        // Steps are numbered from 1 with no gaps.
        Assert.Equal(Enumerable.Range(1, Shell.ExplanationSteps.Count), Shell.ExplanationSteps.Select(s => s.Index));
        Assert.NotEmpty(Shell.ExplanationSteps);
        Assert.Contains($"人格 {chart.Grids.Person.Strokes}画", Shell.LearningHeadline);
        Assert.StartsWith("佐藤 太郎 様", Shell.LearningHeadline);
    }
}
