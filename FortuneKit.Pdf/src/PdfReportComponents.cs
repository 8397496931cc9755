/*
 * The page parts every report shares: page setup (margins, paper colour, text style, trial
 * watermark), headings, footer, key/value rows, the cover, group tables, reading narrative pages
 * and the closing page, plus the reading-text splitter and the safe file name.
 */
using FortuneKit.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

public static class PdfReportComponents
{
    /// <summary>表紙の文言。</summary>
    public sealed record ClassicCoverContent(
        string Title,
        string Subtitle,
        string SubjectLabel,
        string KindLabel,
        string Notes);

    /// <summary>A4・余白・地色・本文の文字設定。体験版なら各ページの上に透かしを入れる。</summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Margin(42);
        page.PageColor(ctx.Theme.Paper);
        page.DefaultTextStyle(x => x.FontSize(10).FontColor(p.Ink));
        if (ctx.IsTrial)
        {
            page.Header().Background(p.Enji).Padding(4)
                .Text(ctx.TrialWatermark).FontSize(9).SemiBold().FontColor(Colors.White).AlignCenter();
        }
    }

    /// <summary>ページの見出し（体験版は接頭辞付き）と副題、下に朱の罫線。</summary>
    public static void AddHeading(ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
    {
        var p = ctx.Palette;
        var prefix = ctx.IsTrial ? ctx.TrialPrefix : "";
        column.Item().PaddingTop(6).Text(prefix + title).FontSize(16).SemiBold().FontColor(p.Navy);
        if (!string.IsNullOrWhiteSpace(subtitle))
        {
            column.Item().PaddingTop(4).Text(subtitle).FontSize(9.5f).FontColor(p.SubInk);
        }
        column.Item().PaddingTop(6).BorderBottom(1.2f).BorderColor(p.Enji);
    }

    /// <summary>屋号・鑑定者名と「ページ / 総ページ」。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        var sign = string.Join("　", new[] { ctx.Profile.Brand, ctx.Profile.PractitionerName }.Where(s => !string.IsNullOrWhiteSpace(s)));
        page.Footer().PaddingTop(8).Column(column =>
        {
            column.Item().BorderBottom(0.5f).BorderColor(p.Line);
            column.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem().Text(sign).FontSize(8).FontColor(p.SubInk);
                row.AutoItem().Text(text =>
                {
                    text.CurrentPageNumber().FontSize(8).FontColor(p.SubInk);
                    text.Span(" / ").FontSize(8).FontColor(p.SubInk);
                    text.TotalPages().FontSize(8).FontColor(p.SubInk);
                });
            });
        });
    }

    /// <summary>表の 1 行：網掛けの項目名と値。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext ctx, string key, string? value)
    {
        var p = ctx.Palette;
        table.Cell().Background(p.Washi).BorderBottom(0.6f).BorderColor(p.Line).Padding(6)
            .Text(key).FontSize(9.5f).SemiBold().FontColor(p.Navy);
        table.Cell().Background("#FFFFFF").BorderBottom(0.6f).BorderColor(p.Line).Padding(6)
            .Text(value ?? "").FontSize(9.8f).FontColor(p.Ink);
    }

    /// <summary>章の中の小見出し（下線付き）。</summary>
    public static void SectionHeading(IContainer container, PdfReportContext ctx, string text)
    {
        var p = ctx.Palette;
        container.BorderBottom(0.8f).BorderColor(p.Line).Padding(2).Text(text).FontSize(11.5f).SemiBold().FontColor(p.Navy);
    }

    /// <summary>Windows でも使えるファイル名（使えない文字を「_」に）。</summary>
    public static string MakeSafeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToHashSet();
        var safe = new string(name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray()).Trim();
        return safe.Length == 0 ? "_" : safe;
    }

    /// <summary>鑑定文を【見出し】ごとの節に分ける（見出しは括弧なし。最初の見出しより前の文は捨てる）。</summary>
    public static IReadOnlyList<(string Heading, string Body)> SplitReadingTextOrdered(string readingText)
    {
        var sections = new List<(string Heading, string Body)>();
        string? heading = null;
        var body = new List<string>();
        foreach (var line in (readingText ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            var trimmed = line.Trim();
            var close = trimmed.IndexOf('】');
            if (trimmed.StartsWith('【') && close > 0)
            {
                if (heading is not null) sections.Add((heading, string.Join("\n", body).Trim()));
                heading = trimmed[1..close].Trim();
                body.Clear();
                if (trimmed.Length > close + 1) body.Add(trimmed[(close + 1)..].Trim());
            }
            else
            {
                body.Add(line);
            }
        }
        if (heading is not null) sections.Add((heading, string.Join("\n", body).Trim()));
        return sections;
    }

    /// <summary>表紙：題・副題、対象・種類・テーマ・流派・作成日、注記と屋号。</summary>
    public static void AddClassicCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string subjectName,
        string themeLabel,
        string ruleSetName,
        ClassicCoverContent content)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                column.Item().PaddingTop(90).Text(content.Title).FontSize(24).SemiBold().FontColor(p.Navy).AlignCenter();
                column.Item().PaddingTop(14).Text(content.Subtitle).FontSize(11).FontColor(p.SubInk).AlignCenter();
                column.Item().PaddingTop(30).BorderBottom(1.2f).BorderColor(p.Enji);
                column.Item().PaddingTop(40).Text($"{subjectName}　様").FontSize(20).SemiBold().FontColor(p.Ink).AlignCenter();
                column.Item().PaddingTop(36).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    AddKeyValueRow(table, ctx, "鑑定の種類", content.KindLabel);
                    AddKeyValueRow(table, ctx, "鑑定テーマ", themeLabel);
                    AddKeyValueRow(table, ctx, "使用流派", ruleSetName);
                    AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(36).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10)
                    .Text(content.Notes).FontSize(9).FontColor(p.SubInk).LineHeight(1.5f);
                column.Item().PaddingTop(24).Text(ctx.Profile.Brand).FontSize(12).SemiBold().FontColor(p.Navy).AlignCenter();
                if (!string.IsNullOrWhiteSpace(ctx.Profile.PractitionerName))
                {
                    column.Item().PaddingTop(4).Text($"鑑定士　{ctx.Profile.PractitionerName}").FontSize(10).FontColor(p.Ink).AlignCenter();
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>グループが <paramref name="groups"/> のどれかに当たる行の表（項目・値・補足）。該当行が無ければページを出さない。</summary>
    public static void AddGroupTablePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string title,
        string subtitle,
        IReadOnlyList<ReadingLineDto>? lines,
        string[] groups)
    {
        var rows = (lines ?? []).Where(l => groups.Contains(l.Group)).ToList();
        if (rows.Count == 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(110);
                        columns.RelativeColumn();
                        columns.RelativeColumn(1.3f);
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "項目", "結果", "補足" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var fill = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(fill).BorderBottom(0.6f).BorderColor(p.Line).Padding(5)
                            .Text(rows[i].Label).FontSize(9.3f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(fill).BorderBottom(0.6f).BorderColor(p.Line).Padding(5)
                            .Text(rows[i].Value).FontSize(9.3f).FontColor(p.Ink).LineHeight(1.45f);
                        table.Cell().Background(fill).BorderBottom(0.6f).BorderColor(p.Line).Padding(5)
                            .Text(rows[i].Note).FontSize(8.8f).FontColor(p.SubInk).LineHeight(1.45f);
                    }
                });
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 鑑定文の節を見出しと段落で流し込む（複数ページに続く）。<paramref name="headingKeywords"/> があれば、
    /// 見出しにそのどれかを含む節だけ。載せる節が無ければページを出さない。
    /// </summary>
    public static void AddReadingNarrativePages(
        IDocumentContainer container,
        PdfReportContext ctx,
        string readingText,
        string title,
        string subtitle,
        string[]? headingKeywords = null)
    {
        var sections = SplitReadingTextOrdered(readingText)
            .Where(s => headingKeywords is null || headingKeywords.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
            .ToList();
        if (sections.Count == 0) return;
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, title, subtitle);
                foreach (var (heading, body) in sections)
                {
                    column.Item().PaddingTop(14).Text($"【{heading}】").FontSize(11).SemiBold().FontColor(p.Navy);
                    foreach (var paragraph in body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        column.Item().PaddingTop(5).Text(paragraph).FontSize(10).FontColor(p.Ink).LineHeight(1.62f);
                    }
                }
            });
            AddFooter(page, ctx);
        });
    }

    /// <summary>結びのページ：見出しに <paramref name="sectionKey"/> を含む節、免責文、屋号と鑑定士名。</summary>
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string readingText, string sectionKey)
    {
        var p = ctx.Palette;
        var section = SplitReadingTextOrdered(readingText)
            .FirstOrDefault(s => s.Heading.Contains(sectionKey, StringComparison.Ordinal));
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                AddHeading(column, ctx, "むすび", section.Heading ?? sectionKey);
                if (section.Body is { Length: > 0 } body)
                {
                    foreach (var paragraph in body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        column.Item().PaddingTop(8).Text(paragraph).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.62f);
                    }
                }
                column.Item().PaddingTop(24).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10)
                    .Text(ctx.Profile.Disclaimer).FontSize(8.8f).FontColor(p.SubInk).LineHeight(1.55f);
                column.Item().PaddingTop(28).Text(ctx.Profile.Brand).FontSize(12).SemiBold().FontColor(p.Navy);
                if (!string.IsNullOrWhiteSpace(ctx.Profile.PractitionerName))
                {
                    column.Item().PaddingTop(4).Text($"鑑定士　{ctx.Profile.PractitionerName}").FontSize(10).FontColor(p.Ink);
                }
                if (!string.IsNullOrWhiteSpace(ctx.Profile.Contact))
                {
                    column.Item().PaddingTop(4).Text(ctx.Profile.Contact).FontSize(9).FontColor(p.SubInk);
                }
            });
            AddFooter(page, ctx);
        });
    }
}
