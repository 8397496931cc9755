/*
 * The two non-PDF renderings of a reading that TextReportExporter writes: formatted plain text
 * and Word-openable RTF (Japanese as \uN escapes). Both carry the heading, the name, theme, rule
 * set and date, the table lines grouped as given, the reading text and the practitioner's
 * disclaimer and sign-off.
 */
using System.Text;
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Application.Operations;

namespace SeimeiHandanPro.Pdf;

/// <summary>整形テキスト（.txt）の鑑定文。</summary>
internal static class PlainTextReportBuilder
{
    /// <summary>
    /// Writes the header fields, then the table lines grouped by Group, the reading text between
    /// rules, the disclaimer and the sign-off.
    /// </summary>
    public static string Build(TextReportExportRequest request)
    {
        var profile = request.Profile ?? SeimeiHandanBranding.DefaultProfile;
        var sb = new StringBuilder();
        sb.AppendLine("姓名判断　鑑定書");
        sb.AppendLine(new string('＝', 20));
        sb.AppendLine($"お名前　　：{request.CustomerName} 様");
        sb.AppendLine($"鑑定テーマ：{request.Theme}");
        sb.AppendLine($"使用流派　：{request.RuleSetName}");
        sb.AppendLine($"作成日　　：{DateTime.Now:yyyy年M月d日}");
        // GroupBy keeps the order in which each group first appears, and lines of one group that
        // are not next to each other still end up under a single heading.
        foreach (var group in request.Lines.GroupBy(l => l.Group))
        {
            sb.AppendLine();
            sb.AppendLine($"■ {group.Key}");
            // The note is added in parentheses only when it is not blank.
            foreach (var line in group)
                sb.AppendLine(string.IsNullOrWhiteSpace(line.Note)
                    ? $"　{line.Label}：{line.Value}"
                    : $"　{line.Label}：{line.Value}（{line.Note}）");
        }
        sb.AppendLine();
        sb.AppendLine(new string('－', 20));
        // Turns CRLF and LF line breaks into the platform newline and trims trailing whitespace,
        // so exactly one line break comes before the closing rule.
        sb.AppendLine(request.ReadingText.Replace("\r\n", "\n").Replace("\n", Environment.NewLine).TrimEnd());
        sb.AppendLine(new string('－', 20));
        sb.AppendLine(profile.Disclaimer);
        sb.AppendLine();
        // Blank parts are dropped, so the default profile, with an empty practitioner name, signs
        // with the brand alone.
        sb.AppendLine(string.Join("　", new[] { profile.Brand, profile.PractitionerName }.Where(s => !string.IsNullOrWhiteSpace(s))));
        return sb.ToString();
    }
}

/// <summary>Word で開けるリッチテキスト（.rtf）の鑑定文。</summary>
internal static class RtfReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var profile = request.Profile ?? SeimeiHandanBranding.DefaultProfile;
        var sb = new StringBuilder();
        // The header opens the document group that the final brace closes; \fs counts half-points,
        // so fs22 is 11 pt and the title's fs36 is 18 pt.
        sb.Append(@"{\rtf1\ansi\ansicpg932\deff0{\fonttbl{\f0\fnil\fcharset128 Yu Mincho;}}\f0\fs22").Append('\n');
        sb.Append(@"{\pard\qc\b\fs36 ").Append(Escape("姓名判断　鑑定書")).Append(@"\par}").Append('\n');
        Paragraph(sb, $"お名前：{request.CustomerName} 様");
        Paragraph(sb, $"鑑定テーマ：{request.Theme}");
        Paragraph(sb, $"使用流派：{request.RuleSetName}");
        Paragraph(sb, $"作成日：{DateTime.Now:yyyy年M月d日}");
        foreach (var group in request.Lines.GroupBy(l => l.Group))
        {
            sb.Append(@"{\pard\sb200\b ").Append(Escape(group.Key)).Append(@"\par}").Append('\n');
            foreach (var line in group)
                Paragraph(sb, string.IsNullOrWhiteSpace(line.Note)
                    ? $"{line.Label}：{line.Value}"
                    : $"{line.Label}：{line.Value}（{line.Note}）");
        }
        // Lines starting with 【 become bold paragraphs with space before them; every other line,
        // empty ones included, becomes a plain paragraph.
        foreach (var line in request.ReadingText.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.StartsWith('【'))
                sb.Append(@"{\pard\sb200\b ").Append(Escape(line)).Append(@"\par}").Append('\n');
            else
                Paragraph(sb, line);
        }
        // Each disclaimer line becomes its own 9 pt paragraph (fs18).
        foreach (var line in profile.Disclaimer.Replace("\r\n", "\n").Split('\n'))
            sb.Append(@"{\pard\sb120\fs18 ").Append(Escape(line)).Append(@"\par}").Append('\n');
        Paragraph(sb, string.Join("　", new[] { profile.Brand, profile.PractitionerName }.Where(s => !string.IsNullOrWhiteSpace(s))));
        sb.Append('}');
        return sb.ToString();
    }

    private static void Paragraph(StringBuilder sb, string text) =>
        sb.Append(@"{\pard ").Append(Escape(text)).Append(@"\par}").Append('\n');

    /// <summary>RTF の制御文字を逃がし、ASCII 以外は \uN? にする。</summary>
    private static string Escape(string text)
    {
        var sb = new StringBuilder();
        foreach (var c in text)
        {
            if (c is '\\' or '{' or '}') sb.Append('\\').Append(c);
            else if (c == '\t') sb.Append(@"\tab ");
            else if (c < 0x80) sb.Append(c);
            else sb.Append(@"\u").Append((short)c).Append('?');
        }
        return sb.ToString();
    }
}
