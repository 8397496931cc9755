/*
 * Lists the screens the shell switches between by setting SelectedScreen. Values are implicit, so
 * inserting or reordering members shifts the numbers of every later member.
 */
namespace SeimeiHandanPro.Presentation.Navigation;

/// <summary>シェルが切り替える画面。</summary>
public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    CustomerManagement,
    IntakeExecution,
    ChartWorkbench,
    ChartDetails,
    SansaiInYou,
    Naming,
    BusinessName,
    Kikkyo81Dictionary,
    Learning,
    RuleSetComparison,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    RuleSetSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings,
    ReportStudio,
    LibraryViewer,
    LiveCockpit,
    MailReadingPack,
    PresentationMode,
}
