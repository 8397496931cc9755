/*
 * Static page builders that append pages to a QuestPDF container owned by the caller, using its
 * shared PdfReportContext for palette, page setup, heading and footer. The correlation page draws
 * one SVG chosen by index from a list. The three guide methods differ only in the group name and
 * text they pass to one shared renderer. That renderer filters ReadingLineDto rows by Group and
 * adds a single page, whose column may flow onto further pages, only when something matches.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SeimeiHandanPro.Pdf;

// 五格詳細ガイド拡張の PDF 出力（相関図・81数理ガイド・三才ガイド・領域リーディング）。
// 項目は呼び出し側で用意済みなので、ここでは描画に専念する。
internal static class GokakuGuideSections
{
    // 相関図は呼び出し側で SVG 文字列を用意して 1 つずつ渡す。
    public static void AddCorrelationPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<string> svgs,
        int svgIndex)
    {
        // Returns without adding a page when the list is null, the index is past the end, or the
        // chosen SVG is blank.
        if (svgs is null || svgIndex >= svgs.Count || string.IsNullOrWhiteSpace(svgs[svgIndex]))
            return;

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "五格相関図", "天格・人格・地格・外格・総格の画数・81数理・吉凶と、三才の五行の相生相剋を1枚で示す図");
                // The SVG is centred and scaled into a fixed 404-point width inside the framed
                // box.
                column.Item().PaddingTop(8).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .AlignCenter().Width(404).Svg(svgs[svgIndex]);
                column.Item().PaddingTop(10).Text(
                        "※ 独自の可視化です。特定の流派固有の図法ではありません。三才の相生相剋は既存の判定に基づきます。")
                    .FontSize(9f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 該当項目が無い場合はページを出さない。
    public static void AddSuuri81GuidePages(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<ReadingLineDto> lines)
    {
        // The group string must equal the Group value set on the lines exactly, because the
        // renderer compares with ==.
        AddNarrativeGroupPages(container, ctx, lines, "81数理完全ガイド", "81数理完全ガイド",
            "該当する数（人格・総格・地格・外格・天格の81数理）だけを、5つの観点で深掘りします");
    }

    // 該当項目が無い場合はページを出さない。
    public static void AddSansaiGuidePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<ReadingLineDto> lines)
    {
        // Despite the method name, a long list of matching lines can flow onto more than one page.
        AddNarrativeGroupPages(container, ctx, lines, "三才完全ガイド", "三才完全ガイド",
            "天格→人格→地格の五行のつながりと、五行の相生相剋の基本を整理します");
    }

    // 見出しは「領域リーディング」とする。
    public static void AddDomainReadingPages(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<ReadingLineDto> lines)
    {
        AddNarrativeGroupPages(container, ctx, lines, "領域リーディング", "領域リーディング",
            "五格を人生の領域（家庭・幼少期・仕事・対人・晩年）に対応させて読み解きます");
    }

    // 指定グループの項目を「見出し→本文」の組で並べ、該当が無ければページを出さない共通の描画。
    private static void AddNarrativeGroupPages(
        IDocumentContainer container,
        PdfReportContext ctx,
        IReadOnlyList<ReadingLineDto> lines,
        string group,
        string title,
        string subtitle)
    {
        // Keeps the callers' line order, and a comparison with == is ordinal and case-sensitive.
        var rows = lines.Where(l => l.Group == group).ToList();
        if (rows.Count == 0)
            return;

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                // Each row's Value becomes a navy sub-heading and its Note the body text beneath
                // it.
                foreach (var item in rows)
                {
                    column.Item().PaddingTop(13).Text(item.Value).FontSize(10.6f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(item.Note).FontSize(9.8f).FontColor(p.Ink).LineHeight(1.6f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
