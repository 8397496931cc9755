/*
 * Builds and writes a three-section PDF comparing one name's five stroke grids and overall verdict
 * across counting schools, then returns where the file was written and its measurements. Export
 * validates the request, makes sure the output folder and bundled fonts exist, and builds one
 * shared context from profile, trial flag, font and theme. The three page builders receive that
 * same context so palette, font and footer stay consistent. Page order is fixed: cover, comparison
 * table with per-school notes, then closing disclaimer.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

public sealed class RuleSetComparisonPdfExporter : IRuleSetComparisonPdfExporter
{
    /// <summary>
    /// Registered under FontName from the app's resources/fonts folder, so the document's text can
    /// resolve the family by that name.
    /// </summary>
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;

    public RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request)
    {
        // Both checks run before any directory or file is touched, so a blank name or folder
        // leaves the disk unchanged.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("CustomerName is required.", nameof(request));
        }
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory succeeds when the folder already exists, so repeated exports into one
        // folder are fine.
        Directory.CreateDirectory(request.OutputDirectory);
        // Must run before Document.Create, because the pages refer to FontName when they are
        // rendered.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // Without a profile the default branding is used, and the closing page reads its
        // disclaimer from it.
        var profile = request.Profile ?? SeimeiHandanBranding.DefaultProfile;
        // The two trial-marking strings are handed to the context along with IsTrial; the shared
        // page helpers decide where they appear.
        var ctx = new PdfReportContext(profile, request.IsTrial, FontName, SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
        var entries = request.Entries;

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.CustomerName, entries.Count);
            AddComparisonTable(container, ctx, entries);
            AddClosingPage(container, ctx, request.CustomerName);
        });

        // The timestamp goes down to seconds, so exports for one customer a second or more apart
        // get different names. MakeSafeFileName sanitises the whole string, customer name
        // included.
        var safeName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_流派比較レポート.pdf");
        var path = Path.Combine(request.OutputDirectory, safeName);
        document.GeneratePdf(path);
        // The size and page count are read back from the written file, not estimated from the
        // document model.
        var info = new FileInfo(path);

        return new RuleSetComparisonPdfResult(path, info.Length, PdfPageCounter.Count(path), DateTimeOffset.Now, $"流派比較レポート（{request.CustomerName}・{entries.Count}流派）を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, string customerName, int count)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle embeds the school count, so an empty entry list still renders and
                // reads as zero schools.
                PdfReportComponents.AddHeading(column, ctx, "流派比較レポート", $"「{customerName}」を{count}流派（画数モード）で再計算し、五格・総合判定の違いを一覧できる資料");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Fixed 120pt key column with the value column taking the remaining width.
                        c.ConstantColumn(120);
                        c.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象", customerName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "比較流派数", $"{count} 流派");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("姓名判断には、旧字体/新字体・部首の数え方（康熙字典の独立画数か、通常の画数か）・霊数の有無・外格の求め方など、いくつかの流派差があります。本書は、同じ氏名を各流派の画数ルールで計算し直したときに、五格・総合判定がどう変わるかを一覧にまとめたものです。画数モードの違いがそのまま数値差として現れることが、本レポートの価値です。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddComparisonTable(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonPdfEntry> entries)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "流派別　五格の一覧", "同じ氏名を各流派の画数ルールで計算した結果");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // The name column takes whatever width the fixed columns leave: five 38pt
                        // stroke columns plus a 48pt verdict column. These seven columns must
                        // match the seven header titles and the seven cells added per row.
                        c.RelativeColumn(1.6f);
                        c.ConstantColumn(38);
                        c.ConstantColumn(38);
                        c.ConstantColumn(38);
                        c.ConstantColumn(38);
                        c.ConstantColumn(38);
                        c.ConstantColumn(48);
                    });

                    // A table header is repeated by QuestPDF when the table runs onto another
                    // page.
                    table.Header(header =>
                    {
                        foreach (var title in new[] { "流派", "天", "人", "地", "外", "総", "総合" })
                        {
                            header.Cell().Background(p.Navy).Padding(4).Text(title).FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });

                    // Cells fill the grid left to right, so each entry must add exactly seven
                    // cells in column order. One extra or missing cell shifts every later row.
                    for (var i = 0; i < entries.Count; i++)
                    {
                        var e = entries[i];
                        // Odd indices get the washi tint: index 0 is white, index 1 tinted, index
                        // 2 white, and so on.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.DisplayName).FontSize(9).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Heaven.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Person.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Earth.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Outer.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Total.ToString()).FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(e.Overall).FontSize(9).SemiBold().FontColor(p.Enji);
                    }
                });

                column.Item().PaddingTop(16).Text("流派別の特徴").FontSize(11).SemiBold().FontColor(p.Navy);
                // Gives one boxed paragraph per school in the same order as the table rows,
                // separated from its memo by a full-width space.
                foreach (var e in entries)
                {
                    column.Item().PaddingTop(6).Background(p.Washi).Border(0.7f).BorderColor(p.Line).Padding(7)
                        .Text($"{e.DisplayName}　{e.DifferenceMemo}").FontSize(9.2f).LineHeight(1.5f);
                }

                column.Item().PaddingTop(12).Text("※ 各流派とも既存の計算エンジンで実際に再計算した結果です。新しい判定基準は追加していません。").FontSize(8.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string customerName)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって");

                column.Item().PaddingTop(12)
                    .Text($"「{customerName}」の五格は、採用する流派（画数モード）によって数値・吉凶判定が変わることがあります。どの流派が正しいというものではなく、鑑定士が採用する流派に沿ってご案内ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer comes first, then a fixed reproduction notice on its
                // own line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
