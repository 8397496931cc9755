/*
 * The ports of the premium exporters: each takes its request record and returns its result record.
 * The PDF, text, calendar and card exporters implement them; the app and the view models call them.
 */
namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// Its result reports a CandidateCount, the number of rename candidates the batch table compared.
/// </summary>
public interface INamingBatchPdfExporter
{
    NamingBatchPdfResult Export(NamingBatchPdfRequest request);
}

public interface IRenameComparePdfExporter
{
    RenameComparePdfResult Export(RenameComparePdfRequest request);
}

public interface IFamilyNamingPdfExporter
{
    FamilyNamingPdfResult Export(FamilyNamingPdfRequest request);
}

public interface IDiffReportPdfExporter
{
    DiffReportPdfResult Export(DiffReportPdfRequest request);
}

public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}

public interface IFamilyCompatibilityPdfExporter
{
    FamilyCompatibilityPdfResult Export(FamilyCompatibilityPdfRequest request);
}

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}

public interface INamingDeepDivePdfExporter
{
    NamingDeepDivePdfResult Export(NamingDeepDivePdfRequest request);
}

public interface ISeimeiLifetimeReportPdfExporter
{
    SeimeiLifetimeReportPdfResult Export(SeimeiLifetimeReportPdfRequest request);
}

/// <summary>
/// Unlike most results here, the mail-reading result also reports a character count next to the
/// page count.
/// </summary>
public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}

/// <summary>
/// FollowUpCenterPdfExporter implements this; it throws ArgumentException for a blank output
/// directory and still writes a one-page PDF when there are no letters.
/// </summary>
public interface IFollowUpCenterPdfExporter
{
    FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request);
}

/// <summary>
/// The request's Format picks plain text or RTF; PlainTextReportBuilder and RtfReportBuilder build
/// the two renderings.
/// </summary>
public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}

/// <summary>
/// The request covers Days days starting at FromDate, and the result reports how many events went
/// into the file.
/// </summary>
public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);

    /// <summary>
    /// Takes the same request as Export but returns one result per card written, as a list.
    /// </summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
