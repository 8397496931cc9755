/*
 * Builds a lifetime reading PDF for one name chart and writes it to a timestamped file in the
 * requested directory. Export checks the request, registers the bundled fonts and builds one
 * PdfReportContext that every page uses. BuildDocument then emits the cover, the chapter list, an
 * optional custom message page and a closing page. The chapter list is reordered and filtered by
 * stored layout settings. Each chapter is a keyed descriptor wrapping a render delegate, so
 * settings can move or drop chapters without touching their rendering. Most pages read either
 * request.SummaryLines filtered by group name or the chart's grids directly.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Learning;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Core.Services;

namespace SeimeiHandanPro.Pdf;

/// <summary>一生鑑定書（生涯サイクルの全展開版）のPDF出力。5格の要約＋人生5段階の各章＋総合所見。</summary>
public sealed class SeimeiLifetimeReportPdfExporter : ISeimeiLifetimeReportPdfExporter
{
    /// <summary>
    /// Name under which the bundled font files are registered and which the context carries to
    /// every page, so both uses must stay identical.
    /// </summary>
    private const string FontName = "SeimeiMincho";

    /// <summary>
    /// Looked up under resources/fonts in the application base directory on every export.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    };

    private const bool IsPremiumBuild = true;

    /// <summary>
    /// When null, LoadLayoutSettings yields null, so chapters keep their default order and no
    /// custom chapter is added.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    public SeimeiLifetimeReportPdfExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    public SeimeiLifetimeReportPdfResult Export(SeimeiLifetimeReportPdfRequest request)
    {
        // Both checks run before any directory or file is touched, so a rejected request leaves
        // the disk unchanged.
        if (request.Chart is null) throw new ArgumentException("Chart is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));

        // CreateDirectory does nothing when the directory already exists, so repeated exports into
        // one folder proceed normally.
        Directory.CreateDirectory(request.OutputDirectory);
        // The local-time stamp has one-second resolution, so exports of the same display name made
        // in different seconds get distinct file names.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.Chart.DisplayName}_{DateTime.Now:yyyyMMdd_HHmmss}_一生鑑定書.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);

        // Fonts are registered before the document is built because the context created next hands
        // FontName to the page styling.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A missing profile falls back to the default branding profile; the two trailing strings
        // are the trial marker texts passed alongside IsTrial.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Read once per export and shared by chapter ordering and the custom chapter, so both see
        // the same snapshot.
        var layoutSettings = LoadLayoutSettings();
        var document = BuildDocument(request, ctx, layoutSettings);
        // The file must exist on disk before its length is read back for the result.
        document.GeneratePdf(outputPath);
        var byteCount = new FileInfo(outputPath).Length;
        return new SeimeiLifetimeReportPdfResult(outputPath, byteCount, DateTimeOffset.Now, "一生鑑定書（PDF）を作成しました。");
    }

    private ReportLayoutSettings? LoadLayoutSettings()
    {
        return _layoutStore?.Load();
    }

    /// <summary>
    /// Settings order wins: each key counts only at its first occurrence, and disabled keys are
    /// dropped. Unknown keys are ignored, and descriptors never mentioned in settings are appended
    /// in default order. Example: default A,B,C,D with settings C(on), A(off), C(off), X(on) gives
    /// C,B,D. A stays out because it was marked seen, the second C is skipped, and X matches
    /// nothing.
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(List<ChapterDescriptor> all, IReadOnlyList<ReportChapterSetting>? settings)
    {
        // Returns the default list itself rather than a copy when there is nothing to apply.
        if (settings is null || settings.Count == 0) return all;
        // ToDictionary throws on a repeated key, so every key in BuildChapterDescriptors must be
        // unique.
        var byKey = all.ToDictionary(d => d.Key);
        var seen = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        foreach (var s in settings)
        {
            // Marking a key seen before the Enabled check is what stops a disabled chapter from
            // reappearing in the appending loop below.
            if (!seen.Add(s.Key)) continue;
            if (!s.Enabled) continue;
            if (byKey.TryGetValue(s.Key, out var d)) ordered.Add(d);
        }
        foreach (var d in all)
        {
            // Here seen only filters out keys already handled by settings; chapters absent from
            // settings keep their relative default order.
            if (!seen.Add(d.Key)) continue;
            ordered.Add(d);  // 設定に無い新章は末尾に追加
        }
        return ordered;
    }

    private static void AppendCustomChapterIfPresent(IDocumentContainer container, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Without settings there is no custom chapter at all.
        if (layoutSettings is null) return;
        var title = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var body = (layoutSettings.CustomChapterBody ?? "").Trim();
        // Both trimmed title and body must be non-empty; a title with a whitespace-only body adds
        // no page.
        if (title.Length == 0 || body.Length == 0) return;
        AddCustomChapterPage(container, ctx, title, body);
    }

    private static Document BuildDocument(SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Descriptors are created and ordered outside Document.Create, so the layout decision is
        // fixed before any page is composed.
        var chapterDescriptors = BuildChapterDescriptors(request, ctx);
        var ordered = ApplyChapterLayout(chapterDescriptors, layoutSettings?.LifetimeChapters);
        return Document.Create(container =>
        {
            // The cover always comes first and the closing page always last; only the chapters
            // between them follow the settings.
            AddCoverPage(container, request, ctx);
            for (var i = 0; i < ordered.Count; i++)
            {
                // 体験版は第3〜9章をロック警告ページに差し替える（SeimeiLifetimeReportPdfRequest.IsTrial）。
                if (ctx.IsTrial && i is >= 2 and <= 8) AddLockedChapterPage(container, ctx, i + 1);
                else ordered[i].Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, BuildClosingReadingText(request.Chart), "総合所見");
        });
    }

    private static List<ChapterDescriptor> BuildChapterDescriptors(SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        // The same summary lines feed the tables, the guides and the domain readings, each
        // selecting its own groups.
        var lines = request.SummaryLines;
        // 一生の見取り図（テーブル＋チャート図）
        return new List<ChapterDescriptor>(15)
        {
            new ChapterDescriptor("overview-table", c =>
                PdfReportComponents.AddGroupTablePage(c, ctx, "一生の見取り図", "五格・三才・陰陽の要約",
                    lines, new[] { "一生の見取り図" })),
            new ChapterDescriptor("overview-chart", c => AddOverviewChartPage(c, request, ctx)),
            new ChapterDescriptor("gokaku-correlation", c => GokakuGuideSections.AddCorrelationPage(c, ctx, request.ChartSvgs, 1)),
            new ChapterDescriptor("suuri81-guide", c => GokakuGuideSections.AddSuuri81GuidePages(c, ctx, lines)),
            new ChapterDescriptor("sansai-guide", c => GokakuGuideSections.AddSansaiGuidePage(c, ctx, lines)),
            new ChapterDescriptor("domain-reading", c => GokakuGuideSections.AddDomainReadingPages(c, ctx, lines)),
            // 人生五段階（五運）総覧
            new ChapterDescriptor("life-stage-table", c =>
                PdfReportComponents.AddGroupTablePage(c, ctx, "人生五段階（五運）総覧",
                    "地格=初年運・人格=主運・外格=助運・総格=晩年運・天格=祖運",
                    lines, new[] { "人生五段階（五運）" })),
            // 地格（初年運）
            new ChapterDescriptor("early-earth", c => AddLifeStageDeepDivePage(c, request, ctx, GridKind.Earth, "初年運（地格）")),
            // 人格（主運）
            new ChapterDescriptor("main-person", c => AddLifeStageDeepDivePage(c, request, ctx, GridKind.Person, "主運（人格）")),
            // 外格（助運）
            new ChapterDescriptor("support-outer", c => AddLifeStageDeepDivePage(c, request, ctx, GridKind.Outer, "助運（外格）")),
            // 総格（晩年運）
            new ChapterDescriptor("later-total", c => AddLifeStageDeepDivePage(c, request, ctx, GridKind.Total, "晩年運（総格）")),
            // 天格（祖運）
            new ChapterDescriptor("ancestral-heaven", c => AddLifeStageDeepDivePage(c, request, ctx, GridKind.Heaven, "祖運と家系（天格）")),
            // 画数と五格の計算ガイド
            new ChapterDescriptor("stroke-guide", c => AddCalculationGuidePages(c, request, ctx)),
            // 開運・命名・改名（凶数への指針＋吉数候補）
            new ChapterDescriptor("kaiun-naming", c => AddKaiunNamingPages(c, request, ctx)),
            // プロ限定 深読み統合ページ
            new ChapterDescriptor("premium-deep-dive",
                c => AddPremiumDeepDivePages(c, request, ctx))
        };
    }

    /// <summary>プロ限定　姓名判断極意　各部門の深読み統合ページ</summary>
    private static void AddPremiumDeepDivePages(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        // Pages come from summary lines grouped under fixed names, one page per group in the array
        // order below.
        var lines = request.SummaryLines;
        var p = ctx.Palette;
        var groupNames = new[]
        {
            "人格数理深読み", "総格数理深読み", "陰陽配置深読み", "地格数理深読み", "外格数理深読み",
            "三才パターン深読み", "音の響き深読み", "特殊数理深読み", "人生段階深読み", "命名テーマ深読み"
        };
        foreach (var groupName in groupNames)
        {
            var rows = lines.Where(l => l.Group == groupName).ToList();
            // A group with no matching lines produces no page, so empty SummaryLines adds nothing
            // for this chapter.
            if (rows.Count == 0) continue;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, groupName, "プロプレミアム限定の深読み解説（解説文庫）");
                    foreach (var row in rows)
                    {
                        // Each row prints its Value as a navy heading followed by its Note as body
                        // text.
                        column.Item().PaddingTop(14).Text(row.Value)
                            .FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        column.Item().PaddingTop(4).Text(row.Note)
                            .FontSize(9.6f).FontColor(p.Ink).LineHeight(1.62f);
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddCoverPage(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        PdfReportComponents.AddClassicCoverPage(
            container,
            ctx,
            request.Chart.DisplayName,
            "一生鑑定書",
            request.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                Title: "姓名判断　一　生　鑑　定　書",
                Subtitle: "―　五格・三才・陰陽で読み解く、生涯の見取り図　―",
                SubjectLabel: "名",
                KindLabel: "一生鑑定書　生涯サイクル全展開",
                Notes: "本書は姓名判断（熊崎式・五格法）に基づく鑑定の参考資料です。"));
    }

    private static void AddOverviewChartPage(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        var svgs = request.ChartSvgs;
        // Only the first SVG is drawn; a null or empty list or a blank first entry skips the page
        // rather than drawing an empty frame.
        if (svgs is null || svgs.Count <= 0 || string.IsNullOrWhiteSpace(svgs[0])) return;

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "五格・三才・陰陽の図", "姓名の画数から導いた五格と五行・陰陽の配置");
                // The fixed width of 404 sets the framed chart's size inside the page content
                // regardless of the SVG's own dimensions.
                column.Item().PaddingTop(8)
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .AlignCenter()
                    .Width(404)
                    .Svg(svgs[0]);
                column.Item().PaddingTop(10).Text("※ 図は五格の数理から自動生成したものです。画数の数え方・三才/陰陽の吉凶は流派により異なります。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>画数と五格の計算ガイド：各字の画数から総合までの計算過程を専用ページに描画</summary>
    private static void AddCalculationGuidePages(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        // Steps are drawn in the order Explain returns them, all within one page column that
        // QuestPDF continues onto further pages when it overflows.
        var steps = CalculationExplainer.Explain(request.Chart);
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "画数と五格の完全解説", "各字の画数から五格・81数理・三才・陰陽・総合まで、実際の計算過程をすべて開示");
                foreach (var step in steps)
                {
                    // Each step shows its index and title, the rule, the boxed derivation and
                    // finally the result in bold.
                    column.Item().PaddingTop(15).Element(e => PdfReportComponents.SectionHeading(e, ctx, $"手順{step.Index}　{step.Title}"));
                    column.Item().PaddingTop(5).Text(step.Rule).FontSize(9.6f).FontColor(p.SubInk).LineHeight(1.6f);
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8)
                        .Text(step.Derivation).FontSize(9.3f).FontColor(p.Ink).LineHeight(1.55f);
                    column.Item().PaddingTop(5).Text(step.Result).FontSize(10.3f).SemiBold().FontColor(p.Navy);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>開運・命名・改名ページ：凶数癖の解消戦略と、姓を固定して名を替えた吉数候補の提案</summary>
    private static void AddKaiunNamingPages(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx)
    {
        var chart = request.Chart;
        // Alerts and the summary are both derived from the chart; the summary box is drawn even
        // when there are no alerts.
        var alerts = KyokusuAdvisor.Extract(chart);
        var summary = KyokusuAdvisor.Summarize(chart);
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "開運と命名・改名指針", "凶数への向き合い方と、通称・改名で吉数を目指す候補");
                column.Item().PaddingTop(10)
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(summary).FontSize(10.3f).FontColor(p.Ink).LineHeight(1.6f);

                foreach (var alert in alerts)
                {
                    // Each alert line combines grid kind, stage, stroke count, lookup number and
                    // fortune, drawn in the accent colour before its advice.
                    column.Item().PaddingTop(13).Text($"{alert.KindName}（{alert.StageName}）　{alert.Strokes}画・No.{alert.LookupNumber}（{alert.Fortune}）")
                        .FontSize(10.6f).SemiBold().FontColor(p.Enji);
                    column.Item().PaddingTop(4).Text(alert.Advice).FontSize(9.8f).FontColor(p.Ink).LineHeight(1.6f);
                }

                // The candidate table and its note appear only when the request carries at least
                // one naming candidate.
                if (request.NamingCandidates.Count > 0)
                {
                    column.Item().PaddingTop(16).Text("吉数を目指す候補（上位・スコア順）").FontSize(11f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            // Eight columns matching the header order: given strokes, the five
                            // grids, the sansai pattern, then a relative summary column taking the
                            // remaining width.
                            columns.ConstantColumn(74);
                            columns.ConstantColumn(34); columns.ConstantColumn(34); columns.ConstantColumn(34);
                            columns.ConstantColumn(34); columns.ConstantColumn(34);
                            columns.ConstantColumn(64);
                            columns.RelativeColumn();
                        });
                        table.Header(header =>
                        {
                            foreach (var h in new[] { "名の画数", "天", "人", "地", "外", "総", "三才", "総評" })
                            {
                                header.Cell().Background(p.Navy).Padding(4)
                                    .Text(h).FontSize(8.4f).SemiBold().FontColor(Colors.White);
                            }
                        });
                        // At most eight candidates, in the order supplied; the paired index drives
                        // row shading.
                        var shown = request.NamingCandidates.Take(8)
                            .Select((candidate, index) => (candidate, index));
                        foreach (var (c, index) in shown)
                        {
                            // Rows alternate starting with white, so index 0 is white and index 1
                            // gets the washi fill.
                            var fill = index % 2 == 1 ? p.Washi : "#FFFFFF";
                            // Given-name strokes are joined with hyphens, e.g. strokes 5 and 12
                            // appear as 5-12.
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(string.Join("-", c.GivenStrokes)).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Grids.Heaven.Strokes.ToString()).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Grids.Person.Strokes.ToString()).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Grids.Earth.Strokes.ToString()).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Grids.Outer.Strokes.ToString()).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Grids.Total.Strokes.ToString()).FontSize(8.4f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Sansai.Pattern).FontSize(8.1f);
                            table.Cell().Background(fill).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(c.Summary).FontSize(8.1f);
                        }
                    });
                    column.Item().PaddingTop(9).Text("※ 姓を固定し、名の画数の組合せから五格・三才が吉になる候補を機械的に算出したものです。実際の命名・改名では、字の意味・読み・響き・字面の印象もあわせてご検討ください。")
                        .FontSize(9).FontColor(p.Navy);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>体験版で読めない章の代わりに出すロック警告ページ。</summary>
    private static void AddLockedChapterPage(IDocumentContainer container, PdfReportContext ctx, int chapterNo)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"第{chapterNo}章（製品版でご覧いただけます）");
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                    .Text("この章は体験版ではロックされています。ライセンスを認証すると、本章の鑑定内容がすべて出力されます。")
                    .FontSize(10.5f).FontColor(p.Ink).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddCustomChapterPage(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");
                // CRLF becomes LF, then every non-empty trimmed line is its own paragraph; e.g.
                // "a\r\n\r\n b" yields "a" and "b".
                var paragraphs = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // If splitting leaves nothing, the body is drawn as a single block so the page
                // never shows only a heading.
                if (paragraphs.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.62f);
                    return;
                }
                foreach (var paragraph in paragraphs)
                {
                    column.Item().PaddingTop(14).Text(paragraph).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.62f);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>生涯サイクル章を順序・出力/非出力を切替可能にするためのディスクリプタ。<see cref="Key"/>は<see cref="ReportChapterSetting.Key"/>と対応する。</summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);

    /// <summary>
    /// One page per grid kind. The heading combines the grid name with the stage name and age band
    /// from LifeStageMaster, plus strokes, lookup number and fortune label. The body holds the
    /// stage role, five dictionary sections and the chart-wide sansai and in-you reading. That last
    /// reading is the same on all five stage pages.
    /// </summary>
    private static void AddLifeStageDeepDivePage(IDocumentContainer container, SeimeiLifetimeReportPdfRequest request, PdfReportContext ctx, GridKind kind, string chapterTitle)
    {
        var chart = request.Chart;
        var grid = chart.Grids[kind];
        var stage = LifeStageMaster.For(kind);
        // The dictionary entry is keyed by LookupNumber, not Strokes; the heading shows both
        // because they are separate values.
        var dict = Kikkyo81Dictionary.Lookup(grid.LookupNumber);
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, chapterTitle, $"{grid.KindName}（{stage.StageName}・{stage.AgeBand}）　{grid.Strokes}画／No.{grid.LookupNumber}（{dict.FortuneLabel}）");
                column.Item().PaddingTop(10).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(stage.Role).FontSize(10.3f).FontColor(p.Ink).LineHeight(1.6f);
                // Local helper capturing the column so all five dictionary sections share one
                // title and body style.
                void section(string title, string body)
                {
                    column.Item().PaddingTop(13).Text(title).FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(body).FontSize(10).FontColor(p.Ink).LineHeight(1.62f);
                }
                section("総合運", dict.Overview);
                section("性格・気質", dict.Personality);
                section("家庭・対人", dict.Family);
                section("適職・仕事", dict.Career);
                section("注意点", dict.Caution);
                column.Item().PaddingTop(13).Text("三才・陰陽の影響").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).Text($"三才は{chart.Sansai.Pattern}（{chart.Sansai.Fortune}）：{chart.Sansai.Note}\n" +
                                                 $"陰陽は{chart.InYou.Pattern}（{chart.InYou.Fortune}）：{chart.InYou.Note}")
                    .FontSize(10).FontColor(p.Ink).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Quotes only the person and total grids plus sansai, in-you and overall fortune; the other
    /// three grids appear only in their stage chapters.
    /// </summary>
    private static string BuildClosingReadingText(SeimeiChart chart)
    {
        var grids = chart.Grids;
        return "【総合所見】\n" +
               $"人格（主運）は{grids.Person.Strokes}画（{grids.Person.Fortune}）、総格（晩年運）は{grids.Total.Strokes}画（{grids.Total.Fortune}）です。" +
               $"三才は{chart.Sansai.Pattern}（{chart.Sansai.Fortune}）、陰陽は{chart.InYou.Pattern}（{chart.InYou.Fortune}）で、総合は{chart.OverallFortune}です。" +
               "各時期の詳しい読みは、本書の人生五段階の各章をご覧ください。";
    }
}
