/*
 * Hands a report export request straight to the PDF exporter port and returns its result
 * unchanged.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の出力要求を PDF 書き出しに渡す。</summary>
public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken cancellationToken = default) =>
        exporter.ExportAsync(request, cancellationToken);
}
