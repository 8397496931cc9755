/*
 * Starts the WPF desktop app and also works as a command-line tool. OnStartup sets the calendar,
 * skin and premium flag, then builds one dependency-injection container through ConfigureServices.
 * It then checks the arguments against a fixed sequence of flags. The first flag found runs its
 * helper against that container and shuts the process down with an exit code, so MainWindow is
 * only resolved when no flag matches. Most helpers fill the singleton ShellViewModel with a sample
 * or stored name, recompute a chart, pass a request record to an exporter or use case, and write a
 * JSON result next to the output.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.LocalAi;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.RuleSets;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Desktop.Rendering;
using FortuneKit.Wpf.Services;
using SeimeiHandanPro.Pdf;
using SeimeiHandanPro.Presentation.ViewModels;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Rulesets;
using SeimeiHandanPro.Text;
using System.Globalization;
using Wpf.Ui.Appearance;
using SeimeiHandanPro.Text.Library;

namespace SeimeiHandanPro.Desktop;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Built once in OnStartup and disposed in OnExit. It stays null if startup throws before
    /// BuildServiceProvider, which is why OnExit uses the null-conditional call.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    /// <summary>
    /// The order matters. Calendar, skin and premium flag are set before anything is resolved. The
    /// container is built before any flag is checked, because every command-line hook resolves its
    /// services from it. The GUI path is reached only after all hooks have been skipped. Each hook
    /// ends with Shutdown followed by return, so at most one hook runs per launch, and any further
    /// hook flags in the same argument list are ignored in favour of the earliest one in this
    /// sequence.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base.OnStartup and before any hook, so every date parsed or formatted later
        // in the process, including the invariant-culture date parsing in the export helpers, sees
        // the calendar this call establishes.
        AppCulture.EnsureGregorianCalendar();
        base.OnStartup(e);

        // ガラス(Glass)スキンをアプリ全体に適用
        FortuneKit.Wpf.FortuneSkin.Apply(this);
        // The accent colour is pushed only when the skin reports itself active after Apply. With
        // the skin off, the theme manager is not touched at all.
        if (FortuneKit.Wpf.FortuneSkin.IsActive)
        {
            ApplicationAccentColorManager.Apply(System.Windows.Media.Color.FromRgb(0x0E, 0x6E, 0x5C), ApplicationTheme.Light);
        }

        // プレミアム読み物の有効化
        PremiumReadingLibrary.Enabled = AppEdition.IsPremium;

        // All registrations are made in one pass. BuildServiceProvider does not yet create the
        // factory-registered singletons: each one is created on its first GetRequiredService and
        // then reused for the rest of the process.
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // --license-keygen: 鍵ペアを生成して終了
        var keyGenDir = TryGetArgValue(e.Args, "--license-keygen");
        // TryGetArgValue returns the argument after the flag, so "--license-keygen keys" yields
        // "keys". A bare flag at the very end of the list yields null and this hook is skipped.
        if (keyGenDir is not null)
        {
            // Key generation needs no other flags and exits with 0 whenever it returns normally.
            LicenseCli.GenerateKeys(keyGenDir);
            Shutdown(0);
            return;
        }

        // --license-issue: ライセンスを発行（秘密鍵を使う）
        if (e.Args.Contains("--license-issue"))
        {
            // The issue switch is matched exactly with Contains, and its inputs come from separate
            // flags. A missing --key, --request or --out reaches LicenseCli as null and is passed
            // through unchanged. Only the reason gets a default value.
            LicenseCli.IssueToken(
                TryGetArgValue(e.Args, "--key"),
                TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase",
                TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        // --license-batch: 顧客別ライセンスをまとめて量産（秘密鍵を使う）
        if (e.Args.Contains("--license-batch"))
        {
            // The count falls back to 100 when --count is absent or not an integer. "--count 25"
            // gives 25 and "--count many" gives 100. Zero or negative values are passed through as
            // parsed. The prefix defaults to the literal shown.
            var batchCount = int.TryParse(TryGetArgValue(e.Args, "--count"), out int parsedBatchCount) ? parsedBatchCount : 100;
            LicenseCli.GenerateBatch(
                TryGetArgValue(e.Args, "--key"),
                batchCount,
                TryGetArgValue(e.Args, "--out"),
                TryGetArgValue(e.Args, "--prefix") ?? "SHP");
            Shutdown(0);
            return;
        }

        // --license-request: このマシンのIDからリクエストコードを作る
        var requestPath = TryGetArgValue(e.Args, "--license-request");
        if (requestPath is not null)
        {
            // The installation id joins machine name and user name with a pipe. Machine "HOST" and
            // user "USER" give "HOST|USER", so the same machine under another account produces a
            // different request.
            var installationId = Environment.MachineName + "|" + Environment.UserName;
            var createRequest = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>();
            // The use case receives the fixed product key together with that installation id, and
            // returns a request whose RequestCode is the only part kept.
            var request = createRequest.Execute("PRO-LICENSE", installationId);
            // Only the request code text is written. An existing file is overwritten, and the
            // folder must already exist because nothing here creates it.
            File.WriteAllText(requestPath, request.RequestCode);
            Shutdown(0);
            return;
        }

        // --license-activate: ライセンストークンを読み込んで適用
        var tokenPath = TryGetArgValue(e.Args, "--license-activate");
        if (tokenPath is not null)
        {
            var activate = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>();
            // The token path is trimmed before use, so whitespace around a quoted path does not
            // reach the activation use case.
            var status = activate.Execute(tokenPath.Trim());
            Console.WriteLine(status.IsActivated ? $"ACTIVATED: {status.Detail}" : $"FAILED: {status.Detail}");
            // The exit code mirrors the activation result: 0 when activated and 1 otherwise. The
            // printed line starts with ACTIVATED or FAILED followed by the status detail.
            Shutdown(status.IsActivated ? 0 : 1);
            return;
        }

        // --self-test: hidden local verification helper. It is not shown in public UI.
        var selfTestPath = TryGetArgValue(e.Args, "--self-test");
        if (selfTestPath is not null)
        {
            // The trial switch is checked with Contains, independent of the path value.
            // RunSelfTest then decides whether to put the shell into trial state before probing
            // it.
            RunSelfTest(_serviceProvider, selfTestPath, isTrial: e.Args.Contains("--trial"));
            Shutdown(0);
            return;
        }

        // --naming-test: 命名サポートの候補生成を手動確認する検証用の非公開フック
        var namingTestPath = TryGetArgValue(e.Args, "--naming-test");
        if (namingTestPath is not null)
        {
            // Without --name the naming search runs on a fixed sample surname.
            RunNamingTest(_serviceProvider, namingTestPath, TryGetArgValue(e.Args, "--name") ?? "佐藤");
            Shutdown(0);
            return;
        }

        // --business-test: 事業運（会社名）鑑定を手動確認する検証用の非公開フック
        var businessTestPath = TryGetArgValue(e.Args, "--business-test");
        if (businessTestPath is not null)
        {
            // Without --name a fixed sample business name is analysed.
            RunBusinessTest(_serviceProvider, businessTestPath, TryGetArgValue(e.Args, "--name") ?? "山田商店");
            Shutdown(0);
            return;
        }

        // --ai-test: ローカルAIによる鑑定文の整文を検証する非公開フック
        var aiTestPath = TryGetArgValue(e.Args, "--ai-test");
        if (aiTestPath is not null)
        {
            // The output path names the JSON file to write. Its parent folder is created inside
            // RunAiTest.
            RunAiTest(_serviceProvider, aiTestPath);
            Shutdown(0);
            return;
        }

        // --chat-test: ローカルAI相談の対話を検証する非公開フック
        var chatTestPath = TryGetArgValue(e.Args, "--chat-test");
        if (chatTestPath is not null)
        {
            // --q supplies the question. Without it, a fixed sample question is sent through the
            // shell's chat command.
            RunChatTest(_serviceProvider, chatTestPath, TryGetArgValue(e.Args, "--q") ?? "人格ってどんな格ですか？");
            Shutdown(0);
            return;
        }

        // --seed-customers: 検証用のサンプル顧客をまとめて作成する
        var seedCustomersValue = TryGetArgValue(e.Args, "--seed-customers");
        if (seedCustomersValue is not null)
        {
            // The value here is a count, not a path. "--seed-customers 3" creates three customers,
            // and a non-numeric value falls back to 6. RunSeedCustomers then clamps the count to
            // the size of its sample table.
            RunSeedCustomers(_serviceProvider, int.TryParse(seedCustomersValue, out int seedCustomersCount) ? seedCustomersCount : 6);
            Shutdown(0);
            return;
        }

        // --social-test: SNS投稿文の生成を検証する非公開フック
        var socialTestPath = TryGetArgValue(e.Args, "--social-test");
        if (socialTestPath is not null)
        {
            // The social post test always writes its PASS or FAIL verdict into the JSON file and
            // still exits with 0.
            RunSocialPostTest(_serviceProvider, socialTestPath);
            Shutdown(0);
            return;
        }

        // --render-ui: 画面を見た目のまま画像ファイルに書き出す非公開フック
        var renderPath = TryGetArgValue(e.Args, "--render-ui");
        if (renderPath is not null)
        {
            // The screen defaults to "chart". The name and rule set are optional and applied only
            // when non-blank.
            RenderUi(
                _serviceProvider,
                renderPath,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--ruleset"),
                isTrial: e.Args.Contains("--trial"));
            Shutdown(0);
            return;
        }

        // --export-sample-pdf: export a sample PDF without the GUI and exit.
        var sampleOut = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (sampleOut is not null)
        {
            // The sample PDF hook returns nothing and exits with 0 whenever it returns normally.
            // The hooks below return a bool that becomes the exit code, so a failed or
            // premium-gated export ends with 1.
            ExportSamplePdf(_serviceProvider, sampleOut, TryGetArgValue(e.Args, "--pdf-kind"),
                isTrial: e.Args.Contains("--trial"),
                designThemeId: TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(0);
            return;
        }

        // --export-lifetime-pdf: export the lifetime report as a sample PDF without the GUI and exit.
        var lifetimeOut = TryGetArgValue(e.Args, "--export-lifetime-pdf");
        if (lifetimeOut is not null)
        {
            // The lifetime export fails with exit code 1 when the exporter reports no output path.
            var ok = ExportLifetimeSamplePdf(_serviceProvider, lifetimeOut, TryGetArgValue(e.Args, "--name"),
                isTrial: e.Args.Contains("--trial"),
                designThemeId: TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-naming-batch: export the naming candidate batch report PDF without the GUI and exit.
        var namingBatchOut = TryGetArgValue(e.Args, "--export-naming-batch");
        if (namingBatchOut is not null)
        {
            // --surname is optional. A blank or missing value falls back to a fixed sample surname
            // inside the helper.
            var ok = ExportNamingBatchPdf(_serviceProvider, namingBatchOut, TryGetArgValue(e.Args, "--surname"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-rename-compare: export the rename comparison report PDF without the GUI and exit.
        var renameCompareOut = TryGetArgValue(e.Args, "--export-rename-compare");
        if (renameCompareOut is not null)
        {
            // Both --name and --candidate are needed. Missing either one makes the helper return
            // false, and the process exits with 1.
            var ok = ExportRenameComparePdf(_serviceProvider, renameCompareOut,
                TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--candidate"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-family-naming: export the family name harmony PDF without the GUI and exit.
        var familyNamingOut = TryGetArgValue(e.Args, "--export-family-naming");
        if (familyNamingOut is not null)
        {
            // --family-count is parsed and clamped inside the helper, so non-numeric text is not
            // an error here.
            var ok = ExportFamilyNamingPdf(_serviceProvider, familyNamingOut,
                TryGetArgValue(e.Args, "--surname"), TryGetArgValue(e.Args, "--family-count"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-diff-pdf: export the repeater diff report PDF without the GUI and exit.
        var diffPdfOut = TryGetArgValue(e.Args, "--export-diff-pdf");
        if (diffPdfOut is not null)
        {
            // --from is the reference date for the diff report. Text that does not parse falls
            // back to today inside the helper.
            var ok = ExportDiffReportPdf(_serviceProvider, diffPdfOut, TryGetArgValue(e.Args, "--from"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-ruleset-pdf: export the ruleset comparison report PDF without the GUI and exit.
        var ruleSetPdfOut = TryGetArgValue(e.Args, "--export-ruleset-pdf");
        if (ruleSetPdfOut is not null)
        {
            // --name optionally replaces the sample surname and given name before all rule sets
            // are compared.
            var ok = ExportRuleSetComparisonPdf(_serviceProvider, ruleSetPdfOut, TryGetArgValue(e.Args, "--name"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-family-pdf: export the family compatibility matrix report PDF without the GUI and exit.
        var familyPdfOut = TryGetArgValue(e.Args, "--export-family-pdf");
        if (familyPdfOut is not null)
        {
            // The family matrix helper needs at least two stored customers, or it returns false.
            var ok = ExportFamilyCompatibilityPdf(_serviceProvider, familyPdfOut, TryGetArgValue(e.Args, "--family-count"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-mail-draft: export the mail reading report PDF without the GUI and exit.
        var mailDraftOut = TryGetArgValue(e.Args, "--export-mail-draft");
        if (mailDraftOut is not null)
        {
            // Both values are passed by name and may be null. ExportMailDraft resolves the
            // defaults itself.
            var ok = ExportMailDraft(_serviceProvider, mailDraftOut,
                charsText: TryGetArgValue(e.Args, "--chars"), themeText: TryGetArgValue(e.Args, "--theme"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-lecturer-kit: export the lecturer dry-run kit PDF without the GUI and exit.
        var lecturerKitOut = TryGetArgValue(e.Args, "--export-lecturer-kit");
        if (lecturerKitOut is not null)
        {
            // --level selects beginner or intermediate content. --name optionally renames the
            // sample person.
            var ok = ExportLecturerKitPdf(_serviceProvider, lecturerKitOut,
                TryGetArgValue(e.Args, "--level"), TryGetArgValue(e.Args, "--name"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-followup: export the follow-up center PDF without the GUI and exit.
        var followUpOut = TryGetArgValue(e.Args, "--export-followup");
        if (followUpOut is not null)
        {
            // --months is clamped to 1..3 inside the helper.
            var ok = ExportFollowUpPdf(_serviceProvider, followUpOut, TryGetArgValue(e.Args, "--months"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-prepsheet: export the practitioner's prep sheet for the given day without the GUI.
        var prepSheetOut = TryGetArgValue(e.Args, "--export-prepsheet");
        if (prepSheetOut is not null)
        {
            // --date picks the day whose appointments go on the sheet. Without it, today's local
            // date is used.
            var ok = ExportPrepSheetPdf(_serviceProvider, prepSheetOut, TryGetArgValue(e.Args, "--date"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-sns: export the SNS post image cards (today / this week) without the GUI and exit.
        var snsOut = TryGetArgValue(e.Args, "--export-sns");
        if (snsOut is not null)
        {
            // --week is a bare switch. Without it a single card is exported, and the other options
            // default inside the helper.
            var ok = ExportSnsImages(_serviceProvider,
                outputDirectory: snsOut,
                dateText: TryGetArgValue(e.Args, "--date"),
                templateText: TryGetArgValue(e.Args, "--template"),
                sizeText: TryGetArgValue(e.Args, "--size"),
                colorText: TryGetArgValue(e.Args, "--color"),
                exportWeek: e.Args.Contains("--week"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-naming-deep: export the naming deep-dive report PDF without the GUI and exit.
        var namingDeepOut = TryGetArgValue(e.Args, "--export-naming-deep");
        if (namingDeepOut is not null)
        {
            // Same optional surname handling as the naming batch export.
            var ok = ExportNamingDeepDivePdf(_serviceProvider, namingDeepOut, TryGetArgValue(e.Args, "--surname"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-text: export the reading text as a plain .txt or Word(RTF) file without the GUI and exit.
        var textOut = TryGetArgValue(e.Args, "--export-text");
        if (textOut is not null)
        {
            // --format chooses RTF or plain text. --name optionally renames the sample person.
            var ok = ExportTextReport(_serviceProvider, textOut,
                TryGetArgValue(e.Args, "--format"), TryGetArgValue(e.Args, "--name"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-ics: export the appointment book as an .ics calendar.
        var icsOut = TryGetArgValue(e.Args, "--export-ics");
        if (icsOut is not null)
        {
            // --from and --days set the calendar window. Both have defaults inside the helper.
            var ok = ExportIcsCalendar(_serviceProvider, icsOut,
                TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --export-batch: プレミアム一括量産（顧客ごとの鑑定PDFをまとめて作成）
        var batchOut = TryGetArgValue(e.Args, "--export-batch");
        if (batchOut is not null)
        {
            // --kinds, --year and --ids are optional text, all parsed in ExportPremiumBatch.
            var ok = ExportPremiumBatch(_serviceProvider, batchOut, TryGetArgValue(e.Args, "--kinds"),
                TryGetArgValue(e.Args, "--year"), TryGetArgValue(e.Args, "--ids"));
            Shutdown(ok ? 0 : 1);
            return;
        }

        // --preview-test: draw result pages to PNG files and exit.
        var previewTestPath = TryGetArgValue(e.Args, "--preview-test");
        if (previewTestPath is not null)
        {
            // The design theme is optional. A null id is recorded as "(default)" in the result
            // JSON.
            PreviewTest(_serviceProvider, previewTestPath, TryGetArgValue(e.Args, "--design-theme"));
            Shutdown(0);
            return;
        }

        // Reached only when no command-line hook matched. It runs before the shell and the window
        // are resolved.
        FortuneKit.Wpf.ModelDownloadDialog.EnsureModel(SeimeiHandanAppPlatform.LocalAi);

        var openScreenArg = TryGetArgValue(e.Args, "--open-screen");
        // ShellViewModel is a singleton, so the screen chosen by --open-screen is set on the same
        // instance that every later resolution returns.
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (openScreenArg is not null)
        {
            // Unknown screen names do not fail: ApplyScreen sends them to the chart workbench.
            ApplyScreen(shell, openScreenArg);
        }

        var window = _serviceProvider.GetRequiredService<MainWindow>();
        window.Show();
        // The background update check starts only after Show and receives the shown window.
        FortuneKit.Wpf.UpdatePrompt.StartBackgroundCheck(window, "seimei-handan-pro");
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the provider also disposes the disposable services it created, including those
        // built by the factory lambdas in ConfigureServices.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Nearly every service is a singleton. Stores, the SQLite connection factory, the
    /// LlamaServerHost, ShellViewModel and MainWindow are therefore shared by every consumer for
    /// the life of the process. Use cases are transient: each resolution gets a new object, but it
    /// still receives those shared singletons. Factory lambdas run on first resolution, not here.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("SeimeiHandanPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The license manager is built from the shared ILicenseService, an inline PEM public key
        // and the token path from SeimeiHandanAppPlatform.
        services.AddSingleton<ILicenseManager>(sp =>
            new LicenseManager(sp.GetRequiredService<ILicenseService>(),
                "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9PEY2gKOo+ke3sn+CPOdoB5mNPtm\nxe13Ts1YAoVRbMPWnmVywId1nSNG2GRZ1MT597MbAip2xDUeXVS3LfJ4SA==\n-----END PUBLIC KEY-----\n",
                SeimeiHandanAppPlatform.LicenseTokenPath));
        services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore());
        // The catalog is built on top of the user rule set store, so rule sets from that store
        // reach every consumer of IRuleSetCatalog through this one singleton pair.
        services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
        services.AddSingleton<ISeimeiCalculationEngine, SeimeiCalculationEngine>();
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(SeimeiHandanAppPlatform.ReportLayoutPath));
        // Registered under the FortuneKit operations interface. The hooks below resolve it as
        // IReadingReportExporter, and the previewer registration reuses this same instance.
        services.AddSingleton<FortuneKit.Application.Operations.IReadingReportExporter>(sp =>
            new SeimeiHandanPdfReportExporter(sp.GetRequiredService<IReportLayoutStore>()));
        services.AddSingleton<SeimeiHandanPro.Application.Operations.ISeimeiLifetimeReportPdfExporter>(sp =>
            new SeimeiLifetimeReportPdfExporter(sp.GetRequiredService<IReportLayoutStore>()));
        services.AddSingleton<FortuneKit.Presentation.Services.IConfirmationDialog, FortuneKit.Wpf.Services.WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // The previewer is not a separate object: this factory resolves the exporter singleton and
        // casts it. The concrete exporter must therefore implement IReadingReportPreviewer, or
        // resolving the previewer throws InvalidCastException. Because both interfaces resolve to
        // one instance, the preview and the PDF share the same layout store.
        services.AddSingleton<FortuneKit.Application.Operations.IReadingReportPreviewer>(sp =>
        {
            return (FortuneKit.Application.Operations.IReadingReportPreviewer)sp.GetRequiredService<FortuneKit.Application.Operations.IReadingReportExporter>();
        });
        services.AddSingleton<INamingBatchPdfExporter, NamingBatchPdfExporter>();
        services.AddSingleton<IRenameComparePdfExporter, RenameComparePdfExporter>();
        services.AddSingleton<IFamilyNamingPdfExporter, FamilyNamingPdfExporter>();
        services.AddSingleton<IDiffReportPdfExporter, DiffReportPdfExporter>();
        services.AddSingleton<IRuleSetComparisonPdfExporter, RuleSetComparisonPdfExporter>();
        services.AddSingleton<IFamilyCompatibilityPdfExporter, FamilyCompatibilityPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpCenterPdfExporter, FollowUpCenterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<INamingDeepDivePdfExporter, NamingDeepDivePdfExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(SeimeiHandanAppPlatform.MailTemplateStorePath));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<ISnsCardImageExporter, SnsCardImageExporter>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(SeimeiHandanAppPlatform.CockpitNotesPath));
        // A single LlamaServerHost backs the text polisher, the chat service and the social post
        // generator. All three therefore use the same host object, and the tests read ModelPath
        // and IsAvailable from it.
        services.AddSingleton(_ => new LlamaServerHost(SeimeiHandanAppPlatform.LocalAi));
        // The polisher gets an offline polisher built with the platform trailer as its fallback.
        // The chat service instead gets a guidance message, and the post generator gets an offline
        // composer.
        services.AddSingleton<FortuneKit.Application.Operations.ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(),
            SeimeiHandanAppPlatform.PolisherSystemPrompt,
            fallback: new OfflineTextPolisher(SeimeiHandanAppPlatform.OfflinePolisherTrailer)));
        services.AddSingleton<FortuneKit.Application.Operations.ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(),
            unavailableMessage: SeimeiHandanAppPlatform.ChatUnavailableGuidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(),
            new OfflineSocialPostComposer()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(
            SeimeiHandanAppPlatform.PractitionerProfilePath, SeimeiHandanBranding.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(SeimeiHandanAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, FortuneKit.Wpf.Services.WpfSaveLocationPicker>();
        // Unlike the factory registrations around it, this passes a ready-made object, so
        // CreateDataOptions runs now during registration. The backup service later reads
        // DatabasePath from this same SqliteDataOptions.
        services.AddSingleton(SeimeiHandanAppPlatform.CreateDataOptions());
        services.AddSingleton<IApplicationBackupService>(provider => new EncryptedBackupService(
            provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
            SeimeiHandanAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetRuleSetsUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<ExecuteReadingUseCase>();
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        // Registering the shell and the window as singletons is what lets the hooks and the GUI
        // work on one view model. Any state a hook puts on the shell stays there for the rest of
        // the process.
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Two argument forms are matched case-insensitively, and the first match wins. "--name X"
    /// returns the next argument exactly as given. "--name=X" returns the text after "=" with
    /// surrounding double quotes trimmed, so --name="A B" gives A B. A key that is the last
    /// argument does not match the first form, and the loop moves on. The next argument is taken
    /// even when it is a flag: "--name --trial" returns "--trial". Null means the key is absent.
    /// </summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (var index = 0; index < args.Length; index++)
        {
            if (args[index].Equals(key, StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length)
            {
                return args[index + 1];
            }

            if (args[index].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                return args[index][(key.Length + 1)..].Trim('"');
            }
        }

        return null;
    }

    /// <summary>
    /// A blank name leaves the shell untouched, so callers that entered a sample name first keep
    /// it. SplitName decides where the surname ends. Readings and gender on the shell are not
    /// changed here, so a supplied name is computed with whatever readings were set before.
    /// </summary>
    private static void ApplyNameToShell(ShellViewModel shell, string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        var (surname, given) = ShellViewModel.SplitName(name.Trim());
        shell.IntakeSurname = surname;
        shell.IntakeGivenName = given;
    }

    /// <summary>
    /// Puts the singleton shell into the state of one screen and renders MainWindow to a PNG. The
    /// steps run in a fixed order: trial state, name, rule set, chart recompute, per-screen
    /// computations that read the chart, navigation, then tab choice on the window. Each later step
    /// depends on the results of the earlier ones.
    /// </summary>
    private static void RenderUi(IServiceProvider provider, string path, string screen, string? name, string? ruleSetId, bool isTrial)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        if (isTrial)
        {
            // Applied before any name or chart work, so the trial state is in force for the
            // recompute that follows.
            shell.ApplyTrialStateForRender();
        }

        ApplyNameToShell(shell, name);
        if (!string.IsNullOrWhiteSpace(ruleSetId))
        {
            // The rule set id is trimmed and set before RecomputeChart, so the chart below is
            // computed under it.
            shell.SelectedRuleSetId = ruleSetId.Trim();
        }

        shell.RecomputeChart();

        // Screen names are compared case-insensitively, and some flags accept two spellings:
        // "goun" and "lifestage" both set wantsLifeStage, and "gokaku-correlation" sets
        // wantsCorrelation.
        var wantsGroup = screen.Equals("group", StringComparison.OrdinalIgnoreCase);
        var wantsTools = screen.Equals("tools", StringComparison.OrdinalIgnoreCase);
        var wantsCompatibility = screen.Equals("compatibility", StringComparison.OrdinalIgnoreCase);
        var wantsDetails = screen.Equals("details", StringComparison.OrdinalIgnoreCase);
        var wantsLifeStage = screen.Equals("lifestage", StringComparison.OrdinalIgnoreCase) || screen.Equals("goun", StringComparison.OrdinalIgnoreCase);
        var wantsCorrelation = screen.Equals("correlation", StringComparison.OrdinalIgnoreCase) || screen.Equals("gokaku-correlation", StringComparison.OrdinalIgnoreCase);
        var wantsNaming = screen.Equals("naming", StringComparison.OrdinalIgnoreCase);
        var wantsBusiness = screen.Equals("business", StringComparison.OrdinalIgnoreCase) || screen.Equals("businessname", StringComparison.OrdinalIgnoreCase);

        // Activation is set before the commands below run, so those commands execute as activated
        // unless --trial was given.
        if (!isTrial)
        {
            shell.IsActivated = true;
        }

        // The naming search fills NamingCandidates from the shell's current naming settings before
        // the naming screen is drawn.
        if (wantsNaming)
        {
            shell.SearchNamingCandidatesCommand.Execute(null);
        }

        if (wantsBusiness)
        {
            shell.ComputeBusinessName();
        }

        // Selects at most the first three group members, or fewer if the list is shorter, before
        // computing group compatibility, so the rendered group tab has results.
        if (wantsGroup)
        {
            foreach (var member in shell.GroupMembers.Take(3))
            {
                member.IsSelected = true;
            }

            shell.ComputeGroupCompatibilityCommand.Execute(null);
        }

        if (wantsCompatibility)
        {
            shell.ComputeOneToOneCompatibility();
        }

        // The tools screen first generates a mail draft and then runs the batch reading, so the
        // practice tab shows both.
        if (wantsTools)
        {
            shell.GenerateMailDraftCommand.Execute(null);
            shell.RunBatchReadingCommand.Execute(null);
        }

        // Sub-screens collapse onto the screen that hosts them. "group" renders on compatibility,
        // "tools" on practice, and lifestage, details or correlation on chart. Any other name goes
        // to ApplyScreen unchanged. For example, --screen goun resolves to "chart" and later
        // selects chart tab 1.
        var resolvedScreen = wantsGroup
            ? "compatibility"
            : wantsTools
                ? "practice"
                : wantsLifeStage || wantsDetails || wantsCorrelation
                    ? "chart"
                    : screen;
        // Every resolved screen except the two activation names ends up activated here, trial or
        // not. Only the activation screens keep the state set above, so they can be rendered
        // unactivated.
        if (resolvedScreen.ToLowerInvariant() is not ("activation" or "manual-activation"))
        {
            shell.IsActivated = true;
        }

        ApplyScreen(shell, resolvedScreen);

        var window = provider.GetRequiredService<MainWindow>();
        // Chart tab by flag: details 2, lifestage 1, correlation 3, otherwise 0. A single screen
        // name sets at most one of these flags. The practice and compatibility tabs get index 1
        // only for tools and group respectively.
        window.RequestChartTab(
            wantsDetails ? 2 :
            wantsLifeStage ? 1 :
            wantsCorrelation ? 3 :
            0);
        window.RequestPracticeTab(wantsTools ? 1 : 0);
        window.RequestCompatibilityTab(wantsGroup ? 1 : 0);
        // The height is read from the process command line rather than from the StartupEventArgs,
        // using the same parser. A missing or non-numeric value renders at 920.
        var renderHeight = double.TryParse(TryGetArgValue(Environment.GetCommandLineArgs(), "--render-height"), out var parsedRenderHeight)
            ? parsedRenderHeight
            : 920d;
        window.RenderToPng(path, renderHeight);
    }

    /// <summary>
    /// Renders the standard report for a fixed sample person into PNG page images through the
    /// previewer. It uses the same request record as the PDF export, then writes a small JSON
    /// summary with the page count and theme.
    /// </summary>
    private static void PreviewTest(IServiceProvider provider, string outputDirectory, string? designThemeId)
    {
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();
        // A null LastChart after RecomputeChart ends the hook with an exception instead of
        // rendering a report with no chart.
        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for preview test.");

        var previewer = provider.GetRequiredService<IReadingReportPreviewer>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();
        // Chart SVGs need the presenter. Without one the request carries null and pages are drawn
        // without chart images.
        var svgs = shell.Presenter is null ? null : ChartSvgBuilder.Build(shell.Presenter);
        var generator = provider.GetRequiredService<IProfessionalReadingTextGenerator>();
        var readingText = generator.Generate(chart, "総合");

        var request = new ReportExportRequest(
            CustomerName: "佐藤 太郎",
            Theme: "総合",
            RuleSetName: shell.SelectedRuleSetName,
            ReadingText: readingText,
            Lines: ShellViewModel.BuildReportLines(chart),
            OutputDirectory: fullDirectory,
            Profile: profile,
            ChartSvgs: svgs,
            DesignThemeId: designThemeId);

        // The async render is waited on synchronously. It yields one byte array per page.
        var pages = previewer.RenderPagesAsync(request).GetAwaiter().GetResult();
        for (var i = 0; i < pages.Count; i++)
        {
            // Two-digit numbers keep the files in page order: page 1 becomes preview-page01.png
            // and page 12 becomes preview-page12.png. A hundredth page would get three digits.
            File.WriteAllBytes(Path.Combine(fullDirectory, $"preview-page{i + 1:00}.png"), pages[i]);
        }

        File.WriteAllText(Path.Combine(fullDirectory, "preview-result.json"),
            JsonSerializer.Serialize(new { Pages = pages.Count, Theme = designThemeId ?? "(default)" },
                new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Exports one sample reading PDF of the kind given by --pdf-kind, then writes the exporter's
    /// result as JSON named after that kind. The business kind is handed to ExportSampleBusinessPdf
    /// before any personal intake happens. The compatibility kind builds a two-person request. All
    /// other kinds share the standard request and differ only in their chart images.
    /// </summary>
    private static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string? kindText, bool isTrial = false, string? designThemeId = null)
    {
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        // Text is trimmed and lowercased before matching, so English and Japanese aliases both
        // work. Missing or unknown text, including "standard", falls to Standard. For example, "
        // Digest " becomes "digest" and maps to Summary.
        var kind = (kindText ?? "").Trim().ToLowerInvariant() switch
        {
            "summary" or "digest" or "要約" or "要約版" => ReportExportKind.Summary,
            "naming" or "命名サポート" or "命名" => ReportExportKind.NamingSupport,
            "相性" or "compatibility" => ReportExportKind.Compatibility,
            "company" or "事業運" or "会社名" or "business" => ReportExportKind.BusinessName,
            _ => ReportExportKind.Standard
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        if (kind == ReportExportKind.BusinessName)
        {
            // The early return means the business sample never touches the intake fields set
            // below.
            ExportSampleBusinessPdf(provider, fullDirectory, isTrial, designThemeId);
            return;
        }

        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();

        IReadingReportExporter exporter = provider.GetRequiredService<IReadingReportExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        ReportExportResultDto result;
        if (kind == ReportExportKind.Compatibility)
        {
            // Computed from the shell's state after the sample intake. A null LastCompatibility
            // ends the hook with an exception.
            shell.ComputeOneToOneCompatibility();
            var compat = shell.LastCompatibility ?? throw new InvalidOperationException("Compatibility calculation failed for sample PDF.");
            var compatText = provider.GetRequiredService<ICompatibilityReadingTextGenerator>().Generate(compat.A, compat.B, compat);
            var compatLines = ShellViewModel.BuildCompatibilityReportLines(compat.A, compat.B, compat);
            // A single SVG built from the seven rows of BuildSampleScoreRows and the two display
            // names.
            string?[] compatSvgs = [ChartSvgBuilder.CompatibilitySvg(compat.A.DisplayName, compat.B.DisplayName, BuildSampleScoreRows(compat))];
            var compatRequest = new ReportExportRequest(
                CustomerName: $"{compat.A.DisplayName}様＆{compat.B.DisplayName}様",
                Theme: "相性鑑定",
                RuleSetName: shell.SelectedRuleSetName,
                ReadingText: compatText,
                Lines: compatLines,
                OutputDirectory: fullDirectory,
                Kind: ReportExportKind.Compatibility,
                Profile: profile,
                ChartSvgs: compatSvgs,
                IsTrial: isTrial,
                DesignThemeId: designThemeId);
            result = exporter.ExportAsync(compatRequest).GetAwaiter().GetResult();
        }
        else
        {
            var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for sample PDF.");
            IReadOnlyList<string?>? sampleSvgs;
            // For the naming kind, the chart images are replaced by one naming SVG. It is built
            // from the candidates that the shell's search command finds for the sample surname, so
            // the command must run before NamingCandidates is read.
            if (kind == ReportExportKind.NamingSupport)
            {
                shell.NamingSurname = "佐藤";
                shell.SearchNamingCandidatesCommand.Execute(null);
                sampleSvgs = [ChartSvgBuilder.NamingSvg("佐藤", shell.NamingCandidates.ToList())];
            }
            else
            {
                // The summary and standard kinds use the presenter's chart SVGs, or null when
                // there is no presenter.
                sampleSvgs = shell.Presenter is null ? null : ChartSvgBuilder.Build(shell.Presenter);
            }

            var generator = provider.GetRequiredService<IProfessionalReadingTextGenerator>();
            var readingText = generator.Generate(chart, "総合");
            var request = new ReportExportRequest(
                CustomerName: "佐藤 太郎",
                Theme: "総合",
                RuleSetName: shell.SelectedRuleSetName,
                ReadingText: readingText,
                Lines: ShellViewModel.BuildReportLines(chart),
                OutputDirectory: fullDirectory,
                Kind: kind,
                Profile: profile,
                ChartSvgs: sampleSvgs,
                IsTrial: isTrial,
                DesignThemeId: designThemeId);
            result = exporter.ExportAsync(request).GetAwaiter().GetResult();
        }

        // BusinessName never reaches this switch because of the early return, and Standard shares
        // the default file name.
        var resultFile = kind switch
        {
            ReportExportKind.Summary => "sample-summary-pdf-result.json",
            ReportExportKind.NamingSupport => "sample-naming-pdf-result.json",
            ReportExportKind.Compatibility => "sample-compatibility-pdf-result.json",
            _ => "sample-standard-pdf-result.json"
        };
        File.WriteAllText(Path.Combine(fullDirectory, resultFile),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>生涯レポートをサンプルPDFに書き出す非公開フック。</summary>
    private static bool ExportLifetimeSamplePdf(IServiceProvider provider, string outputDirectory, string? name, bool isTrial, string? designThemeId)
    {
        // Exports the lifetime report for the sample person, who can be renamed with --name.
        // Returns false when the exporter reports no output path, which the caller turns into exit
        // code 1. The result JSON is written before that check, so it exists even after a failure.
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        // Runs after the sample intake, so --name replaces only the surname and given name. The
        // sample readings and gender stay as set.
        ApplyNameToShell(shell, name);
        shell.RecomputeChart();

        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for lifetime sample PDF.");

        var exporter = provider.GetRequiredService<SeimeiHandanPro.Application.Operations.ISeimeiLifetimeReportPdfExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        // 図版（五格図・五格の相関）
        string?[]? svgs = shell.Presenter is null
            ? null
            : [ChartSvgBuilder.FiveGridSvg(shell.Presenter), ChartSvgBuilder.GokakuCorrelationSvg(shell.Presenter)];

        // 名づけ参考の上位候補
        var namingCandidates = shell.ComputeLifetimeNamingCandidates(chart);

        // Summary lines are joined in a fixed order: lifetime lines, then premium deep-dive lines,
        // then the grid guide lines. The naming candidates come from the shell for the same chart.
        var result = exporter.Export(new SeimeiHandanPro.Application.Operations.SeimeiLifetimeReportPdfRequest(
            Chart: chart,
            RuleSetName: shell.SelectedRuleSetName,
            OutputDirectory: fullDirectory,
            SummaryLines:
            [
                .. ShellViewModel.BuildLifetimeReportLines(chart),
                .. ShellViewModel.BuildLifetimePremiumDeepDiveLines(chart),
                .. ShellViewModel.BuildGokakuGuideLines(chart)
            ],
            NamingCandidates: namingCandidates,
            ChartSvgs: svgs,
            Profile: profile,
            IsTrial: isTrial,
            DesignThemeId: designThemeId));

        File.WriteAllText(Path.Combine(fullDirectory, "sample-lifetime-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);

        // An empty or null OutputPath is the failure signal. The exporter's message goes to
        // standard error.
        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Analyses a fixed sample business name under the rule set currently selected on the shell,
    /// not the fixed id the premium exports use. It exports the result as a BusinessName report
    /// without chart images.
    /// </summary>
    private static void ExportSampleBusinessPdf(IServiceProvider provider, string fullDirectory, bool isTrial, string? designThemeId = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var exporter = provider.GetRequiredService<IReadingReportExporter>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var descriptor = catalog.GetRequired(shell.SelectedRuleSetId);
        var business = BusinessNameAnalyzer.Analyze("山田商店", descriptor.Profile);

        var result = exporter.ExportAsync(new ReportExportRequest(
            CustomerName: business.Input,
            Theme: "事業運",
            RuleSetName: shell.SelectedRuleSetName,
            ReadingText: ShellViewModel.BuildBusinessReadingText(business),
            Lines: ShellViewModel.BuildBusinessReportLines(business),
            OutputDirectory: fullDirectory,
            Kind: ReportExportKind.BusinessName,
            Profile: profile,
            IsTrial: isTrial,
            DesignThemeId: designThemeId)).GetAwaiter().GetResult();

        File.WriteAllText(Path.Combine(fullDirectory, "sample-business-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Seven rows in a fixed order. Only the overall row carries the fortune text; the other rows
    /// pass empty strings for both text columns.
    /// </summary>
    private static IReadOnlyList<CompatibilityScoreRow> BuildSampleScoreRows(SeimeiHandanPro.Core.Domain.SeimeiCompatibilityResult c) =>
    [
        new("人格", c.PersonScore, "", ""),
        new("総格", c.TotalScore, "", ""),
        new("天格", c.HeavenScore, "", ""),
        new("地格", c.EarthScore, "", ""),
        new("外格", c.OuterScore, "", ""),
        new("三才", c.SansaiScore, "", ""),
        new("総合", c.Score, c.Fortune.ToString(), ""),
    ];

    /// <summary>
    /// Lowercases the name and maps it, together with its aliases, to an AppScreen. Unknown or
    /// misspelt names select the chart workbench instead of raising. For example, "Live" becomes
    /// "live" and selects LiveCockpit. "details" maps to ChartDetails here, although RenderUi turns
    /// it into "chart" plus a tab index before calling this.
    /// </summary>
    private static void ApplyScreen(ShellViewModel shell, string screen)
    {
        var normalized = screen.ToLowerInvariant();
        shell.SelectedScreen = normalized switch
        {
            "diagnostics" or "first-run" => AppScreen.FirstRunDiagnostics,
            "activation" or "manual-activation" => AppScreen.ManualActivation,
            "dashboard" => AppScreen.Dashboard,
            "customers" or "customer" => AppScreen.CustomerManagement,
            "intake" => AppScreen.IntakeExecution,
            "workbench" or "gokaku" or "chart" => AppScreen.ChartWorkbench,
            "details" => AppScreen.ChartDetails,
            "sansai" or "inyou" or "fortune" => AppScreen.SansaiInYou,
            "naming" => AppScreen.Naming,
            "business" or "company" or "businessname" => AppScreen.BusinessName,
            "dictionary" or "kikkyo81" or "suuri" => AppScreen.Kikkyo81Dictionary,
            "learning" or "learn" or "study" or "explain" => AppScreen.Learning,
            "comparison" or "ruleset" => AppScreen.RuleSetComparison,
            "compatibility" => AppScreen.Compatibility,
            "editor" or "reading-editor" => AppScreen.ReadingTextEditor,
            "pdf" => AppScreen.PdfReport,
            "ruleset-settings" => AppScreen.RuleSetSettings,
            "master-data" or "master" => AppScreen.MasterDataManagement,
            "practice" or "tools" or "appointments" => AppScreen.Practice,
            "assistant" or "ai-assistant" or "ai" or "chat" => AppScreen.AiAssistant,
            "social-post" or "social" or "sns" => AppScreen.SocialPost,
            "settings" => AppScreen.Settings,
            "studio" or "layout" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" => AppScreen.LibraryViewer,
            "cockpit" or "live-cockpit" or "live" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "presentation-mode" or "present" or "presentation" => AppScreen.PresentationMode,
            _ => AppScreen.ChartWorkbench
        };
    }

    /// <summary>
    /// Premium-gated export of given-name candidates for one surname. The search settings are
    /// fixed: two given characters, 1 to 20 strokes each, RequireSansaiKichi on and at most 30
    /// results. The rule set is always SEIMEI_KUMAZAKI, whatever the shell has selected.
    /// </summary>
    private static bool ExportNamingBatchPdf(IServiceProvider provider, string outputDirectory, string? surnameText)
    {
        // On a non-premium edition the gate prints its message, and the hook returns false before
        // any folder is created.
        if (!EnsurePremiumForCli("命名候補一括レポートPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var surname = string.IsNullOrWhiteSpace(surnameText) ? "佐藤" : surnameText.Trim();

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        // A surname-only profile with empty given name and readings. SuggestGivenNames supplies
        // the given part of each candidate.
        var namePartial = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: "",
            SurnameReading: "", GivenReading: "");

        var namingReq = new SeimeiHandanPro.Core.Domain.NamingRequest(
            GivenCharCount: 2,
            MinStrokePerChar: 1, MaxStrokePerChar: 20,
            RequireSansaiKichi: true,
            AvoidNumbers: null,
            MaxResults: 30);

        var candidates = engine.SuggestGivenNames(namePartial, descriptor.Profile, namingReq);

        var exporter = provider.GetRequiredService<INamingBatchPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var batchResult = exporter.Export(new NamingBatchPdfRequest(
            Surname: surname,
            GivenCharCount: namingReq.GivenCharCount,
            Candidates: candidates,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "naming-batch-pdf-result.json"),
            JsonSerializer.Serialize(batchResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        // Same failure rule as the other exports: no output path means the message goes to
        // standard error and false is returned.
        if (string.IsNullOrEmpty(batchResult.OutputPath))
        {
            Console.Error.WriteLine(batchResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares two full names under SEIMEI_KUMAZAKI. Both --name and --candidate are required. The
    /// check runs after the output folder is created, so a missing argument still leaves that
    /// folder behind.
    /// </summary>
    private static bool ExportRenameComparePdf(IServiceProvider provider, string outputDirectory,
        string? nameText, string? candidateText)
    {
        if (!EnsurePremiumForCli("改名比較レポートPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        if (string.IsNullOrWhiteSpace(nameText) || string.IsNullOrWhiteSpace(candidateText))
        {
            Console.Error.WriteLine("改名比較レポートPDFには --name と --candidate の両方が必要です（例: --name \"佐藤 太郎\" --candidate \"佐藤 大輝\"）。");
            return false;
        }

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        // Both charts are built without readings, so any part of the calculation that uses
        // readings sees empty strings for both names.
        var current = BuildChartFromFullName(engine, descriptor.Profile, nameText);
        var candidate = BuildChartFromFullName(engine, descriptor.Profile, candidateText);

        // The current chart goes first and the candidate second, which fixes the direction of the
        // diff.
        var diff = NameDiffBuilder.Build(current, candidate);

        var exporter = provider.GetRequiredService<IRenameComparePdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var renameResult = exporter.Export(new RenameComparePdfRequest(
            Diff: diff,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "rename-compare-pdf-result.json"),
            JsonSerializer.Serialize(renameResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(renameResult.OutputPath))
        {
            Console.Error.WriteLine(renameResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>フルネームから読みなしでチャートを作る。</summary>
    private static SeimeiHandanPro.Core.Domain.SeimeiChart BuildChartFromFullName(
        ISeimeiCalculationEngine engine, SeimeiHandanPro.Core.Domain.CalculationProfile calc, string fullName)
    {
        // SplitName decides where the surname ends. Readings are empty strings, and no birth date
        // or gender is set.
        var (surname, given) = ShellViewModel.SplitName(fullName);
        var profile = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: given,
            SurnameReading: "", GivenReading: "");
        return engine.Calculate(profile, calc);
    }

    /// <summary>
    /// Builds a family harmony report. Up to a capped number of stored customers become members,
    /// given-name candidates are suggested for one surname, and FamilyNamingHarmonyBuilder rates
    /// each candidate against those members.
    /// </summary>
    private static bool ExportFamilyNamingPdf(IServiceProvider provider, string outputDirectory,
        string? surnameText, string? countText)
    {
        if (!EnsurePremiumForCli("家族名づけ調和レポートPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        // The member cap defaults to 6 and is clamped to 2..8: "--family-count 1" gives 2, "12"
        // gives 8 and "abc" gives 6. The search fetches at most 100 customers, and Take keeps the
        // first ones in search order.
        int cap = int.TryParse(countText, out var parsedCount) ? Math.Clamp(parsedCount, 2, 8) : 6;

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        // Every hook that reads customers initializes the customer store before searching it.
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var allCustomers = search.ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult();
        var limited = allCustomers.Take(cap).ToList();

        // Fewer than two customers is rejected, and the message states how many were found.
        if (limited.Count < 2)
        {
            Console.Error.WriteLine(
                $"家族名づけ調和レポートPDFには顧客が最低{2}名必要です（登録済みの顧客は現在{limited.Count}名です）。");
            return false;
        }

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        var members = limited.Select(c =>
        {
            var (s, g) = ShellViewModel.SplitName(c.DisplayName);
            var (sr, gr) = ShellViewModel.SplitName(c.Kana);
            // A default DateOnly birth date is treated as unknown and passed as null.
            var profile = new SeimeiHandanPro.Core.Domain.NameProfile(Surname: s, GivenName: g, SurnameReading: sr, GivenReading: gr,
                BirthDate: c.BirthDate == default ? null : c.BirthDate, Gender: c.Gender);
            var chart = engine.Calculate(profile, descriptor.Profile);
            return new FamilyNamingMember(c.DisplayName, chart);
        }).ToList();

        // Without --surname, the surname is taken from the first member's display name.
        var surname = string.IsNullOrWhiteSpace(surnameText)
            ? ShellViewModel.SplitName(members[0].Chart.DisplayName).Surname
            : surnameText.Trim();

        var partialProfile = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: "", SurnameReading: "", GivenReading: "");

        // Same fixed settings as the naming batch, except that at most 20 candidates are
        // requested.
        var namingReq = new SeimeiHandanPro.Core.Domain.NamingRequest(
            GivenCharCount: 2, MinStrokePerChar: 1, MaxStrokePerChar: 20,
            RequireSansaiKichi: true, AvoidNumbers: null, MaxResults: 20);

        var rawCandidates = engine.SuggestGivenNames(partialProfile, descriptor.Profile, namingReq);

        var candidates = FamilyNamingHarmonyBuilder.Build(engine, partialProfile, descriptor.Profile, rawCandidates, members);

        var exporter = provider.GetRequiredService<IFamilyNamingPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var result = exporter.Export(new FamilyNamingPdfRequest(
            Surname: surname,
            Members: members,
            Rows: candidates,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "family-naming-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Premium-gated diff report for the first customer returned by the search. The customer's
    /// current name is compared with the top suggested candidate, turned into a placeholder chart.
    /// Returns false when no customer exists or no candidate is found.
    /// </summary>
    private static bool ExportDiffReportPdf(IServiceProvider provider, string outputDirectory,
        string? fromText)
    {
        if (!EnsurePremiumForCli("リピーター差分レポートPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        // Limit 1, offset 0: only the first customer in search order is ever used.
        var firstCustomer = search.ExecuteAsync(new CustomerSearchQuery("", 1, 0)).GetAwaiter().GetResult();
        if (firstCustomer.Count == 0)
        {
            Console.Error.WriteLine(
                "リピーター差分レポートPDFを作成できる顧客がいません（先に顧客を登録してください）。");
            return false;
        }

        var customer = firstCustomer[0];
        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        var (surname, given) = ShellViewModel.SplitName(customer.DisplayName);
        var (surnameRead, givenRead) = ShellViewModel.SplitName(customer.Kana);
        var currentProfile = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: given,
            SurnameReading: surnameRead, GivenReading: givenRead,
            BirthDate: customer.BirthDate == default ? null : customer.BirthDate,
            Gender: customer.Gender);

        var current = engine.Calculate(currentProfile, descriptor.Profile);

        var partialProfile = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: "",
            SurnameReading: "", GivenReading: "");

        // The candidate keeps the current given name's character count, clamped to 1..3. A
        // four-character given name asks for three characters, and an empty one asks for one. Only
        // five candidates are requested, and only the first is used.
        var namingReq = new SeimeiHandanPro.Core.Domain.NamingRequest(
            GivenCharCount: Math.Clamp(current.GivenCharacters.Count, 1, 3),
            MinStrokePerChar: 1, MaxStrokePerChar: 20,
            RequireSansaiKichi: true,
            AvoidNumbers: null,
            MaxResults: 5);

        var candidates = engine.SuggestGivenNames(partialProfile, descriptor.Profile, namingReq);

        if (candidates.Count == 0)
        {
            Console.Error.WriteLine(
                "提案候補が見つからなかったため、リピーター差分レポートPDFを作成できません（画数範囲を広げてください）。");
            return false;
        }

        var topCandidate = candidates[0];
        var givenStrokesText = string.Join("-", topCandidate.GivenStrokes);
        // The label includes the candidate's given-name stroke counts joined by hyphens. Strokes 5
        // and 12 appear as 5-12 inside the label.
        var candidateChart = Core.Services.NamingCandidateAdapter.ToPlaceholderChart(
            partialProfile, descriptor.Profile, topCandidate,
            candidateLabel: "提案候補1位（名" + givenStrokesText + "画）",
            masterVersion: "seimei-master-2026-06-17");

        var diff = NameDiffBuilder.Build(current, candidateChart);

        // Parsed with the invariant culture and no styles. Empty or unparsable text falls back to
        // today's local date.
        var asOfDate = DateOnly.TryParse(fromText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var parsedDate)
            ? parsedDate
            : DateOnly.FromDateTime(DateTime.Now);

        var exporter = provider.GetRequiredService<IDiffReportPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        // HasSavedHistory is passed as false, and the customer's display name becomes the report's
        // customer name.
        var result = exporter.Export(new DiffReportPdfRequest(
            CustomerName: customer.DisplayName,
            Diff: diff,
            ReferenceDate: asOfDate,
            HasSavedHistory: false,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "diff-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shared premium gate for the command-line exports. It returns true on premium editions.
    /// Otherwise it writes the feature label and a premium-only notice to standard error and
    /// returns false, and each caller then returns false as well.
    /// </summary>
    private static bool EnsurePremiumForCli(string featureLabel)
    {
        if (AppEdition.IsPremium)
        {
            return true;
        }

        Console.Error.WriteLine($"{featureLabel}はプロプレミアム版限定の機能です。");
        return false;
    }

    /// <summary>
    /// Computes one name under every rule set in the catalog and exports a table with one row per
    /// rule set. Each row holds the five grid stroke counts, the overall fortune and a memo
    /// describing that rule set's calculation profile.
    /// </summary>
    private static bool ExportRuleSetComparisonPdf(IServiceProvider provider, string outputDirectory, string? nameText)
    {
        if (!EnsurePremiumForCli("流派比較PDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        ApplyNameToShell(shell, nameText);
        shell.RecomputeChart();

        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for ruleset comparison PDF.");
        var baseProfile = chart.Input;

        var executeUseCase = provider.GetRequiredService<ExecuteReadingUseCase>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();

        // The base request uses the shell's selected rule set and the general theme. The loop
        // below changes only RuleSetId with a with-expression, so every other field is the same
        // for all rule sets.
        var baseRequest = new ReadingRequest(
            baseProfile.Surname,
            baseProfile.GivenName,
            baseProfile.SurnameReading,
            baseProfile.GivenReading,
            shell.SelectedRuleSetId,
            "総合",
            baseProfile.BirthDate,
            baseProfile.Gender,
            baseProfile.StrokeOverrides);

        var entries = new List<RuleSetComparisonPdfEntry>();
        foreach (var descriptor in catalog.GetAll())
        {
            // An exception from one rule set drops only that row. If every rule set fails, entries
            // stays empty and the exporter still runs.
            try
            {
                var reading = executeUseCase.ComputeChart(baseRequest with { RuleSetId = descriptor.RuleSetId });
                entries.Add(new RuleSetComparisonPdfEntry(
                    descriptor.RuleSetId,
                    descriptor.DisplayName,
                    reading.Grids.Heaven.Strokes,
                    reading.Grids.Person.Strokes,
                    reading.Grids.Earth.Strokes,
                    reading.Grids.Outer.Strokes,
                    reading.Grids.Total.Strokes,
                    reading.OverallFortune.ToString(),
                    BuildRuleSetDiffMemo(descriptor.Profile)));
            }
            catch
            {
                // 計算できない流派はスキップして比較表を組む
            }
        }

        var exporter = provider.GetRequiredService<IRuleSetComparisonPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var result = exporter.Export(new RuleSetComparisonPdfRequest(
            CustomerName: chart.DisplayName,
            Entries: entries,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "ruleset-comparison-pdf-result.json"),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a short memo from a calculation profile. Glyph style and radical stroke mode always
    /// add one part each. Reisu adds a part only when Disabled, and Gaikaku only when HeadPlusTail.
    /// Parts are joined with a middle dot, so a profile with any glyph style other than Kyujitai,
    /// normal radicals and neither optional case yields exactly two parts.
    /// </summary>
    private static string BuildRuleSetDiffMemo(SeimeiHandanPro.Core.Domain.CalculationProfile p)
    {
        var parts = new List<string>();
        parts.Add(p.GlyphStyle == SeimeiHandanPro.Core.Domain.GlyphStyleMode.Kyujitai ? "旧字体" : "新字体");
        parts.Add(p.RadicalStroke == SeimeiHandanPro.Core.Domain.RadicalStrokeMode.KangxiIndependent ? "部首独立" : "部首通常");
        if (p.Reisu == SeimeiHandanPro.Core.Domain.ReisuMode.Disabled)
        {
            parts.Add("霊数なし");
        }

        if (p.Gaikaku == SeimeiHandanPro.Core.Domain.GaikakuMode.HeadPlusTail)
        {
            parts.Add("外格=姓頭+名尾");
        }

        return string.Join("・", parts);
    }

    /// <summary>
    /// Maps a score to one of five labels with lower bounds 80, 65, 50 and 35. For example, 79
    /// falls in the 65 band and 34 in the last band. Scores above 100 or below 0 still map, to the
    /// top and bottom bands.
    /// </summary>
    private static string GradeOfScore(int score)
    {
        return score switch
        {
            >= 80 => "非常に良い",
            >= 65 => "良い",
            >= 50 => "普通",
            >= 35 => "やや注意",
            _ => "要配慮"
        };
    }

    /// <summary>
    /// Premium-gated compatibility matrix for up to six stored customers. Each member gets a chart
    /// under SEIMEI_KUMAZAKI, and every unordered pair is analysed once and graded.
    /// </summary>
    private static bool ExportFamilyCompatibilityPdf(IServiceProvider provider, string outputDirectory,
        string? countText)
    {
        if (!EnsurePremiumForCli("家族相性マトリクスPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        const int minCount = 2;
        // The cap defaults to 6 and is clamped to 2..6, so "--family-count 10" still gives 6
        // members at most.
        int cap = int.TryParse(countText, out var parsedCount) ? Math.Clamp(parsedCount, minCount, 6) : 6;

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var allCustomers = search.ExecuteAsync(new CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult();
        var limited = allCustomers.Take(cap).ToList();

        if (limited.Count < minCount)
        {
            Console.Error.WriteLine(
                $"家族相性マトリクスPDFには顧客が最低{minCount}名必要です（登録済みの顧客は現在{limited.Count}名です）。");
            return false;
        }

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        var members = limited.Select(c =>
        {
            var (s, g) = ShellViewModel.SplitName(c.DisplayName);
            var (sr, gr) = ShellViewModel.SplitName(c.Kana);
            var profile = new SeimeiHandanPro.Core.Domain.NameProfile(
                Surname: s, GivenName: g, SurnameReading: sr, GivenReading: gr,
                BirthDate: c.BirthDate == default ? null : c.BirthDate,
                Gender: c.Gender);
            var chart = engine.Calculate(profile, descriptor.Profile);
            return new FamilyCompatibilityMember(c.DisplayName, chart);
        }).ToList();

        var pairs = new List<FamilyCompatibilityPair>();
        // j starts at i + 1, so each pair appears once and no member is paired with itself. n
        // members give n(n-1)/2 pairs: 3 give 3 and 6 give 15.
        for (int i = 0; i < members.Count; i++)
        {
            for (int j = i + 1; j < members.Count; j++)
            {
                var result = engine.Analyze(members[i].Chart, members[j].Chart);
                // The grade label comes from GradeOfScore applied to the analysis score, next to
                // the full analysis result.
                pairs.Add(new FamilyCompatibilityPair(
                    members[i].DisplayName, members[j].DisplayName,
                    result, GradeOfScore(result.Score)));
            }
        }

        var exporter = provider.GetRequiredService<IFamilyCompatibilityPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var pdfResult = exporter.Export(new FamilyCompatibilityPdfRequest(
            FamilyName: "ご家族",
            Members: members,
            Pairs: pairs,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "family-compatibility-pdf-result.json"),
            JsonSerializer.Serialize(pdfResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(pdfResult.OutputPath))
        {
            Console.Error.WriteLine(pdfResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Premium-gated mail reading pack for the sample person. A reading is generated for the
    /// category resolved from --theme, and MailDraftBuilder fits it to a target length. The mail
    /// templates are filled with the customer name and category label, then a PDF and a JSON record
    /// are written.
    /// </summary>
    private static bool ExportMailDraft(IServiceProvider provider, string outputDirectory,
        string? charsText, string? themeText)
    {
        if (!EnsurePremiumForCli("メール鑑定パック"))
        {
            return false;
        }

        // The target length defaults to 1600 and is clamped to 200..6000: "--chars 100" gives 200
        // and "--chars 9000" gives 6000.
        int targetChars = int.TryParse(charsText, out var parsedChars) ? Math.Clamp(parsedChars, 200, 6000) : 1600;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();

        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for mail draft.");
        var baseProfile = chart.Input;

        var executeUseCase = provider.GetRequiredService<ExecuteReadingUseCase>();
        // Accepts loose text, including null. The resolved category supplies the reading theme,
        // the id passed to the builder and the label.
        var category = MailDraftBuilder.ResolveCategoryFromLoose(themeText);
        var reading = executeUseCase.Execute(new ReadingRequest(
            baseProfile.Surname,
            baseProfile.GivenName,
            baseProfile.SurnameReading,
            baseProfile.GivenReading,
            shell.SelectedRuleSetId,
            category.ReadingTheme,
            baseProfile.BirthDate,
            baseProfile.Gender,
            baseProfile.StrokeOverrides));

        var result = MailDraftBuilder.Build(reading.ReadingText, category.Id, targetChars);

        var templateStore = provider.GetRequiredService<IMailTemplateStore>();
        var templates = templateStore.Load();

        var customerName = chart.DisplayName;
        // Replaces both placeholders with ordinal matching, so they must appear with exactly that
        // spelling and case. A null template becomes an empty string.
        string Fill(string v) => (v ?? "")
            .Replace("{customerName}", customerName, StringComparison.Ordinal)
            .Replace("{category}", category.Label, StringComparison.Ordinal);

        var pdfExporter = provider.GetRequiredService<IMailReadingPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var pdfResult = pdfExporter.Export(new MailReadingPdfRequest(
            CustomerName: customerName,
            CategoryLabel: category.Label,
            TargetChars: targetChars,
            DraftBody: result.Text,
            Greeting: Fill(templates.Greeting),
            Closing: Fill(templates.Closing),
            Disclaimer: Fill(templates.Disclaimer),
            OutputDirectory: fullDirectory,
            Profile: profile));

        // Both bounds are inclusive. A count equal to LowerBound or UpperBound counts as within
        // bounds.
        var withinBounds = result.CharCount >= result.LowerBound && result.CharCount <= result.UpperBound;

        var draftResult = new
        {
            CategoryId = category.Id,
            CategoryLabel = category.Label,
            TargetChars = result.TargetChars,
            CharCount = result.CharCount,
            LowerBound = result.LowerBound,
            UpperBound = result.UpperBound,
            WithinBounds = withinBounds,
            UsedHeadingCount = result.UsedHeadings.Count,
            UsedHeadings = result.UsedHeadings,
            DraftText = result.Text,
            PdfOutputPath = pdfResult.OutputPath,
            PdfPageCount = pdfResult.PageCount,
            PdfMessage = pdfResult.Message,
        };

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "mail-draft-result.json"),
            JsonSerializer.Serialize(draftResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(pdfResult.OutputPath))
        {
            Console.Error.WriteLine(pdfResult.Message);
            return false;
        }

        return true;
    }

    private static bool ExportLecturerKitPdf(IServiceProvider provider, string outputDirectory,
        string? levelText, string? nameText)
    {
        if (!EnsurePremiumForCli("講師キットPDF")) return false;
        // Only the intermediate aliases select Intermediate. Anything else, including missing
        // text, gives Beginner.
        var level = (levelText ?? "").Trim().ToLowerInvariant() switch
        {
            "intermediate" or "中級" => LecturerKitLevel.Intermediate,
            _ => LecturerKitLevel.Beginner
        };

        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        ApplyNameToShell(shell, nameText);
        shell.RecomputeChart();
        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for lecturer kit PDF.");

        var steps = SeimeiHandanPro.Application.Learning.LecturerKitContentBuilder.BuildSteps(chart, level);
        var quiz = SeimeiHandanPro.Application.Learning.LecturerKitContentBuilder.BuildQuiz(chart, level);

        // Beginners get the first five FAQ entries and intermediates get the full list, each
        // converted to question-and-answer records.
        var faqs = (level == LecturerKitLevel.Intermediate
            ? SeimeiHandanPro.Presentation.ViewModels.MasterCatalog.LearningFaq
            : SeimeiHandanPro.Presentation.ViewModels.MasterCatalog.LearningFaq.Take(5).ToList())
            .Select(f => new LecturerKitFaqDto(f.Question, f.Answer)).ToList();

        var exporter = provider.GetRequiredService<ILecturerKitPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var pdfResult = exporter.Export(new LecturerKitPdfRequest(
            MaterialLabel: "姓名判断 講師キット",
            SampleName: chart.DisplayName,
            Level: level,
            Steps: steps,
            Faq: faqs,
            Quiz: quiz,
            OutputDirectory: fullDirectory,
            Profile: profile));

        // MaskedStepCount counts the steps the builder flagged as IsMasked for this level.
        var kitResult = new
        {
            Level = level.ToString(),
            StepCount = steps.Count,
            MaskedStepCount = steps.Count(s => s.IsMasked),
            QuizCount = quiz.Count,
            FaqCount = faqs.Count,
            PdfOutputPath = pdfResult.OutputPath,
            PdfPageCount = pdfResult.PageCount,
            PdfMessage = pdfResult.Message,
        };

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "lecturer-kit-pdf-result.json"),
            JsonSerializer.Serialize(kitResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(pdfResult.OutputPath))
        {
            Console.Error.WriteLine(pdfResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Premium-gated follow-up center. Customers with a birth date are checked for events between
    /// today and a number of months ahead. Each customer with at least one event becomes a letter
    /// with a status line and filled greetings. A dashboard JSON, the PDF and a second JSON with
    /// the exporter result are written.
    /// </summary>
    private static bool ExportFollowUpPdf(IServiceProvider provider, string outputDirectory,
        string? monthsText)
    {
        if (!EnsurePremiumForCli("フォローセンター")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        // The window defaults to 3 months and is clamped to 1..3, so "--months 6" still gives 3.
        // until is today plus that many months.
        int months = int.TryParse(monthsText, out var m) ? Math.Clamp(m, 1, 3) : 3;
        var today = DateOnly.FromDateTime(DateTime.Now);
        var until = today.AddMonths(months);

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        // At most 500 customers are read. Those whose birth date is the default value are listed
        // by name as skipped and are not checked.
        var allCustomers = search.ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult();
        var withBirth = allCustomers.Where(c => c.BirthDate != default).ToList();
        var withoutBirth = allCustomers.Where(c => c.BirthDate == default).Select(c => c.DisplayName).ToList();

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");
        var mailTemplates = provider.GetRequiredService<IMailTemplateStore>().Load();

        string Fill(string v, string name) => v
            .Replace("{customerName}", name, StringComparison.Ordinal)
            .Replace("{category}", "フォローセンターからのお便り", StringComparison.Ordinal);

        var letters = new List<FollowUpLetterInput>();
        foreach (var customer in withBirth)
        {
            // A failure for one customer is written to standard error with that customer's name,
            // and the loop continues with the next customer.
            try
            {
                var events = SeimeiFollowUpDetector.Detect(customer.CustomerId, customer.DisplayName,
                    customer.BirthDate, today, months);
                // Customers with no detected events produce no letter and are not counted as
                // follow-up targets.
                if (events.Count is 0) continue;

                var (surname, given) = ShellViewModel.SplitName(customer.DisplayName);
                var (sr, gr) = ShellViewModel.SplitName(customer.Kana);
                var profile = new SeimeiHandanPro.Core.Domain.NameProfile(
                    Surname: surname, GivenName: given, SurnameReading: sr, GivenReading: gr,
                    BirthDate: customer.BirthDate, Gender: customer.Gender);
                var chart = engine.Calculate(profile, descriptor.Profile);
                var statusLine = PrepSheetContentBuilder.BuildStatusLine(chart);

                letters.Add(new FollowUpLetterInput(
                    CustomerId: customer.CustomerId,
                    CustomerName: customer.DisplayName,
                    CurrentStatusLine: statusLine,
                    Events: events,
                    Greeting: Fill(mailTemplates.Greeting, customer.DisplayName),
                    Closing: Fill(mailTemplates.Closing, customer.DisplayName)));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"{customer.DisplayName}: {ex.Message}");
            }
        }

        var eventTotal = letters.Sum(l => l.Events.Count);
        var dashboardResult = new
        {
            Today = today.ToString("yyyy-MM-dd"),
            ToDate = until.ToString("yyyy-MM-dd"),
            Months = months,
            CustomerCount = allCustomers.Count,
            SkippedCustomerCount = withoutBirth.Count,
            SkippedCustomerNames = withoutBirth,
            FollowUpTargetCount = letters.Count,
            EventCount = eventTotal,
            Letters = letters,
        };
        // The dashboard JSON is written before the PDF export, so it exists even when the export
        // fails.
        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "followup-dashboard-result.json"),
            JsonSerializer.Serialize(dashboardResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        var exporter = provider.GetRequiredService<IFollowUpCenterPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var practitioner = profileStore.Load();

        // The disclaimer is filled with an empty customer name, because it is shared by all
        // letters.
        var pdfResult = exporter.Export(new FollowUpCenterPdfRequest(
            Today: today,
            ToDate: until,
            Months: months,
            TotalCustomerCount: allCustomers.Count,
            Letters: letters,
            SkippedCustomerNames: withoutBirth,
            Disclaimer: Fill(mailTemplates.Disclaimer, ""),
            OutputDirectory: fullDirectory,
            Profile: practitioner));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "followup-letter-result.json"),
            JsonSerializer.Serialize(pdfResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(pdfResult.OutputPath))
        {
            Console.Error.WriteLine(pdfResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the prep sheet for one day. Appointments on that local date are matched to customers
    /// by display name. Each unique match adds a chart under SEIMEI_KUMAZAKI, the newest session
    /// and the newest cockpit note.
    /// </summary>
    private static bool ExportPrepSheetPdf(IServiceProvider provider, string outputDirectory, string? dateText)
    {
        if (!EnsurePremiumForCli("鑑定準備シートPDF")) return false;

        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var targetDate = DateOnly.TryParse(dateText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var parsedDate)
            ? parsedDate
            : DateOnly.FromDateTime(DateTime.Now);

        // Both the practice store and the customer store are initialized before appointments and
        // customers are read.
        var initPractice = provider.GetRequiredService<InitializePracticeStoreUseCase>();
        initPractice.ExecuteAsync().GetAwaiter().GetResult();

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();

        var listAppointments = provider.GetRequiredService<ListAppointmentsUseCase>();
        // At most 2000 appointments are listed. The filter converts each ScheduledAt to local time
        // before taking its date, so an appointment near midnight is placed on its local day.
        var allAppointments = listAppointments.ExecuteAsync(2000).GetAwaiter().GetResult();
        var targetAppointments = allAppointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == targetDate)
            .ToList();

        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var customers = search.ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult();

        var listSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
        var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var ruleCatalog = provider.GetRequiredService<IRuleSetCatalog>();
        var ruleDescriptor = ruleCatalog.GetRequired("SEIMEI_KUMAZAKI");

        var appointmentInputs = targetAppointments.Select(a =>
        {
            // Matching is exact and case-sensitive: DisplayName must equal the trimmed appointment
            // name. One match gives a customer. Two or more set the ambiguous flag and give no
            // chart. Zero gives neither.
            var matched = customers.Where(c => c.DisplayName == a.CustomerName.Trim()).ToList();
            var unique = matched.Count == 1 ? matched[0] : null;
            var isAmbiguous = matched.Count > 1;

            (string CustomerId, SeimeiHandanPro.Core.Domain.SeimeiChart Chart)? customerChart = null;
            FortuneKit.Application.Customers.ReadingSessionDto? latest = null;
            SeimeiHandanPro.Application.Operations.CockpitNoteEntry? note = null;

            if (unique is not null)
            {
                var (s, g) = ShellViewModel.SplitName(unique.DisplayName);
                var (sr, gr) = ShellViewModel.SplitName(unique.Kana);
                var profile = new SeimeiHandanPro.Core.Domain.NameProfile(
                    Surname: s, GivenName: g, SurnameReading: sr, GivenReading: gr,
                    BirthDate: unique.BirthDate == default ? null : unique.BirthDate,
                    Gender: unique.Gender);
                var chart = engine.Calculate(profile, ruleDescriptor.Profile);
                customerChart = (unique.CustomerId, chart);

                // Only the newest session is requested (limit 1). The note with the latest SavedAt
                // is taken, or null when the customer has none.
                latest = listSessions.ExecuteAsync(unique.CustomerId, 1).GetAwaiter().GetResult().FirstOrDefault();
                note = noteStore.Load(unique.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();
            }

            return PrepSheetContentBuilder.Build(a, customerChart, targetDate, latest, note, isAmbiguous);
        }).ToList();

        var exporter = provider.GetRequiredService<IPrepSheetPdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var practitioner = profileStore.Load();

        var pdfResult = exporter.Export(new PrepSheetPdfRequest(
            targetDate, appointmentInputs, fullDirectory, practitioner));

        var sheetResult = new
        {
            TargetDate = targetDate.ToString("yyyy-MM-dd"),
            AppointmentCount = targetAppointments.Count,
            OutputPath = pdfResult.OutputPath,
            PageCount = pdfResult.PageCount,
            Message = pdfResult.Message,
        };

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "prepsheet-result.json"),
            JsonSerializer.Serialize(sheetResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(pdfResult.OutputPath))
        {
            Console.Error.WriteLine(pdfResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// SNS投稿素材スタジオの出力をCLIから直接実行する（GUIを開かない）。
    /// </summary>
    private static bool ExportSnsImages(IServiceProvider provider, string outputDirectory,
        string? dateText, string? templateText, string? sizeText, string? colorText, bool exportWeek)
    {
        // Premium-gated export of image cards for one date, or for a week when --week is given,
        // using the shell's chart as reference. Templates, sizes and colour themes are chosen from
        // loose text with defaults.
        if (!EnsurePremiumForCli("SNS投稿素材スタジオ")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var targetDate = DateOnly.TryParse(dateText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var parsedDate)
            ? parsedDate
            : DateOnly.FromDateTime(DateTime.Now);

        // "2" and "3" pick the other two templates. Anything else, including missing text, gives
        // TodayKanji.
        var template = (templateText ?? "1").Trim() switch
        {
            "2" => SnsCardTemplateKind.SuriIntroduction,
            "3" => SnsCardTemplateKind.SansaiPoint,
            _ => SnsCardTemplateKind.TodayKanji
        };
        var size = (sizeText ?? "square").Trim().ToLowerInvariant() switch
        {
            "portrait" or "tate" or "縦長" => SnsCardSizeKind.Portrait,
            _ => SnsCardSizeKind.Square
        };
        var color = (colorText ?? "white").Trim().ToLowerInvariant() switch
        {
            "navy" or "紺" or "紺地" => SnsCardColorThemeKind.Navy,
            "kinari" or "生成り" => SnsCardColorThemeKind.Kinari,
            _ => SnsCardColorThemeKind.White
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        // The sample person is entered only when the shell has no chart yet. An existing chart on
        // the singleton shell is reused as the reference.
        if (shell.LastChart is null)
        {
            shell.IntakeSurname = "佐藤";
            shell.IntakeGivenName = "太郎";
            shell.IntakeSurnameReading = "さとう";
            shell.IntakeGivenReading = "たろう";
            shell.IntakeGenderText = "男";
            shell.RecomputeChart();
        }

        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var exporter = provider.GetRequiredService<ISnsCardImageExporter>();

        var request = new SnsCardExportRequest(
            Template: template,
            ReferenceChart: shell.LastChart,
            Date: targetDate,
            Size: size,
            ColorTheme: color,
            Profile: profile,
            OutputDirectory: fullDirectory);

        if (exportWeek)
        {
            var results = exporter.ExportWeek(request);
            // Week mode counts as a success when at least one card came back and the first card
            // has an output path; later cards are not checked. On failure, only the first card's
            // message is printed.
            var okWeek = results.Count > 0 && !string.IsNullOrEmpty(results[0].OutputPath);

            File.WriteAllText(
                System.IO.Path.Combine(fullDirectory, "sns-export-result.json"),
                JsonSerializer.Serialize(new
                {
                    Mode = "week",
                    Count = results.Count,
                    Files = results
                }, new JsonSerializerOptions { WriteIndented = true }),
                Encoding.UTF8);

            if (!okWeek && results.Count > 0)
            {
                Console.Error.WriteLine(results[0].Message);
            }

            return okWeek;
        }

        var single = exporter.Export(request);
        var ok = !string.IsNullOrEmpty(single.OutputPath);

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "sns-export-result.json"),
            JsonSerializer.Serialize(new { Mode = "single", File = single },
                new JsonSerializerOptions { WriteIndented = true }),
            Encoding.UTF8);

        if (!ok)
        {
            Console.Error.WriteLine(single.Message);
        }

        return ok;
    }

    /// <summary>
    /// Uses the same fixed naming request as the naming batch export. In addition, each candidate
    /// is paired with an in-you result built from the surname characters of a surname-only chart.
    /// </summary>
    private static bool ExportNamingDeepDivePdf(IServiceProvider provider, string outputDirectory, string? surnameText)
    {
        if (!EnsurePremiumForCli("命名サポート深掘りレポートPDF")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var surname = string.IsNullOrWhiteSpace(surnameText) ? "佐藤" : surnameText.Trim();

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var catalog = provider.GetRequiredService<IRuleSetCatalog>();
        var descriptor = catalog.GetRequired("SEIMEI_KUMAZAKI");

        var namePartial = new SeimeiHandanPro.Core.Domain.NameProfile(
            Surname: surname, GivenName: "",
            SurnameReading: "", GivenReading: "");

        var namingReq = new SeimeiHandanPro.Core.Domain.NamingRequest(
            GivenCharCount: 2,
            MinStrokePerChar: 1, MaxStrokePerChar: 20,
            RequireSansaiKichi: true,
            AvoidNumbers: null,
            MaxResults: 30);

        var candidates = engine.SuggestGivenNames(namePartial, descriptor.Profile, namingReq);

        // Calculating the surname-only profile gives the SurnameCharacters that
        // BuildInYouForCandidate combines with each candidate.
        var surnameOnlyChart = engine.Calculate(namePartial, descriptor.Profile);

        var entries = candidates
            .Select(c => new NamingDeepDivePdfEntry(
                Candidate: c,
                InYou: Core.Services.NamingCandidateAdapter.BuildInYouForCandidate(
                    surnameOnlyChart.SurnameCharacters, c)))
            .ToList();

        var exporter = provider.GetRequiredService<INamingDeepDivePdfExporter>();
        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var deepDiveResult = exporter.Export(new NamingDeepDivePdfRequest(
            Surname: surname,
            GivenCharCount: namingReq.GivenCharCount,
            Entries: entries,
            OutputDirectory: fullDirectory,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "naming-deep-dive-pdf-result.json"),
            JsonSerializer.Serialize(deepDiveResult, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(deepDiveResult.OutputPath))
        {
            Console.Error.WriteLine(deepDiveResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Premium-gated export of the sample person's reading as plain text or RTF. The person can be
    /// renamed with --name, and the theme comes from the shell's intake theme text.
    /// </summary>
    private static bool ExportTextReport(IServiceProvider provider, string outputDirectory, string? formatText, string? nameText)
    {
        if (!EnsurePremiumForCli("鑑定文のテキスト/RTF書き出し")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        // "rtf" and "word" select RtfWord. Anything else gives plain text.
        var format = (formatText ?? "").Trim().ToLowerInvariant() switch
        {
            "rtf" or "word" => TextReportFormat.RtfWord,
            _ => TextReportFormat.PlainText
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        ApplyNameToShell(shell, nameText);
        shell.RecomputeChart();

        var chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for text export.");
        // Editor text takes precedence over preview text. If both are null, the export carries an
        // empty reading.
        var readingText = shell.ReadingEditorText ?? shell.PreviewText ?? "";
        var lines = ShellViewModel.BuildReportLines(chart);

        var profileStore = provider.GetRequiredService<IPractitionerProfileStore>();
        var profile = profileStore.Load();

        var exporter = provider.GetRequiredService<ITextReportExporter>();
        var exportResult = exporter.Export(new TextReportExportRequest(
            CustomerName: chart.DisplayName,
            Theme: shell.IntakeThemeText,
            RuleSetName: shell.SelectedRuleSetName,
            ReadingText: readingText,
            Lines: lines,
            OutputDirectory: fullDirectory,
            Format: format,
            Profile: profile));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "text-export-result.json"),
            JsonSerializer.Serialize(new
            {
                Format = format.ToString(),
                OutputPath = exportResult.OutputPath,
                BytesWritten = exportResult.BytesWritten,
                Message = exportResult.Message
            }, new JsonSerializerOptions { WriteIndented = true }),
            System.Text.Encoding.UTF8);

        if (string.IsNullOrEmpty(exportResult.OutputPath))
        {
            Console.Error.WriteLine(exportResult.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Premium-gated calendar export. Up to 5000 appointments are handed to the ICS exporter
    /// together with a start date and a number of days.
    /// </summary>
    private static bool ExportIcsCalendar(IServiceProvider provider, string outputDirectory, string? fromText, string? daysText)
    {
        if (!EnsurePremiumForCli("予約のカレンダー書き出し")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        var fromDate = DateOnly.TryParse(fromText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var parsedFrom)
            ? parsedFrom
            : DateOnly.FromDateTime(DateTime.Now);
        // Days default to 30 and have a floor of 1: "--days 0" and "--days -5" both give 1. There
        // is no upper limit.
        var windowDays = int.TryParse(daysText, out var parsedDays) ? Math.Max(parsedDays, 1) : 30;

        var initPractice = provider.GetRequiredService<InitializePracticeStoreUseCase>();
        initPractice.ExecuteAsync().GetAwaiter().GetResult();

        var listAppointments = provider.GetRequiredService<ListAppointmentsUseCase>();
        var appointments = listAppointments.ExecuteAsync(5000).GetAwaiter().GetResult();

        var icsExporter = provider.GetRequiredService<IIcsExporter>();
        // All listed appointments are passed unfiltered together with the window. EventCount in
        // the result reports how many the exporter wrote.
        var result = icsExporter.Export(new IcsExportRequest(
            appointments, fromDate, windowDays, fullDirectory));

        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "ics-export-result.json"),
            JsonSerializer.Serialize(new
            {
                FromDate = fromDate.ToString("yyyy-MM-dd"),
                Days = windowDays,
                EventCount = result.EventCount,
                OutputPath = result.OutputPath,
                Message = result.Message
            }, new JsonSerializerOptions { WriteIndented = true }),
            Encoding.UTF8);

        if (string.IsNullOrEmpty(result.OutputPath))
        {
            Console.Error.WriteLine(result.Message);
            return false;
        }

        return true;
    }

    /// <summary>プレミアム一括処理：各顧客の標準鑑定PDF・生涯レポートPDF・差分レポートPDFを一括作成する。</summary>
    private static bool ExportPremiumBatch(IServiceProvider provider, string outputDirectory, string? kindsText, string? yearText, string? idsText)
    {
        // Premium-gated batch export. Each selected customer gets its own folder holding the
        // requested report kinds. Failures are collected per customer and per kind instead of
        // stopping the run, and everything is summarised in batch-summary.json.
        if (!EnsurePremiumForCli("一括量産")) return false;
        var fullDirectory = System.IO.Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);

        // Parse turns --kinds into the list of report kinds that is looped over for every
        // customer.
        var kinds = PremiumBatchKinds.Parse(kindsText);
        // The year defaults to the current year and is recorded in the summary.
        var year = int.TryParse(yearText, out var y) ? y : DateTime.Now.Year;
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Ids are split on commas, trimmed, and empty entries are dropped: " a, ,b " gives a and
        // b. Blank text gives null, meaning no id filter.
        IReadOnlyCollection<string>? idSet = string.IsNullOrWhiteSpace(idsText)
            ? null
            : idsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        var initStore = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initStore.ExecuteAsync().GetAwaiter().GetResult();
        var search = provider.GetRequiredService<SearchCustomersUseCase>();
        var customers = search.ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult();

        // Customers are reduced to tuples of id, name, split name, split readings, birth date and
        // gender. SelectTargets applies the id filter and returns the targets together with the
        // names it skipped.
        var selection = PremiumBatchPlanner.SelectTargets(
            customers.Select(c =>
            {
                var (s, g) = ShellViewModel.SplitName(c.DisplayName);
                var (sr, gr) = ShellViewModel.SplitName(c.Kana);
                return (c.CustomerId, c.DisplayName, s, g, sr, gr, c.BirthDate, c.Gender);
            }),
            idSet);

        var engine = provider.GetRequiredService<ISeimeiCalculationEngine>();
        var descriptor = provider.GetRequiredService<IRuleSetCatalog>().GetRequired("SEIMEI_KUMAZAKI");
        var generator = provider.GetRequiredService<IProfessionalReadingTextGenerator>();
        var reportExporter = provider.GetRequiredService<IReadingReportExporter>();
        var lifetimeExporter = provider.GetRequiredService<ISeimeiLifetimeReportPdfExporter>();
        var diffExporter = provider.GetRequiredService<IDiffReportPdfExporter>();
        var shell = provider.GetRequiredService<ShellViewModel>();
        var profile = provider.GetRequiredService<IPractitionerProfileStore>().Load();

        var resultFiles = new List<object>();
        var errors = new List<object>();

        foreach (var target in selection.Targets)
        {
            // The folder is named from the display name, an underscore and the customer id,
            // cleaned by SanitizeFileNameSegment.
            string custDir = Path.Combine(fullDirectory, SanitizeFileNameSegment(target.DisplayName + "_" + target.CustomerId));
            Directory.CreateDirectory(custDir);

            SeimeiHandanPro.Core.Domain.SeimeiChart chart;
            try
            {
                var profileInput = new SeimeiHandanPro.Core.Domain.NameProfile(
                    target.Surname, target.GivenName, target.SurnameReading, target.GivenReading,
                    BirthDate: target.BirthDate, Gender: target.Gender);
                // If the chart calculation fails, the error is recorded under a chart-calculation
                // label and continue skips every report kind for that customer.
                chart = engine.Calculate(profileInput, descriptor.Profile);
            }
            catch (Exception ex) { errors.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "(五格計算)", Error = ex.Message }); continue; }

            // Each kind runs in its own try block, so a failure in one report is recorded and the
            // next kind still runs.
            foreach (var kind in kinds)
            {
                try
                {
                    switch (kind)
                    {
                        case PremiumBatchKind.Standard:
                        {
                            var text = generator.Generate(chart, "総合");
                            var lines = ShellViewModel.BuildReportLines(chart);
                            // Positional arguments: customer name, theme, rule set display name,
                            // reading text, lines, customer folder, Standard kind and practitioner
                            // profile.
                            var r = reportExporter.ExportAsync(new ReportExportRequest(
                                chart.DisplayName, "総合", descriptor.DisplayName, text, lines, custDir,
                                ReportExportKind.Standard, profile)).GetAwaiter().GetResult();
                            resultFiles.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "standard", OutputPath = r.OutputPath });
                            break;
                        }
                        case PremiumBatchKind.Lifetime:
                        {
                            // Lifetime naming candidates come from the shared shell for this
                            // customer's chart. The three line groups are added in the same order
                            // as in the lifetime sample export.
                            var candidates = shell.ComputeLifetimeNamingCandidates(chart);
                            var extra = new List<FortuneKit.Application.Operations.ReadingLineDto>();
                            extra.AddRange(ShellViewModel.BuildLifetimeReportLines(chart));
                            extra.AddRange(ShellViewModel.BuildLifetimePremiumDeepDiveLines(chart));
                            extra.AddRange(ShellViewModel.BuildGokakuGuideLines(chart));
                            var r = lifetimeExporter.Export(new SeimeiLifetimeReportPdfRequest(
                                chart, descriptor.DisplayName, custDir, extra, candidates,
                                Profile: profile));
                            resultFiles.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "lifetime", OutputPath = r.OutputPath });
                            break;
                        }
                        case PremiumBatchKind.Diff:
                        {
                            var partialProfile = new SeimeiHandanPro.Core.Domain.NameProfile(
                                target.Surname, "",
                                "", "");
                            // Positional settings: the given character count clamped to 1..3, 1 to
                            // 20 strokes, RequireSansaiKichi on, no avoided numbers and five
                            // results.
                            var namingReq = new SeimeiHandanPro.Core.Domain.NamingRequest(
                                Math.Clamp(chart.GivenCharacters.Count, 1, 3), 1, 20,
                                true, null, 5);
                            var candidates = engine.SuggestGivenNames(partialProfile, descriptor.Profile, namingReq);
                            // When no candidate is found, an error is recorded for this customer
                            // and kind, and the diff is skipped. The other kinds are unaffected.
                            if (candidates.Count == 0)
                            {
                                errors.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "diff", Error = "提案候補が見つかりませんでした。" });
                                break;
                            }
                            var topCandidate = candidates[0];
                            var givenStrokesText = string.Join("-", topCandidate.GivenStrokes);
                            var candidateChart = SeimeiHandanPro.Core.Services.NamingCandidateAdapter.ToPlaceholderChart(
                                partialProfile, descriptor.Profile, topCandidate,
                                candidateLabel: "提案候補1位（名" + givenStrokesText + "画）",
                                masterVersion: "seimei-master-2026-06-17");
                            var diff = SeimeiHandanPro.Core.Services.NameDiffBuilder.Build(chart, candidateChart);
                            var r = diffExporter.Export(new DiffReportPdfRequest(
                                target.DisplayName, diff, today, false, custDir, profile));
                            resultFiles.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = "diff", OutputPath = r.OutputPath });
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(new { CustomerId = target.CustomerId, DisplayName = target.DisplayName, Kind = kind.ToString(), Error = ex.Message });
                }
            }
        }

        // The summary is written even when errors occurred or there were no targets. It includes
        // both the generated files and the errors.
        File.WriteAllText(
            System.IO.Path.Combine(fullDirectory, "batch-summary.json"),
            JsonSerializer.Serialize(new
            {
                Year = year,
                Kinds = kinds.Select(k => k.ToString()).ToList(),
                CustomerCount = customers.Count,
                TargetCount = selection.Targets.Count,
                SkippedCount = selection.SkippedNames.Count,
                SkippedNames = selection.SkippedNames,
                GeneratedCount = resultFiles.Count,
                ErrorCount = errors.Count,
                Generated = resultFiles,
                Errors = errors,
            }, new JsonSerializerOptions { WriteIndented = true }),
            Encoding.UTF8);

        // Zero targets only produce a message. The method still returns true, so the exit code is
        // 0.
        if (selection.Targets.Count == 0)
        {
            Console.Error.WriteLine("一括量産の対象0件です（姓・名の両方が確定した顧客が見つかりませんでした）。" );
        }

        return true;
    }

    /// <summary>
    /// Splits on every character the platform forbids in file names and rejoins the pieces with
    /// underscores, so each forbidden character becomes "_". For example, "A:B_7" becomes "A_B_7".
    /// Two forbidden characters in a row give two underscores.
    /// </summary>
    private static string SanitizeFileNameSegment(string name)
    {
        var invalid = System.IO.Path.GetInvalidFileNameChars();
        return string.Join("_", name.Split(invalid));
    }

    /// <summary>
    /// ローカルAIによる鑑定文の整文を検証し、入力・出力・所要時間をJSONに残す。
    /// </summary>
    private static void RunAiTest(IServiceProvider provider, string path)
    {
        // The parent folder of the output file is created before anything is computed.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var polisher = provider.GetRequiredService<ILocalTextPolisher>();
        string sample;
        // --ai-test-short is read from the process arguments. It swaps in a short fixed text and
        // skips the sample chart computation.
        if (Environment.GetCommandLineArgs().Any(a => a.Equals("--ai-test-short", StringComparison.OrdinalIgnoreCase)))
        {
            sample = "【五格の骨格】\n人格は主運を担い、ものごとの芯となる力を示します。\n総格が吉数であれば、人生の総決算は安定に向かいやすい配置です。";
        }
        else
        {
            var shell = provider.GetRequiredService<ShellViewModel>();
            shell.IntakeSurname = "佐藤";
            shell.IntakeGivenName = "太郎";
            shell.IntakeSurnameReading = "さとう";
            shell.IntakeGivenReading = "たろう";
            shell.IntakeGenderText = "男";
            shell.RecomputeChart();
            sample = shell.PreviewText ?? "";
        }

        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Calling PolishAsync inside Task.Run starts it on a thread-pool thread without the UI
        // synchronization context, so its continuations do not need the UI thread that GetResult
        // is blocking. The stopwatch times only this call.
        var result = Task.Run(() => polisher.PolishAsync(sample)).GetAwaiter().GetResult();
        watch.Stop();

        var host = provider.GetRequiredService<LlamaServerHost>();
        var output = new
        {
            ModelDetected = host.ModelPath,
            UsedLocalModel = result.UsedLocalModel,
            Mode = result.Mode,
            ElapsedMs = watch.ElapsedMilliseconds,
            InputLength = sample.Length,
            OutputLength = result.Text.Length,
            Input = sample,
            Output = result.Text,
            Notes = result.Notes
        };

        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>ローカルAI相談を、実際の鑑定結果の文脈つきで検証する。</summary>
    private static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        // Same parent-folder creation as the other test hooks.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        // Activation is forced on, and the sample chart is computed before the question is sent,
        // so the chat runs with a chart loaded.
        shell.IsActivated = true;
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();

        var watch = System.Diagnostics.Stopwatch.StartNew();
        // The question is set and the send command awaited inside one Task.Run, and the stopwatch
        // covers both.
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        watch.Stop();

        // The answer is the last message that is neither from the user nor the welcome text. If
        // there is none, a placeholder string is recorded.
        var answer = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var output = new
        {
            Question = question,
            Answer = answer,
            ElapsedMs = watch.ElapsedMilliseconds,
            ChartLoaded = shell.LastChart is not null,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
        };

        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// SNS投稿文の生成を検証する（--ai-test と同じ流儀）。
    /// 生成した投稿文に鑑定対象の氏名が含まれていないかまでJSONに残す。
    /// </summary>
    private static void RunSocialPostTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IsActivated = true;
        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();

        // Records only whether a chart existed before generation. The string itself is a fixed
        // marker.
        var topicSummary = shell.LastChart is null ? null : "(non-null: 鑑定結果あり)";

        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Awaiting the command inside Task.Run follows the same pattern as the chat test, and the
        // elapsed time covers only the generation.
        Task.Run(async () => await shell.GenerateSocialPostCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        watch.Stop();

        var draft = shell.SocialPostDraftText ?? "";
        var sourceName = "佐藤 太郎";
        // Six forms of the sample person's name are searched for in the draft with ordinal
        // matching, and every hit is listed. The result is PASS only when the draft is non-empty
        // and none of the six appear in it.
        var hits = new[] { sourceName, "佐藤太郎", "佐藤", "太郎", "さとう", "たろう" }
            .Where(t => draft.Contains(t, StringComparison.Ordinal))
            .ToArray();

        var output = new
        {
            Result = hits.Length == 0 && draft.Length > 0 ? "PASS" : "FAIL",
            ChartLoaded = shell.LastChart is not null,
            TopicSummaryNonNull = topicSummary is not null,
            SocialPostStatus = shell.SocialPostStatus,
            DraftText = draft,
            DraftLength = draft.Length,
            LeakedPiiTerms = hits,
            ElapsedMs = watch.ElapsedMilliseconds,
            AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
        };

        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Creates up to six fixed sample customers from the table below, after initializing the
    /// customer store.
    /// </summary>
    private static void RunSeedCustomers(IServiceProvider provider, int count)
    {
        var initUseCase = provider.GetRequiredService<InitializeCustomerStoreUseCase>();
        initUseCase.ExecuteAsync().GetAwaiter().GetResult();

        var createUseCase = provider.GetRequiredService<CreateCustomerUseCase>();
        var samples = new (string Name, string Kana, int Y, int M, int D, FortuneKit.Domain.Gender G)[]
        {
            ("検証家族 父", "けんしょうかぞく ちち", 1968, 3, 12, FortuneKit.Domain.Gender.Male),
            ("検証家族 母", "けんしょうかぞく はは", 1971, 9, 4, FortuneKit.Domain.Gender.Female),
            ("検証家族 長男", "けんしょうかぞく ちょうなん", 1996, 1, 20, FortuneKit.Domain.Gender.Male),
            ("検証家族 長女", "けんしょうかぞく ちょうじょ", 1999, 11, 2, FortuneKit.Domain.Gender.Female),
            ("検証家族 祖父", "けんしょうかぞく そふ", 1943, 5, 30, FortuneKit.Domain.Gender.Male),
            ("検証家族 祖母", "けんしょうかぞく そぼ", 1946, 8, 18, FortuneKit.Domain.Gender.Female),
        };

        var created = 0;
        // count is clamped to 1..6: "--seed-customers 0" creates one and "10" creates six. Rows
        // are taken from the top of the table in order.
        foreach (var s in samples.Take(Math.Clamp(count, 1, samples.Length)))
        {
            // Each row is created with its fixed birth date, a null field, its gender, an empty
            // string and a note marking it as a seed record, then awaited before the next one.
            createUseCase.ExecuteAsync(new FortuneKit.Application.Customers.CreateCustomerRequest(
                s.Name, s.Kana, new DateOnly(s.Y, s.M, s.D), null, s.G, "", "検証用サンプル顧客（--seed-customers）")).GetAwaiter().GetResult();
            created++;
        }
        Console.WriteLine($"{created}件のサンプル顧客を作成しました。");
    }

    /// <summary>
    /// Runs the shell's naming search with fixed settings and writes the top ten candidates as
    /// JSON. When nothing is found, the result is EMPTY rather than FAIL.
    /// </summary>
    private static void RunNamingTest(IServiceProvider provider, string path, string surname)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        // All naming settings are set on the shell before the search command runs, because the
        // command reads them from the shell.
        shell.IsActivated = true;
        shell.NamingSurname = surname.Trim();
        shell.NamingGivenCharCount = 2;
        shell.NamingMinStroke = 1;
        shell.NamingMaxStroke = 20;
        shell.NamingRequireSansai = true;
        shell.SearchNamingCandidatesCommand.Execute(null);

        // Take keeps the first ten candidates in the order the shell holds them.
        var top = shell.NamingCandidates.Take(10).Select(c => new
        {
            Strokes = c.Strokes,
            Person = c.Person,
            Total = c.Total,
            Sansai = c.Sansai,
            Score = c.Score,
            Overall = c.Overall
        });

        var output = new
        {
            Result = shell.NamingCandidates.Count > 0 ? "PASS" : "EMPTY",
            Surname = surname,
            NamingGivenCharCount = shell.NamingGivenCharCount,
            CandidateCount = shell.NamingCandidates.Count,
            NamingStatus = shell.NamingStatus,
            Top = top
        };

        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    private static void RunBusinessTest(IServiceProvider provider, string path, string name)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IsActivated = true;
        shell.BusinessName = name.Trim();
        // PASS requires both a true return value and at least one character row.
        var ok = shell.ComputeBusinessName();

        var output = new
        {
            Result = ok && shell.BusinessCharRows.Count > 0 ? "PASS" : "FAIL",
            Name = name,
            BusinessHeadline = shell.BusinessHeadline,
            BusinessEvaluation = shell.BusinessEvaluation,
            BusinessSupplement = shell.BusinessSupplement,
            CharCount = shell.BusinessCharRows.Count,
            Chars = shell.BusinessCharRows.Select(c => new { Glyph = c.Glyph, Strokes = c.Strokes, Source = c.Source, Breakdown = c.Breakdown }),
            BusinessStatus = shell.BusinessStatus
        };

        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// 検証用：画面の状態と鑑定結果を JSON で書き出す（ローカル検証専用・非公開）。
    /// </summary>
    private static void RunSelfTest(IServiceProvider provider, string path, bool isTrial)
    {
        // Records the shell's state before and after a full sample reading, plus the results of
        // the trial probe, as one JSON object. The output folder is created first.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();

        // 試用モードを確かめるときは、試用状態を固定してから有効化前の状態を読み取る。
        if (isTrial)
        {
            shell.ApplyTrialStateForRender();
        }

        // Startup values are captured before activation and before StartWorkCommand. They show the
        // shell right after construction, or after the trial state when --trial was given.
        var chartBefore = shell.LastChart;
        var screenBefore = shell.CurrentScreenTitle;
        var lockedBefore = shell.IsLocked;
        var navEnabledBefore = shell.IsNavigationEnabled;

        if (!isTrial)
        {
            shell.IsActivated = true;
        }
        // StartWorkCommand runs after activation has been decided, and before the sample intake
        // that triggers the reading.
        shell.StartWorkCommand.Execute(null);

        shell.IntakeSurname = "佐藤";
        shell.IntakeGivenName = "太郎";
        shell.IntakeSurnameReading = "さとう";
        shell.IntakeGivenReading = "たろう";
        shell.IntakeGenderText = "男";
        shell.RecomputeChart();

        // Naming and business computations run after the reading, so the counts below reflect the
        // same singleton shell.
        shell.NamingSurname = "佐藤";
        shell.SearchNamingCandidatesCommand.Execute(null);
        shell.BusinessName = "山田商店";
        var businessOk = shell.ComputeBusinessName();

        var chart = shell.LastChart;
        var presenter = shell.Presenter;

        // The probe runs after the reading, so it starts from a shell that has a chart. It
        // restores activation, birth date text and screen when it finishes.
        var trialProbe = ProbeTrialInputWindow(shell);

        var preview = shell.PreviewText;

        // ReadingSectionCount counts the section marks: a text with three marks splits into four
        // pieces, which gives 3. ReadingPreviewHead keeps the first 40 characters, or the whole
        // text when it is 40 characters or shorter, and a null preview stays null.
        var output = new
        {
            Result = "PASS",
            ProductName = shell.ProductName,
            CurrentScreenTitle = shell.CurrentScreenTitle,
            RecommendedAiMode = shell.RecommendedAiMode,
            LicenseState = shell.LicenseState,
            IsTrial = shell.IsTrial,

            TrialWindow = $"{FortuneKit.Licensing.TrialInputPolicy.WindowStart:yyyy/MM/dd}〜{FortuneKit.Licensing.TrialInputPolicy.WindowEnd:yyyy/MM/dd}",
            TrialProductName = trialProbe.ProductName,
            TrialIsLocked = trialProbe.IsLocked,
            TrialNavCount = trialProbe.NavCount,
            TrialNavScreens = trialProbe.NavScreens,
            TrialRuleSetCount = trialProbe.RuleSetCount,
            TrialRejectsOutOfRange = trialProbe.RejectsOutOfRange,
            TrialRejectMessageShown = trialProbe.RejectMessageShown,
            TrialAcceptsInRange = trialProbe.AcceptsInRange,

            NavCount = shell.NavItems.Count,
            RuleSetCount = shell.RuleSets.Count,
            CustomerCount = shell.Customers.Count,
            DiagnosticsCount = shell.DiagnosticsLines.Count,
            ProductNameHasOnlyPublicTitle = shell.ProductName == "姓名判断プロ鑑定ソフト",

            StartupChartComputed = chartBefore is not null,
            StartupScreen = screenBefore,
            StartupIsLocked = lockedBefore,
            StartupNavEnabled = navEnabledBefore,
            ScreenAfterReading = shell.CurrentScreenTitle,
            ReadingExecuted = chart is not null && !string.IsNullOrEmpty(preview),
            Heaven = chart?.Grids.Heaven.Strokes ?? 0,
            Person = chart?.Grids.Person.Strokes ?? 0,
            Earth = chart?.Grids.Earth.Strokes ?? 0,
            Outer = chart?.Grids.Outer.Strokes ?? 0,
            Total = chart?.Grids.Total.Strokes ?? 0,
            PersonFortune = chart?.Grids.Person.Fortune.ToString(),
            Sansai = chart is null ? "" : $"{chart.Sansai.Pattern}({chart.Sansai.Fortune})",
            InYou = chart is null ? "" : $"{chart.InYou.Pattern}({chart.InYou.Fortune})",
            Overall = chart?.OverallFortune.ToString(),
            CharacterCount = chart?.AllCharacters.Count() ?? 0,
            HasUnknownCharacters = chart?.HasUnknownCharacters ?? false,

            NamingCandidateCount = shell.NamingCandidates.Count,
            LifeStageRowCount = presenter?.LifeStageRows.Count ?? 0,
            KyokusuAlertCount = shell.KyokusuAlerts.Count,
            KyokusuSummary = shell.KyokusuSummary,
            StrokeBreakdownRowCount = presenter?.StrokeBreakdownRows.Count ?? 0,
            BusinessNameComputed = businessOk,
            BusinessHeadline = shell.BusinessHeadline,

            Kikkyo81DictCount = shell.Kikkyo81DictRows.Count,
            ExplanationStepCount = shell.ExplanationSteps.Count,
            ExplanationStepTitles = shell.ExplanationSteps.Select(s => s.Title).ToArray(),
            LearningFaqCount = shell.LearningFaqRows.Count,
            NavHasLearning = shell.NavItems.Any(n => n.Screen == AppScreen.Learning),
            LearningHeadline = shell.LearningHeadline,
            NavHasBusinessName = shell.NavItems.Any(n => n.Screen == AppScreen.BusinessName),
            NavHasKikkyo81 = shell.NavItems.Any(n => n.Screen == AppScreen.Kikkyo81Dictionary),

            ReadingLength = (preview ?? string.Empty).Length,
            ReadingSectionCount = (preview ?? string.Empty).Split('【').Length - 1,
            ReadingPreviewHead = (preview ?? string.Empty).Length > 40 ? preview![..40] : preview
        };

        // This overload has no encoding argument and writes UTF-8 without a byte order mark. The
        // Encoding.UTF8 overload used in the other hooks writes one.
        File.WriteAllText(path, JsonSerializer.Serialize(output, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// 試用状態に戻して、試用期間外の生年月日が拒否され、期間の開始日が受け付けられるかを確かめる。
    /// 画面の状態は最後に元へ戻す。
    /// </summary>
    private static TrialProbeResult ProbeTrialInputWindow(ShellViewModel shell)
    {
        // These three values are captured so the finally block can put them back.
        var wasActivated = shell.IsActivated;
        var originalText = shell.IntakeBirthDateText;
        var originalScreen = shell.SelectedScreen;
        try
        {
            // Deactivation makes the navigation items, rule sets, product name and lock flag read
            // below reflect the trial state.
            shell.IsActivated = false; // 試用状態に戻す
            var navCount = shell.NavItems.Count;
            var navScreens = string.Join("/", shell.NavItems.Select(n => n.Screen));
            var ruleSetCount = shell.RuleSets.Count;
            var productName = shell.ProductName;
            var isLocked = shell.IsLocked;

            var chartBefore = shell.LastChart;
            // Cleared so the check below sees only the message produced by this input.
            shell.StatusMessage = null;

            // 期間外の日付ではチャートが更新されず、案内メッセージが出ること
            shell.IntakeBirthDateText = FortuneKit.Licensing.TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
            // The day after WindowEnd lies just outside the window. Rejection is detected by
            // LastChart still being the very same object (ReferenceEquals) and by StatusMessage
            // equalling OutOfRangeMessage exactly.
            var rejectsOutOfRange = ReferenceEquals(shell.LastChart, chartBefore);
            var rejectMessageShown = shell.StatusMessage == FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage;

            // 期間の開始日は受け付けられること
            shell.StatusMessage = null;
            shell.IntakeBirthDateText = FortuneKit.Licensing.TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
            // WindowStart is the boundary checked for acceptance. It passes only when a chart now
            // exists whose input birth date equals WindowStart.
            var boundaryAccepted = shell.LastChart?.Input.BirthDate is { } acceptedDate && acceptedDate == FortuneKit.Licensing.TrialInputPolicy.WindowStart;

            return new TrialProbeResult(
                ProductName: productName,
                IsLocked: isLocked,
                NavCount: navCount,
                NavScreens: navScreens,
                RuleSetCount: ruleSetCount,
                RejectsOutOfRange: rejectsOutOfRange,
                RejectMessageShown: rejectMessageShown,
                AcceptsInRange: boundaryAccepted);
        }
        finally
        {
            // The text is restored while the shell is still deactivated, then activation, then the
            // screen. StatusMessage and LastChart are not restored.
            shell.IntakeBirthDateText = originalText;
            shell.IsActivated = wasActivated;
            shell.SelectedScreen = originalScreen;
        }
    }

    /// <summary>
    /// Carries the probe's readings back to RunSelfTest, which copies each field into the JSON
    /// output under a Trial prefix.
    /// </summary>
    private sealed record TrialProbeResult(
        string ProductName,
        bool IsLocked,
        int NavCount,
        string NavScreens,
        int RuleSetCount,
        bool RejectsOutOfRange,
        bool RejectMessageShown,
        bool AcceptsInRange);
}
