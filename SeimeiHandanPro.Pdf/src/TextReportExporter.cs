/*
 * Writes a customer's reading to disk as plain text or Word-openable rich text, with the format
 * choosing builder, extension and encoding, then reports path, byte size, time and a status
 * message.
 */
using System;
using System.IO;
using System.Text;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// PDF以外の鑑定文出力。整形テキスト（.txt）またはリッチテキスト（.rtf）を作成する。
/// </summary>
public sealed class TextReportExporter : ITextReportExporter
{
    private const bool IsPremiumBuild = true;

    public TextReportExportResult Export(TextReportExportRequest request)
    {
        // Both checks run before the folder is created, so a rejected request changes nothing on
        // disk.
        if (string.IsNullOrWhiteSpace(request.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);

        var isRtf = request.Format == TextReportFormat.RtfWord;
        var content = isRtf ? RtfReportBuilder.Build(request) : PlainTextReportBuilder.Build(request);
        var extension = isRtf ? "rtf" : "txt";
        // The name uses local time to the second, so two exports for one customer in the same
        // second collide and the later write replaces the earlier file.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定文.{extension}");
        var path = Path.Combine(request.OutputDirectory, fileName);
        // RTF gets no byte-order mark; plain text gets one.
        var encoding = isRtf ? new UTF8Encoding(false) : new UTF8Encoding(true);
        File.WriteAllText(path, content, encoding);

        // Size is read back from disk, so it counts encoded bytes, including any byte-order mark.
        var info = new FileInfo(path);
        var message = isRtf
            ? "Wordで開けるリッチテキスト（.rtf）を作成しました。"
            : "整形テキスト（.txt）を作成しました。";

        return new TextReportExportResult(path, info.Length, DateTimeOffset.Now, message);
    }
}
