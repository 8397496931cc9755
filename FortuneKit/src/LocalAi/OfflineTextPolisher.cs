/*
 * Tidies a text without any AI in one pass over its lines, then two regex passes, then the trailer
 * check. The result is returned as an already completed task, with false as its second value and a
 * note for each change made.
 */
using System.Text;
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>
/// AIを使わずに鑑定文を整える：改行をそろえ、行末の空白・続く空行・重なった句読点と句読点前の空白を除き、
/// 結びの一文（trailer）を一度だけ添える。
/// </summary>
public sealed partial class OfflineTextPolisher : ILocalTextPolisher
{
    private readonly string _trailer;

    public OfflineTextPolisher(string trailer) => _trailer = trailer;

    public Task<TextPolishResult> PolishAsync(string text, CancellationToken cancellationToken = default)
    {
        var sb = new StringBuilder();
        // Starting as true drops blank lines at the very start; later, only the first of several
        // blank lines is kept.
        var previousBlank = true;
        foreach (var raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var line = raw.TrimEnd();
            var blank = line.Length == 0;
            if (blank && previousBlank)
                continue;
            sb.Append(line).Append('\n');
            previousBlank = blank;
        }

        var body = sb.ToString().Trim();
        // "$1" keeps one mark of a run, so "。。。" becomes "。"; the run must repeat the same mark.
        body = RepeatedPunctuation().Replace(body, "$1");
        body = SpaceBeforePunctuation().Replace(body, "$1");

        var notes = new List<string> { "改行・空白・句読点を整えました。" };
        // The ordinal contains-check lets a text be polished again without adding the trailer
        // twice.
        if (!body.Contains(_trailer, StringComparison.Ordinal))
        {
            body = body.Length == 0 ? _trailer : body + "\n\n" + _trailer;
            notes.Add("結びの一文を添えました。");
        }

        return Task.FromResult(new TextPolishResult(body, false, "AIを使わずに整えました（オフライン整文）。", notes));
    }

    [GeneratedRegex("([。、．，])\\1+")]
    private static partial Regex RepeatedPunctuation();

    [GeneratedRegex("[ \\t　]+([。、．，」』）])")]
    private static partial Regex SpaceBeforePunctuation();
}
