/*
 * Walks the text line by line after turning CRLF into LF. It starts a new section at each line
 * that begins with 【 and contains 】, and yields each heading with its trimmed body.
 */
namespace SeimeiHandanPro.Application.Readings;

/// <summary>
/// 鑑定フルテキストを見出し（【...】）ごとの節に分解する。
/// <para>
/// 本文は改行区切りの原文をそのまま保つため、
/// 結論を作り直すことはない。
/// </para>
/// </summary>
public static class ReadingTextSections
{
    public static IEnumerable<(string Heading, string Body)> Split(string text)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');

        string? heading = null;
        var body = new System.Text.StringBuilder();

        foreach (var line in lines)
        {
            if (line.StartsWith('【') && line.Contains('】'))
            {
                // Text before the first heading has no heading to attach to and is discarded, so
                // text without any heading yields nothing.
                if (heading is not null)
                {
                    yield return (heading, body.ToString().Trim());
                }

                heading = line.Trim();
                body.Clear();
            }
            else
            {
                body.AppendLine(line);
            }
        }

        if (heading is not null)
        {
            yield return (heading, body.ToString().Trim());
        }
    }
}
