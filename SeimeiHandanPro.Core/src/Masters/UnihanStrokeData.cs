/*
 * Loads an embedded tab-separated table of stroke counts once, on first use, into a dictionary
 * keyed by Unicode code point, and answers single-character lookups from it. Count and Lookup both
 * force that load. A missing resource or malformed rows only leave fewer entries and never raise
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 埋め込み資源（unihan_strokes.tsv）から「原本のままの画数（K_TotalStrokes）」を
/// 引き出すデータ層。判定エンジン本体には依存しない純粋なデータレイヤー。
///
/// 出典：
///   Unihan Database k_TotalStrokes
///   https://www.unicode.org/charts/unihan.html#ric
/// </summary>
public static class UnihanStrokeData
{
    /// <summary>原本のままの画数情報。すべて生整数（バラ値）— 合算も派生計算もしない。</summary>
    public readonly record struct Entry(
        int Normal,          // K_TotalStrokes（原本の画数）
        int? Kangxi,         // 康熙部首画数
        int? Radical,        // 部首番号（康熙部首）
        int? Residual        // 残余画数
    );

    /// <summary>
    /// The default Lazy mode is thread-safe, so Load runs at most once and its result is cached for
    /// the life of the process.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<int, Entry>> _map = new(Load);

    /// <summary>辞書に入っているコードポイント数（デバッグ／件数監視用）。</summary>
    public static int Count => _map.Value.Count;

    /// <summary>
    /// 指定した漢字 1 文字の画数を引く。
    /// 見つからなければ null を返す（例外にしない）。
    /// </summary>
    public static Entry? Lookup(string glyph)
    {
        if (string.IsNullOrEmpty(glyph)) return null;
        // Only the first code point is used, with a surrogate pair combined into one value, and
        // any following characters are ignored.
        int cp = char.ConvertToUtf32(glyph, 0);
        return _map.Value.TryGetValue(cp, out var e) ? e : null;
    }

    private static IReadOnlyDictionary<int, Entry> Load()
    {
        var dict = new Dictionary<int, Entry>(capacity: 30_000);

        using Stream? stream = typeof(UnihanStrokeData).Assembly
            .GetManifestResourceStream("SeimeiHandanPro.Core.Resources.unihan_strokes.tsv");
        // An empty dictionary is cached permanently here, so Count stays 0 and every Lookup
        // returns null.
        if (stream is null) return dict; // 資源が無くても例外を投げない

        using var reader = new StreamReader(stream);
        string? line;
        while ((line = reader.ReadLine()) is not null)
        {
            if (line.Length == 0 || line[0] == '#') continue;

            // 列: 0=CodePoint(hex) 1=Normal 2=Kangxi 3=Radical 4=Residual
            string[] cols = line.Split('\t');
            if (cols.Length < 2) continue;

            // The first column is hex, so a row starting with 4E00 is stored under key 19968; rows
            // with no valid hex key are skipped.
            if (!int.TryParse(cols[0], NumberStyles.HexNumber,
                              CultureInfo.InvariantCulture, out int cp)) continue;
            if (!int.TryParse(cols[1], out int normal)) continue;

            // An optional column that is absent or not numeric becomes null rather than rejecting
            // the row.
            int? kx = cols.Length > 2 && int.TryParse(cols[2], out int kt) ? kt : null;
            int? rd = cols.Length > 3 && int.TryParse(cols[3], out int rt) ? rt : null;
            int? rs = cols.Length > 4 && int.TryParse(cols[4], out int rtr) ? rtr : null;

            // If a code point appears twice, the later row overwrites the earlier one.
            dict[cp] = new Entry(normal, kx, rd, rs);
        }
        return dict;
    }
}
