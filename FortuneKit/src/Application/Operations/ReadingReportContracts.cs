/*
 * The reading report contract shared by the shell, the PDF exporter and the previewer: one table
 * line, the report kinds, the request, the result, the design theme entry and the two ports.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の表に載せる 1 行（グループ・項目・値・補足）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);

/// <summary>鑑定書の種類。</summary>
public enum ReportExportKind
{
    /// <summary>標準の鑑定書（全章）。</summary>
    Standard,

    /// <summary>要約版。</summary>
    Summary,

    /// <summary>命名サポート（名前候補）の鑑定書。</summary>
    NamingSupport,

    /// <summary>相性鑑定書。</summary>
    Compatibility,

    /// <summary>商号（事業運）の鑑定書。</summary>
    BusinessName,
}

/// <summary>鑑定書 1 部の出力要求。</summary>
/// <param name="CustomerName">表紙に載せるお客様名（相性なら 2 人の名前）。</param>
/// <param name="Theme">鑑定テーマ。</param>
/// <param name="RuleSetName">使用流派の表示名。</param>
/// <param name="ReadingText">鑑定文の全文。</param>
/// <param name="Lines">表に載せる行。</param>
/// <param name="OutputDirectory">PDF の書き出し先フォルダ。</param>
/// <param name="Kind">鑑定書の種類。</param>
/// <param name="Profile">鑑定者プロフィール。null なら既定のブランド。</param>
/// <param name="ChartSvgs">図版の SVG。null なら図のページを出さない。</param>
/// <param name="IsTrial">体験版の透かしを入れるか。</param>
/// <param name="DesignThemeId">デザインテーマ ID。null なら既定。</param>
public sealed record ReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> Lines,
    string OutputDirectory,
    ReportExportKind Kind = ReportExportKind.Standard,
    PractitionerProfile? Profile = null,
    IReadOnlyList<string>? ChartSvgs = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>鑑定書出力の結果。</summary>
public sealed record ReportExportResultDto(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>選択肢に出すデザインテーマ（ID と表示名）。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);

/// <summary>鑑定書を PDF ファイルに書き出す。</summary>
public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>鑑定書をページごとの画像（PNG）にしてプレビューする。</summary>
public interface IReadingReportPreviewer
{
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}
