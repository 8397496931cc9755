/*
 * Gathers a mail reading's customer, category, target length, draft and template texts for writing
 * a PDF.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false);
