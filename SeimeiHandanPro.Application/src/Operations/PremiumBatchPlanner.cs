/*
 * Prepares a premium batch without producing any output. Parse turns a comma-separated kind list
 * into an ordered list of report kinds with no duplicates, falling back to all three kinds.
 * SelectTargets narrows the customers to the chosen IDs and then splits them into targets that
 * have both name parts and a list of skipped labels. The caller runs the batch from these two
 * results.
 */
using FortuneKit.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// プレミアム一括のシート種別（旧 <c>BatchKind</c> / PremiumBatch_config の kinds 相当）。
/// </summary>
public static class PremiumBatchKinds
{
    /// <summary>既定の全種別（標準＋一生＋差分）。kinds 未指定時と一致する。</summary>
    public static readonly IReadOnlyList<PremiumBatchKind> All = [PremiumBatchKind.Standard, PremiumBatchKind.Lifetime, PremiumBatchKind.Diff];

    /// <summary>
    /// カンマ区切りの種別指定（例: <c>standard,lifetime,diff</c>）を解釈する。
    /// 認識できない語・空は捨てる。
    /// 何も解釈できなければ <see cref="All"/> を返す。
    /// </summary>
    public static IReadOnlyList<PremiumBatchKind> Parse(string? kindsText)
    {
        if (string.IsNullOrWhiteSpace(kindsText))
        {
            return All;
        }

        var result = new List<PremiumBatchKind>();
        // Tokens are trimmed and blank ones dropped, so " lifetime , ,diff" yields lifetime and
        // diff.
        foreach (var tok in kindsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Lowercasing changes only the English words; the Japanese aliases match as written.
            PremiumBatchKind? kind = tok.ToLowerInvariant() switch
            {
                "standard" or "標準" or "標準版" or "鑑定書" => PremiumBatchKind.Standard,
                "lifetime" or "一生" or "一生鑑定書" => PremiumBatchKind.Lifetime,
                "diff" or "差分" or "リピーター差分レポート" => PremiumBatchKind.Diff,
                _ => null, // 認識できない語は捨てる
            };
            // A repeated kind keeps its first position, so "diff,standard,diff" gives Diff then
            // Standard.
            if (kind is { } k && !result.Contains(k))
            {
                result.Add(k);
            }
        }

        // Text with no recognised word, such as "foo", gets the shared All list, just as blank
        // input does.
        return result.Count > 0 ? result : All;
    }
}

/// <summary>プレミアム一括の対象客（旧 TargetRec 相当）。氏名は人単位で分割済み、生年月日は未入力可。</summary>
public sealed record PremiumBatchTarget(
    string CustomerId,
    string DisplayName,
    string Surname,
    string GivenName,
    string SurnameReading,
    string GivenReading,
    DateOnly? BirthDate,
    Gender Gender);

/// <summary>
/// プレミアム一括の事前検証・対象収集（旧 runPremiumBatch_ の TARGET ブロック先頭相当）。
/// 氏名欠損は対象から外し skipped として返す。PDF 生成や書き出しは行わない。
/// </summary>
public static class PremiumBatchPlanner
{
    public sealed record SelectionResult(IReadOnlyList<PremiumBatchTarget> Targets, IReadOnlyList<string> SkippedNames);

    /// <summary>
    /// 客一覧から対象を組み立てる。
    /// <paramref name="selectedCustomerIds"/> が渡されたときは、その ID の客だけに絞り込む。
    /// </summary>
    public static SelectionResult SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, string Surname, string GivenName, string SurnameReading, string GivenReading, DateOnly BirthDate, Gender Gender)> customers,
        IReadOnlyCollection<string>? selectedCustomerIds = null)
    {
        // A null or empty selection means no filter, and selected IDs with no matching customer
        // are simply never reached.
        var source = selectedCustomerIds is { Count: > 0 }
            ? customers.Where(c => selectedCustomerIds.Contains(c.CustomerId))
            : customers;
        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        foreach (var c in source)
        {
            // Only the surname and the given name are required; the readings and the birth date
            // may be blank.
            if (string.IsNullOrWhiteSpace(c.Surname) || string.IsNullOrWhiteSpace(c.GivenName))
            {
                // The skipped entry is the display name, or the customer ID when the display name
                // is blank.
                skipped.Add(string.IsNullOrWhiteSpace(c.DisplayName) ? c.CustomerId : c.DisplayName);
                continue;
            }

            // A default BirthDate, which is DateOnly's minimum value, counts as not entered and is
            // stored as null.
            targets.Add(new PremiumBatchTarget(
                c.CustomerId,
                c.DisplayName,
                c.Surname,
                c.GivenName,
                c.SurnameReading,
                c.GivenReading,
                c.BirthDate == default ? null : c.BirthDate,
                c.Gender));
        }

        return new SelectionResult(targets, skipped);
    }
}
