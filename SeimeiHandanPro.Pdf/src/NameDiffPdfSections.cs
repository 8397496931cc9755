/*
 * Builds the two middle pages of the rename comparison PDF from a precomputed NameDiffResult: a
 * grid page with each grid's before and after strokes and fortunes, plus the arrangement and
 * overall verdict changes, and an alert page listing resolved, new and remaining unlucky numbers.
 * Both pages take the shared PdfReportContext, so page setup, palette, heading and footer match
 * the exporter's own pages. Nothing is judged here; every value shown is read from the diff, and
 * the exporter calls these methods between its cover and closing pages.
 */
using FortuneKit.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Fluent;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// 改名比較PDFのページ構成。
/// </summary>
internal static class NameDiffPdfSections
{
    /// <summary>現在の氏名・改名候補の五格を比較するページ。</summary>
    public static void AddGridDiffPage(IDocumentContainer container, PdfReportContext ctx, NameDiffResult diff, string beforeLabel, string afterLabel)
    {
        var p = ctx.Palette;

        // Each page follows the same order: ConfigurePage first so size and font settings apply to
        // the content, then the content column, then AddFooter.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "五格の変化", $"{beforeLabel}「{diff.Before.DisplayName}」→ {afterLabel}「{diff.After.DisplayName}」");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Relative widths share the row in proportion 0.8 : 1.2 : 1.2 : 1, so out
                        // of 4.2 units the grid-name column gets about 19% and each name column
                        // about 29%.
                        columns.RelativeColumn(0.8f);
                        columns.RelativeColumn(1.2f);
                        columns.RelativeColumn(1.2f);
                        columns.RelativeColumn(1f);
                    });

                    table.Header(header =>
                    {
                        // The header labels must stay in the same order as the four cells added
                        // per data row, because the table fills cells left to right and wraps
                        // after every fourth cell.
                        foreach (var label in new[] { "格", beforeLabel, afterLabel, "変化" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });

                    foreach (var row in diff.GridRows)
                    {
                        // Shading marks rows whose stroke count changed, whether the fortune
                        // improved, worsened or stayed the same.
                        var rowBackground = row.StrokesChanged ? p.Washi : "#FFFFFF";

                        table.Cell().Background(rowBackground).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row.KindName).FontSize(10).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(rowBackground).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{row.BeforeStrokes}画（{row.BeforeFortune}）").FontSize(9.4f);
                        table.Cell().Background(rowBackground).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{row.AfterStrokes}画（{row.AfterFortune}）").FontSize(9.4f);
                        // The direction text is coloured by exact string match in DirectionColor.
                        table.Cell().Background(rowBackground).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row.FortuneDirection).FontSize(9.4f).SemiBold().FontColor(DirectionColor(p, row.FortuneDirection));
                    }
                });

                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    // When the pattern is unchanged, only the Before values are printed.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "三才配置", diff.SansaiChanged
                        ? $"{diff.Before.Sansai.Pattern}（{diff.Before.Sansai.Fortune}）→ {diff.After.Sansai.Pattern}（{diff.After.Sansai.Fortune}）"
                        : $"変化なし（{diff.Before.Sansai.Pattern}・{diff.Before.Sansai.Fortune}）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "陰陽配置", diff.InYouChanged
                        ? $"{diff.Before.InYou.Pattern}（{diff.Before.InYou.Fortune}）→ {diff.After.InYou.Pattern}（{diff.After.InYou.Fortune}）"
                        : $"変化なし（{diff.Before.InYou.Pattern}・{diff.Before.InYou.Fortune}）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "総合判定", $"{diff.Before.OverallFortune} → {diff.After.OverallFortune}（{diff.OverallDirection}）");
                });

                // The three counts are printed as the diff reports them; this method does not
                // recompute or cross-check them.
                column.Item().PaddingTop(10).Text($"※ 五格{diff.ChangedGridCount}件中、改善{diff.ImprovedGridCount}件・悪化{diff.WorsenedGridCount}件の変化です。既存の吉凶判定（5段階）の順位比較のみで、新しい判定基準は用いていません。").FontSize(8.6f).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>凶数アラートの解消・新規・残存を比較するページ（3ページ目）。</summary>
    public static void AddAlertDiffPage(IDocumentContainer container, PdfReportContext ctx, NameDiffResult diff)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "凶数アラートの変化", "五格の凶・大凶の増減");

                // The three groups always appear in this order, and each prints its own fallback
                // sentence when its list is empty, so no heading is left without content below it.
                AddAlertGroup(column, p, "解消された凶数", diff.ResolvedAlerts, "この変更で解消される凶数はありません。");
                AddAlertGroup(column, p, "新たに生じる凶数", diff.NewAlerts, "この変更で新たに生じる凶数はありません。");
                AddAlertGroup(column, p, "変わらず残る凶数", diff.RemainingAlerts, "変わらず残る凶数はありません。");

                column.Item().PaddingTop(10).Text("※ 凶数の抽出・アドバイスは既存の凶数アラート判定をそのまま用いています。新しい吉凶ルールは追加していません。").FontSize(8.6f).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Writes a group title, then either the empty text alone or one shaded, bordered line per
    /// alert in the list's order; the early return skips the loop for an empty list.
    /// </summary>
    private static void AddAlertGroup(ColumnDescriptor column, PdfPalette p, string title, IReadOnlyList<KyokusuAlert> alerts, string emptyText)
    {
        column.Item().PaddingTop(12).Text(title).FontSize(11).SemiBold().FontColor(p.Navy);

        if (alerts.Count == 0)
        {
            column.Item().PaddingTop(4).Text(emptyText).FontSize(9.6f).FontColor(p.SubInk);
            return;
        }

        foreach (var alert in alerts)
        {
            column.Item().PaddingTop(4).Background(p.Washi).Border(0.7f).BorderColor(p.Line).Padding(7).Text($"{alert.KindName}（{alert.StageName}）　{alert.Strokes}画　{alert.Fortune}　{alert.Advice}").FontSize(9.2f).LineHeight(1.5f);
        }
    }

    /// <summary>
    /// Only the exact strings for improved and worsened get Navy and Enji; any other value,
    /// including an unchanged direction or unexpected text, falls back to SubInk.
    /// </summary>
    private static string DirectionColor(PdfPalette p, string direction) => direction switch
    {
        "改善" => p.Navy,
        "悪化" => p.Enji,
        _ => p.SubInk
    };
}
