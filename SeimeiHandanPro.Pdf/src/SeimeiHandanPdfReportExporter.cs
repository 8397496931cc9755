/*
 * Turns a ReportExportRequest into a multi-page QuestPDF document, then either writes it to a PDF
 * file or rasterizes each page to PNG bytes for preview. Both entry points validate the request,
 * register the bundled fonts, build a PdfReportContext, load optional layout settings and then
 * call BuildDocument. BuildDocument picks one of five builders by ReportExportKind. Every builder
 * opens with the shared cover page and ends with a closing page, and fills the middle with group
 * tables, chart pages drawn from request.ChartSvgs and reading narrative pages. Only the standard
 * report applies the stored chapter order and the custom practitioner chapter.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>
/// Export and preview share the same validation, context setup and BuildDocument call, so a preview
/// shows the same pages the exported PDF would contain.
/// </summary>
public sealed class SeimeiHandanPdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// Family name under which the bundled font files are registered; the same name goes into every
    /// PdfReportContext.
    /// </summary>
    private const string FontName = "SeimeiMincho";
    private const bool IsPremiumBuild = true;
    /// <summary>
    /// Heading argument given to AddClosingPage by the standard, summary and naming reports.
    /// Business reports use BusinessSummaryHeading, and compatibility passes its own literal.
    /// </summary>
    private const string SummaryHeading = "総合";
    private const string BusinessSummaryHeading = "事業運の総評";
    /// <summary>
    /// When no store is supplied, no layout settings are loaded, and the standard report keeps its
    /// default chapter order and adds no custom chapter.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    public SeimeiHandanPdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// All work runs synchronously and is returned as an already completed Task.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        // The customer name becomes the first part of the file name and is shown on the cover, so
        // it must be non-blank.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Cancellation is checked only here. Once the directory is created and generation starts,
        // the export runs to the end.
        cancellationToken.ThrowIfCancellationRequested();
        // Creates any missing intermediate directories and does nothing if the directory already
        // exists.
        Directory.CreateDirectory(request.OutputDirectory);

        // The same label is used in the file name and in the result message. Standard and any
        // unlisted kind fall to the default label, matching the default branch of BuildDocument.
        var kindLabel = request.Kind switch
        {
            ReportExportKind.Summary => "要約版鑑定書",
            ReportExportKind.NamingSupport => "命名サポート候補一覧",
            ReportExportKind.Compatibility => "相性鑑定書",
            ReportExportKind.BusinessName => "事業運鑑定書",
            _ => "標準版鑑定書"
        };
        // For customer "山田太郎" exporting a standard report at 14:05:09, the raw name is
        // "山田太郎_<yyyyMMdd>_140509_標準版鑑定書.pdf" before MakeSafeFileName. The timestamp has
        // one-second resolution, so names for the same customer and kind differ only when the
        // exports are at least a second apart.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_{kindLabel}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);

        // Fonts are registered from resources/fonts under the application base directory before
        // any document is built, because the context refers to them by FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        // A null profile falls back to the default branding. The theme id is resolved to a design
        // theme, and the two trailing strings are the trial-mode texts handed to the context
        // together with IsTrial.
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Settings are read again on every call, so a change saved to the store affects the next
        // export.
        var layoutSettings = LoadLayoutSettings();

        var document = BuildDocument(request, ctx, layoutSettings);
        // Writes the whole document to outputPath before the method returns.
        document.GeneratePdf(outputPath);

        // The size reported in the result is read back from the file that was just written.
        var fileInfo = new FileInfo(outputPath);
        // This timestamp is taken after generation, so it can differ from the time embedded in the
        // file name.
        return Task.FromResult(new ReportExportResultDto(
            outputPath,
            fileInfo.Length,
            DateTimeOffset.Now,
            $"{kindLabel}（PDF）を作成しました。"));
    }

    /// <summary>
    /// Returns null when no store was supplied.
    /// </summary>
    private ReportLayoutSettings? LoadLayoutSettings() => _layoutStore?.Load();

    // 深読みセクションを除外した本文を返す
    public static string ExcludeDeepDiveSections(string readingText)
    {
        // Null, empty or whitespace-only text is returned unchanged, so null stays null.
        if (string.IsNullOrWhiteSpace(readingText))
        {
            return readingText;
        }

        // Splits the text into ordered heading/body sections, drops every section whose heading
        // contains the deep-dive marker (ordinal substring match) and rebuilds the rest as
        // "【heading】\nbody" blocks joined by blank lines. If the splitter yields "総合" with body
        // "A" and "深読み：人格" with body "B", the result is "【総合】\nA". The output is always rebuilt in
        // this form, even when nothing is removed.
        var sections = PdfReportComponents.SplitReadingTextOrdered(readingText);
        var filtered = sections.Where(s => !s.Heading.Contains("深読み", StringComparison.Ordinal));
        return string.Join("\n\n", filtered.Select(s => $"【{s.Heading}】\n{s.Body}"));
    }

    /// <summary>
    /// Only the standard report receives layoutSettings; the other kinds have a fixed page order.
    /// </summary>
    private static Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        return request.Kind switch
        {
            ReportExportKind.Summary => BuildSummary(request, ctx),
            ReportExportKind.NamingSupport => BuildNamingCandidates(request, ctx),
            ReportExportKind.Compatibility => BuildCompatibility(request, ctx),
            ReportExportKind.BusinessName => BuildBusinessFortune(request, ctx),
            _ => BuildStandard(request, ctx, layoutSettings)
        };
    }

    /// <summary>
    /// Reorders chapters by the stored settings. The first entry for a key decides its place.
    /// Disabled keys are dropped, and unknown keys are ignored. Chapters the settings never mention
    /// are appended in default order. Example: all = [a,b,c,d], settings = [c on, a off, c on, x
    /// on]. c goes first, a is removed, the second c and x add nothing, then b and d follow, giving
    /// [c,b,d].
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(List<ChapterDescriptor> all, IReadOnlyList<ReportChapterSetting>? settings)
    {
        if (settings is null || settings.Count == 0)
        {
            return all;
        }

        // ToDictionary throws on duplicate keys, so every descriptor key in the list must be
        // unique.
        var lookup = all.ToDictionary(d => d.Key);
        var seen = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        foreach (var setting in settings)
        {
            // seen.Add runs before the other tests, so a disabled or unknown key is still
            // recorded. That keeps a disabled chapter out of the append loop below and makes later
            // duplicates of any key no-ops.
            if (seen.Add(setting.Key) && setting.Enabled && lookup.TryGetValue(setting.Key, out var descriptor))
            {
                ordered.Add(descriptor);
            }
        }

        // Chapters not named in the settings keep their default relative order and come after all
        // configured ones.
        foreach (var descriptor in all)
        {
            if (seen.Add(descriptor.Key))
            {
                ordered.Add(descriptor);
            }
        }

        return ordered;
    }

    /// <summary>
    /// Adds the practitioner message page only when layout settings exist and both the title and
    /// the body are non-blank after trimming.
    /// </summary>
    private static void AppendCustomChapterIfPresent(IDocumentContainer container, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        if (layoutSettings is null)
        {
            return;
        }

        var customTitle = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var customBody = (layoutSettings.CustomChapterBody ?? "").Trim();
        if (customTitle.Length == 0 || customBody.Length == 0)
        {
            return;
        }

        AddCustomChapterPage(container, ctx, customTitle, customBody);
    }

    /// <summary>
    /// Normalizes CRLF to LF, splits on LF, trims each line and drops blank ones. Each remaining
    /// line becomes its own paragraph with 14pt top padding, in ink colour.
    /// </summary>
    private static void AddCustomChapterPage(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");
                var lines = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // From AppendCustomChapterIfPresent the body always has a non-blank line, so this
                // branch is reached only when the method is called with a blank body.
                if (lines.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                    return;
                }

                foreach (var line in lines)
                {
                    column.Item().PaddingTop(14).Text(line).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// File names resolved inside the resources/fonts directory passed to EnsureRegistered.
    /// </summary>
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };

    /// <summary>
    /// Key is matched against ReportChapterSetting.Key. Render adds the chapter's pages only when
    /// it is invoked inside Document.Create.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);

    /// <summary>
    /// Same validation and context setup as ExportAsync, except that no output directory is needed
    /// because nothing is written to disk. The result holds one PNG byte array per page, in page
    /// order.
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        cancellationToken.ThrowIfCancellationRequested();
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        var ctx = new PdfReportContext(
            request.Profile ?? SeimeiHandanBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SeimeiHandanProPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");
        var layoutSettings = LoadLayoutSettings();
        // Preview pages are rasterized at 150 DPI as high-quality PNG; raising RasterDpi enlarges
        // every returned image.
        var settings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High
        };
        var images = BuildDocument(request, ctx, layoutSettings).GenerateImages(settings);
        // Materializes the generated images into a list so the returned collection is complete
        // before the task finishes.
        return Task.FromResult<IReadOnlyList<byte[]>>(images.ToList());
    }

    // ---- 標準版：総合鑑定 ----
    private static Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Every chapter descriptor is built first and then filtered and reordered. The cover is
        // always first, and the custom chapter and closing page always come after the chapters,
        // whatever the layout says.
        var allDescriptors = BuildStandardChapterDescriptors(request, ctx);
        var ordered = ApplyChapterLayout(allDescriptors, layoutSettings?.StandardChapters);
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "標準版　総合鑑定");
            foreach (var descriptor in ordered)
            {
                descriptor.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, layoutSettings);
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.Lines;
        // The keys here are the identifiers stored in the layout settings. Renaming one makes
        // stored entries for it unknown, and the chapter is then appended after the configured
        // ones. The lambdas capture request and ctx and run only when a chapter is rendered.
        return new List<ChapterDescriptor>
        {
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("grid-table", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五格の数理", "天格・人格・地格・外格・総格と81数理の吉凶", lines, GridGroups)),
            new("sansai-inyou-table", c => PdfReportComponents.AddGroupTablePage(c, ctx, "三才・陰陽の配置", "三才（天人地の五行）と陰陽の並びの吉凶", lines, SansaiGroups.Concat(InYouGroups).ToArray())),
            new("life-stage-table", c => PdfReportComponents.AddGroupTablePage(c, ctx, "五運（年代運）", "五格を人生の時期（祖運・初年運・主運・助運/社会運・晩年運）に対応させた運勢", lines, new[] { "五運" })),
            new("chart", c => AddChartPage(c, request, ctx)),
            new("gokaku-correlation", c => GokakuGuideSections.AddCorrelationPage(c, ctx, request.ChartSvgs, 3)),
            new("suuri81-guide", c => GokakuGuideSections.AddSuuri81GuidePages(c, ctx, lines)),
            new("sansai-guide", c => GokakuGuideSections.AddSansaiGuidePage(c, ctx, lines)),
            new("domain-reading", c => GokakuGuideSections.AddDomainReadingPages(c, ctx, lines)),
            new("narrative", c => PdfReportComponents.AddReadingNarrativePages(c, ctx, request.ReadingText, "鑑定本文", "五格・三才・陰陽が物語る、性質・運勢・対人のすべて")),
        };
    }

    // ---- 要約版：要点のみ ----
    private static Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        // The narrative gets the reading text with deep-dive sections removed, plus a list of
        // heading keywords as its section argument. The closing page still receives the unfiltered
        // text.
        var lines = request.Lines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "要約版　鑑定書");
            PdfReportComponents.AddGroupTablePage(container, ctx, "五格と三才の要点", "人格・総格を軸に、五格と三才・陰陽の吉凶を一覧",
                lines, new[] { "五格", "天格", "人格", "地格", "外格", "総格", "三才", "陰陽" });
            PdfReportComponents.AddReadingNarrativePages(container, ctx, ExcludeDeepDiveSections(request.ReadingText),
                "本質と活かし方", "あなたの軸となる性質と運勢の指針",
                new[] { "総合所見", "総評", "人格", "主運", "総格", "性格", "才能", "適職", "開運" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    // ---- 命名候補一覧 ----
    private static Document BuildNamingCandidates(ReportExportRequest request, PdfReportContext ctx)
    {
        // Page order is fixed: cover, naming intro, candidate table, chart page (skipped when
        // there is no usable SVG), filtered narrative, closing page.
        var lines = request.Lines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "命名サポート　候補一覧");
            AddNamingIntroPage(container, request, ctx);
            PdfReportComponents.AddGroupTablePage(container, ctx, "命名サポート 候補一覧", "姓を固定し、五格・三才が吉になる名の画数組合せ",
                lines, NamingGroups);
            AddNamingChartPage(container, request, ctx);
            PdfReportComponents.AddReadingNarrativePages(container, ctx, ExcludeDeepDiveSections(request.ReadingText),
                "候補の読み解きと進め方", "数理の意味と、最終決定までの考え方",
                new[] { "命名", "候補", "総合所見", "総評", "進め方", "注意", "開運" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, SummaryHeading);
        });
    }

    // ---- 相性（二人の姓名判断）----
    private static Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        // Unlike the summary, naming and business reports, the narrative here keeps the deep-dive
        // sections. The closing page uses its own heading literal instead of SummaryHeading.
        var lines = request.Lines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");
            PdfReportComponents.AddGroupTablePage(container, ctx, "二人の五格と相性", "それぞれの五格（天格・人格・地格・外格・総格）・三才と、その相性の対照（参考値）",
                lines, CompatibilityGroups);
            AddCompatibilityChartPage(container, request, ctx);
            PdfReportComponents.AddReadingNarrativePages(container, ctx, request.ReadingText,
                "相性の読み解き", "二つの姓名が織りなす関係性",
                new[] { "総合所見", "総評", "相性", "人格", "総格", "三才", "恋愛", "結婚", "つきあい方" });
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, "総合所見");
        });
    }

    // ---- 事業運（会社名・屋号・店名）----
    private static Document BuildBusinessFortune(ReportExportRequest request, PdfReportContext ctx)
    {
        // The narrative gets the filtered text but no heading keyword list. The closing page uses
        // BusinessSummaryHeading.
        var lines = request.Lines;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "事業運　鑑定");
            AddBusinessInfoPage(container, request, ctx);
            PdfReportComponents.AddGroupTablePage(container, ctx, "事業運の数理", "社名・屋号の総画数（81数理）を中心に、各字の画数と五行",
                lines, BusinessGroups);
            PdfReportComponents.AddReadingNarrativePages(container, ctx, ExcludeDeepDiveSections(request.ReadingText),
                "事業運の読み解き", "総画数の数理が示す、事業・商いの傾向と活かし方");
            PdfReportComponents.AddClosingPage(container, ctx, request.ReadingText, BusinessSummaryHeading);
        });
    }

    /// <summary>
    /// Here CustomerName holds the business or shop name. Unlike the personal info page, no theme
    /// row is shown, and the method text describes the total-stroke basis.
    /// </summary>
    private static void AddBusinessInfoPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "社名・屋号", request.CustomerName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定種別", "事業運（社名・屋号・店名）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "数理基準", "総画数の81数理を中心に、補助で先頭字・末尾字を併記");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(
                    "会社名・屋号・店名の事業運は、名称の総画数を81数理に当てはめ、その吉凶と五行から、事業・商いの傾向を読み解きます。" +
                    "中心となるのは総画数の数理で、補助として先頭字・末尾字の画数も見ます。" +
                    "実際の名称決定では、画数のほか、読みやすさ・覚えやすさ・字面の印象・事業内容との相性も合わせてご検討ください。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Group labels handed to AddGroupTablePage together with request.Lines. The standard report
    /// uses the sansai and in-you arrays joined together on one page.
    /// </summary>
    private static readonly string[] GridGroups = { "五格", "天格", "人格", "地格", "外格", "総格" };
    private static readonly string[] SansaiGroups = { "三才" };
    private static readonly string[] InYouGroups = { "陰陽" };
    private static readonly string[] NamingGroups = { "命名", "命名候補", "候補" };
    private static readonly string[] CompatibilityGroups = { "相性", "五格", "天格", "人格", "地格", "外格", "総格", "三才" };
    private static readonly string[] BusinessGroups = { "事業運", "総画", "81数理", "五行", "画数" };

    /// <summary>
    /// Every report kind uses the same classic cover content; only KindLabel changes, taking the
    /// subtitle each builder passes.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string subtitle)
    {
        PdfReportComponents.AddClassicCoverPage(container, ctx, request.CustomerName, request.Theme, request.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                Title: "姓　名　判　断　鑑　定　書",
                Subtitle: "―　五格・三才・陰陽が照らす、名前の力　―",
                SubjectLabel: "名",
                KindLabel: subtitle,
                Notes: "本書は姓名判断（熊崎式・五格法）に基づく鑑定の参考資料です。"
            ));
    }

    /// <summary>
    /// Key/value table in a fixed 120pt label column and a flexible value column, then an
    /// explanatory note on washi background.
    /// </summary>
    private static void AddBasicInfoPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "数理基準", "81数理（霊数補正込み・三才125通り・陰陽配列）");
                    // The creation date comes from the local clock when the page is built, so an
                    // export and a preview made on different days show different dates.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(
                    "姓名判断（熊崎式・五格法）は、姓名の画数から天格・人格・地格・外格・総格の五格を立て、" +
                    "81の数理の吉凶、三才（天・人・地の五行の組合せ）、陰陽（画数の奇偶の並び）から、" +
                    "性質・運勢・対人の傾向を読み解きます。画数の数え方や旧字体の扱い、三才・陰陽の吉凶判断は" +
                    "流派により異なるため、本書では上記の流派設定で計算しています。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Adds no page when ChartSvgs is null or empty. The first SVG is drawn centred at 404pt width.
    /// Unlike the naming and compatibility chart pages, a blank first string is not checked here.
    /// </summary>
    private static void AddChartPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx)
    {
        var svgs = request.ChartSvgs;
        if (svgs is null || svgs.Count <= 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "五格・三才・陰陽の図", "姓名の画数から導いた五格と五行・陰陽の配置");
                column.Item().PaddingTop(8).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).AlignCenter().Width(404)
                    .Svg(svgs[0]);
                // The second and third SVGs share a row below the main chart; the third is
                // considered only when a second exists.
                if (svgs.Count > 1)
                {
                    column.Item().PaddingTop(10).Row(row =>
                    {
                        row.RelativeItem().Column(col =>
                        {
                            col.Item().Text("三才の配置").FontSize(11f).SemiBold().FontColor(p.Navy);
                            col.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8)
                                .Svg(svgs[1]);
                        });
                        if (svgs.Count > 2)
                        {
                            // The 12pt spacer and the third chart are added only when three SVGs
                            // exist. With exactly two, the second chart takes the whole row.
                            row.ConstantItem(12);
                            row.RelativeItem().Column(col =>
                            {
                                col.Item().Text("陰陽の並び").FontSize(11f).SemiBold().FontColor(p.Navy);
                                col.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8)
                                    .Svg(svgs[2]);
                            });
                        }
                    });
                }
                column.Item().PaddingTop(10).Text("※ 図は五格の数理から自動生成したものです。画数の数え方・三才/陰陽の吉凶は流派により異なります。")
                    .FontSize(9f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Intro page for the naming report: target name, theme, school and date, then a note on how
    /// candidates are searched and ranked.
    /// </summary>
    private static void AddNamingIntroPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命名サポートについて", "姓を固定し、吉数になる名の画数組合せを探索");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象のお名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(18).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(
                    "命名サポートは、姓を固定したうえで、五格（とくに人格・総格・地格）と三才が吉となる名の画数の組合せを探し、" +
                    "スコアの高い順に候補を一覧します。実際の命名では、画数だけでなく、字の意味・読み・響き・字面の印象・" +
                    "ご家族の意向も合わせてご検討ください。本一覧は最終決定の代替ではなく、検討のための参考資料です。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Uses only the first SVG and skips the page when it is missing or blank. Any further SVGs are
    /// ignored.
    /// </summary>
    private static void AddNamingChartPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx)
    {
        var svgs = request.ChartSvgs;
        if (svgs is null || svgs.Count <= 0 || string.IsNullOrWhiteSpace(svgs[0])) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "命名候補図", "上位候補の五格・三才の構成");
                column.Item().PaddingTop(8).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).AlignCenter().Width(404)
                    .Svg(svgs[0]);
                column.Item().PaddingTop(10).Text("※ 図は候補の五格・画数構成を自動生成したものです。")
                    .FontSize(9f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Same layout as the naming chart page: only the first SVG is drawn, and the page is skipped
    /// when it is missing or blank.
    /// </summary>
    private static void AddCompatibilityChartPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx)
    {
        var svgs = request.ChartSvgs;
        if (svgs is null || svgs.Count <= 0 || string.IsNullOrWhiteSpace(svgs[0])) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性の図", "二者の五格と三才の対照");
                column.Item().PaddingTop(8).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).AlignCenter().Width(404)
                    .Svg(svgs[0]);
                column.Item().PaddingTop(10).Text("※ 図は二者の五格・三才から自動生成したものです。")
                    .FontSize(9f).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
