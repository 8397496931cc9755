/*
 * Turns a ChartPresenter's grid cells, yin-yang cells and chart data, and separate lists of naming
 * and compatibility rows, into complete SVG documents by appending markup to a StringBuilder.
 * Build calls the four reading charts in a fixed order, while NamingSvg and CompatibilitySvg are
 * called on their own. Every method first works out its canvas size from the number of rows or
 * cells, so the viewBox fits what follows. All of them share the color constants and four helpers:
 * F formats numbers, Esc escapes text, FortuneColor picks a color from a fortune word, and Trunc
 * shortens labels.
 */
using System.Globalization;
using System.Text;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Models;
namespace SeimeiHandanPro.Presentation.ViewModels;
/// <summary>グラフ用 SVG 文字列を組み立てる。濃紺・朱系の配色。</summary>
public static class ChartSvgBuilder
{
    /// <summary>
    /// Shared palette for every chart; FortuneColor only ever chooses among Good, Bad and Accent.
    /// </summary>
    private const string Navy = "#2A3550";
    private const string Accent = "#3F6FA0";
    private const string Enji = "#8A2433";
    private const string Ink = "#1A1410";
    private const string Line = "#D5DAE3";
    private const string Soft = "#EEF3F9";
    private const string Good = "#1F7A4D";
    private const string Bad = "#B23A48";
    /// <summary>
    /// Each list element is a standalone svg document, in the order five grids, sansai, yin-yang,
    /// correlation.
    /// </summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter) =>
    [
        FiveGridSvg(presenter),
        SansaiSvg(presenter),
        InYouSvg(presenter),
        GokakuCorrelationSvg(presenter),
    ];
    public static string FiveGridSvg(ChartPresenter p)
    {
        var cells = p.GridCells;
        var rowH = 64d;
        // The height is a 50 header, plus 64 per row, plus a 24 bottom margin, so 5 cells give 50
        // + 320 + 24 = 394.
        var height = 50d + cells.Count * rowH + 24d;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(640)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='{F(24)}' y='28' font-size='15' font-weight='bold' fill='{Accent}'>五格 (GOKAKU)</text>");
        for (var i = 0; i < cells.Count; i++)
        {
            var c = cells[i];
            // Each row rect is 56 high inside a 64 step, which leaves an 8 gap between rows.
            var top = 50 + i * rowH;
            // The person grid row is shaded Soft so it stands out from the white rows.
            var bg = c.IsPerson ? Soft : "#FFFFFF";
            sb.Append($"<rect x='{F(24)}' y='{F(top)}' width='{F(640 - 48)}' height='{F(56)}' fill='{bg}' stroke='{Line}' stroke-width='1'/>");
            sb.Append($"<text x='{F(38)}' y='{F(top + 24)}' font-size='17' font-weight='bold' fill='{Navy}'>{Esc(c.KindName)}</text>");
            sb.Append($"<text x='{F(120)}' y='{F(top + 28)}' font-size='24' font-weight='bold' fill='{Ink}'>{c.Strokes}</text>");
            sb.Append($"<text x='{F(120)}' y='{F(top + 46)}' font-size='10' fill='{Accent}'>KAKU / No.{c.LookupNumber}</text>");
            sb.Append($"<text x='{F(224)}' y='{F(top + 30)}' font-size='14' fill='{Ink}'>{Esc(c.Element)} / {Esc(c.InYou)}</text>");
            // The color is chosen from the same text that is shown, so only the exact fortune
            // words get Good or Bad.
            var col = FortuneColor(c.Fortune);
            sb.Append($"<text x='{F(602)}' y='{F(top + 30)}' text-anchor='end' font-size='16' font-weight='bold' fill='{col}'>{Esc(c.Fortune)}</text>");
        }
        sb.Append("</svg>");
        return sb.ToString();
    }
    public static string SansaiSvg(ChartPresenter p)
    {
        var s = p.Chart.Sansai;
        // The order heaven, person, earth must match xs below, which places the nodes left to
        // right.
        var nodes = new[]
        {
            (Kanji: SeimeiCodes.Kanji(s.Heaven), Tag: "天"),
            (Kanji: SeimeiCodes.Kanji(s.Person), Tag: "人"),
            (Kanji: SeimeiCodes.Kanji(s.Earth), Tag: "地"),
        };
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(480)} {F(220)}' font-family='serif'>");
        sb.Append($"<text x='24' y='28' font-size='15' font-weight='bold' fill='{Accent}'>三才 (SANSAI)</text>");
        // Node centers are 150 apart with radius 38; each arrow runs from x+42 to the next x-42
        // (for example 132 to 198), leaving a 4 gap outside each circle.
        double[] xs = { 90, 240, 390 };
        for (var i = 0; i < 3; i++)
        {
            var x = xs[i];
            sb.Append($"<circle cx='{F(x)}' cy='{F(110)}' r='{F(38)}' fill='{Soft}' stroke='{Accent}' stroke-width='1.6'/>");
            sb.Append($"<text x='{F(x)}' y='{F(104)}' text-anchor='middle' font-size='13' fill='{Accent}'>{Esc(nodes[i].Tag)}</text>");
            sb.Append($"<text x='{F(x)}' y='{F(128)}' text-anchor='middle' font-size='22' font-weight='bold' fill='{Navy}'>{Esc(nodes[i].Kanji)}</text>");
            // Only adjacent nodes are joined, which gives two arrows: heaven to person and person
            // to earth.
            if (i < 2)
            {
                sb.Append($"<line x1='{F(x + 42)}' y1='{F(110)}' x2='{F(xs[i + 1] - 42)}' y2='{F(110)}' stroke='{Ink}' stroke-width='1.6' marker-end='url(#ar)'/>");
            }
        }
        // The marker can be defined after the lines that use it because SVG resolves url(#ar) by
        // id across the whole document.
        sb.Append($"<defs><marker id='ar' markerWidth='8' markerHeight='8' refX='6' refY='3' orient='auto'><path d='M0,0 L6,3 L0,6 Z' fill='{Ink}'/></marker></defs>");
        // Fortune is converted with ToString, so the color is Good or Bad only when that text is
        // exactly one of the words FortuneColor checks.
        var col = FortuneColor(s.Fortune.ToString());
        sb.Append($"<text x='{F(240)}' y='185' text-anchor='middle' font-size='16' font-weight='bold' fill='{col}'>{Esc(s.Pattern)} … {Esc(s.Fortune.ToString())}</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }
    public static string InYouSvg(ChartPresenter p)
    {
        var cells = p.InYouCells;
        // The width is at least 360, otherwise 48 plus 68 per cell; for example, 6 cells give 48 +
        // 408 = 456.
        var w = Math.Max(360d, 48 + cells.Count * 68d);
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(w)} {F(180)}' font-family='serif'>");
        sb.Append($"<text x='{F(24)}' y='28' font-size='15' font-weight='bold' fill='{Accent}'>陰陽 (INYOU)</text>");
        for (var k = 0; k < cells.Count; k++)
        {
            var c = cells[k];
            var x = 24 + k * 68d;
            // Surname cells are white and the rest are Soft, which separates the two parts of the
            // name.
            var fill = c.IsSurname ? "#FFFFFF" : Soft;
            sb.Append($"<rect x='{F(x)}' y='{F(70)}' width='{F(56)}' height='{F(56)}' fill='{fill}' stroke='{Line}' stroke-width='1'/>");
            // Yang shows as a hollow circle in Accent and yin as a filled circle in Ink.
            var glyph = c.IsYang ? "○" : "●";
            sb.Append($"<text x='{F(x + 28)}' y='{F(108)}' text-anchor='middle' font-size='26' fill='{(c.IsYang ? Accent : Ink)}'>{glyph}</text>");
            sb.Append($"<text x='{F(x + 28)}' y='{F(62)}' text-anchor='middle' font-size='10' fill='{Accent}'>{c.Strokes}</text>");
            sb.Append($"<text x='{F(x + 28)}' y='{F(142)}' text-anchor='middle' font-size='11' fill='{Ink}'>{Esc(c.Label)}</text>");
        }
        var col = FortuneColor(p.InYouFortune);
        sb.Append($"<text x='{F(24)}' y='{F(172)}' font-size='13' fill='{col}'>{Esc(p.InYouPattern)} … {Esc(p.InYouFortune)}</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }
    /// <summary>五格相関図：五格を円形に配置し、天→人→地の相生/相剋を矢印と記号で示す。</summary>
    public static string GokakuCorrelationSvg(ChartPresenter p)
    {
        var chart = p.Chart;
        // The index in this array is both the position slot and the lookup key for edges, so every
        // edge's From and To must be one of these five kinds.
        GridKind[] order = { GridKind.Heaven, GridKind.Person, GridKind.Earth, GridKind.Total, GridKind.Outer };
        // 上を天格にして時計回りに 5 格。
        const double cx = 310, cy = 300, radius = 205, boxW = 148, boxH = 96;
        var pos = new (double X, double Y)[order.Length];
        for (var i = 0; i < order.Length; i++)
        {
            // Angles are 90 - 72i degrees and y is subtracted, so i=0 sits at the top (310, 95)
            // and i=1 at about (505, 237), clockwise on screen.
            var angle = (90 - 72 * i) * Math.PI / 180.0;
            pos[i] = (cx + radius * Math.Cos(angle), cy - radius * Math.Sin(angle));
        }
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(620)} {F(640)}' font-family='serif'>");
        sb.Append($"<text x='20' y='28' font-size='15' font-weight='bold' fill='{Accent}'>五格相関図 (GOKAKU SOUKAN)</text>");
        sb.Append($"<defs><marker id='arG' markerWidth='9' markerHeight='9' refX='7' refY='3.5' orient='auto'><path d='M0,0 L7,3.5 L0,7 Z' fill='{Ink}'/></marker></defs>");
        // 関係線（相生=緑 / 相剋=赤 / その他=accent）
        foreach (var edge in GokakuCorrelationAdvisor.SansaiEdges(chart))
        {
            var a = pos[Array.IndexOf(order, edge.From)];
            var b = pos[Array.IndexOf(order, edge.To)];
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            // When both ends coincide (len < 1), the direction is zeroed instead of dividing by
            // zero, and the line collapses to a point.
            var len = Math.Sqrt(dx * dx + dy * dy);
            var ux = len < 1 ? 0 : dx / len;
            var uy = len < 1 ? 0 : dy / len;
            // Each end is pulled back by boxW/2 + 8 = 82 along the line. Neighbours are about
            // 2·205·sin36° ≈ 241 apart, so about 77 of line stays visible between boxes.
            var x1 = a.X + ux * (boxW / 2 + 8);
            var y1 = a.Y + uy * (boxW / 2 + 8);
            var x2 = b.X - ux * (boxW / 2 + 8);
            var y2 = b.Y - uy * (boxW / 2 + 8);
            // Generating edges are drawn Good, Overcoming edges Bad, and any other relation
            // Accent.
            var lineColor = edge.Relation == ElementRelationKind.Generates ? Good
                : edge.Relation == ElementRelationKind.Overcomes ? Bad
                : Accent;
            sb.Append($"<line x1='{F(x1)}' y1='{F(y1)}' x2='{F(x2)}' y2='{F(y2)}' stroke='{lineColor}' stroke-width='2.2' marker-end='url(#arG)'/>");
            // The label sits in a 60×26 box centered on the midpoint of the shortened line.
            var mx = (x1 + x2) / 2;
            var my = (y1 + y2) / 2;
            sb.Append($"<rect x='{F(mx - 30)}' y='{F(my - 13)}' width='60' height='26' rx='6' fill='#FFFFFF' stroke='{lineColor}' stroke-width='1'/>");
            sb.Append($"<text x='{F(mx)}' y='{F(my + 5)}' text-anchor='middle' font-size='13' font-weight='bold' fill='{lineColor}'>{Esc(edge.Label)}</text>");
        }
        // 五格ボックス
        for (var i = 0; i < order.Length; i++)
        {
            // Boxes are appended after the edges, so they paint over any line ends that reach into
            // them.
            var kind = order[i];
            // Each of the five kinds in order is looked up in chart.Grids.
            var g = chart.Grids[kind];
            var center = pos[i];
            // The Jinkaku box gets the Soft fill, matching the person-row shading in FiveGridSvg.
            var bg = kind == GridKind.Person ? Soft : "#FFFFFF";
            var col = FortuneColor(g.Fortune.ToString());
            sb.Append($"<rect x='{F(center.X - boxW / 2)}' y='{F(center.Y - boxH / 2)}' width='{F(boxW)}' height='{F(boxH)}' rx='9' fill='{bg}' stroke='{col}' stroke-width='1.8'/>");
            sb.Append($"<text x='{F(center.X)}' y='{F(center.Y - 30)}' text-anchor='middle' font-size='16' font-weight='bold' fill='{Navy}'>{Esc(g.KindName)}</text>");
            sb.Append($"<text x='{F(center.X)}' y='{F(center.Y - 2)}' text-anchor='middle' font-size='25' font-weight='bold' fill='{Ink}'>{g.Strokes}</text>");
            sb.Append($"<text x='{F(center.X)}' y='{F(center.Y + 18)}' text-anchor='middle' font-size='10' fill='{Accent}'>No.{g.LookupNumber}</text>");
            sb.Append($"<text x='{F(center.X)}' y='{F(center.Y + 38)}' text-anchor='middle' font-size='13' font-weight='bold' fill='{col}'>{Esc(g.Fortune.ToString())}</text>");
        }
        // 三才の状態
        sb.Append($"<text x='{F(310)}' y='{F(628)}' text-anchor='middle' font-size='13' fill='{Navy}'>{Esc(chart.Sansai.Pattern)} … {Esc(chart.Sansai.Fortune.ToString())}</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }
    /// <summary>命名候補の評価一覧（先頭 10 件のスコアを横棒で示す）。</summary>
    public static string NamingSvg(string surname, IReadOnlyList<NamingCandidateRow> candidates)
    {
        // Takes the first 10 rows in the order given; no sorting is done here.
        var rows = candidates.Take(10).ToList();
        // Math.Max(1, …) keeps room for one line when there are no rows: 56 + 34 + 20 = 110.
        var height = 56d + Math.Max(1, rows.Count) * 34d + 20d;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(560)} {F(height)}' font-family='serif'>");
        sb.Append($"<text x='16' y='28' font-size='15' font-weight='bold' fill='{Accent}'>命名候補 (NAMING)</text>");
        if (rows.Count == 0)
        {
            // The empty case closes the svg itself and returns early.
            sb.Append($"<text x='16' y='56' font-size='12' fill='{Ink}'>候補なし</text></svg>");
            return sb.ToString();
        }
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var top = 56 + i * 34;
            sb.Append($"<text x='12' y='{F(top + 16)}' font-size='12' fill='{Ink}'>{Esc(r.Strokes)}</text>");
            sb.Append($"<rect x='130' y='{F(top + 3)}' width='360' height='16' fill='{Soft}' stroke='{Line}' stroke-width='0.6'/>");
            // The score is clamped to 0..100 and scaled onto the 360-wide track, so 75 gives 270
            // and 120 gives the full 360. The printed number stays unclamped.
            var w = 360 * Math.Clamp(r.Score, 0, 100) / 100d;
            sb.Append($"<rect x='130' y='{F(top + 3)}' width='{F(w)}' height='16' fill='{Accent}'/>");
            sb.Append($"<text x='{F(498)}' y='{F(top + 16)}' font-size='11' fill='{Ink}'>{r.Score}</text>");
        }
        sb.Append("</svg>");
        return sb.ToString();
    }
    /// <summary>相性の総合スコア一覧（テーマ別スコアを横棒で示す）。</summary>
    public static string CompatibilitySvg(string nameA, string nameB, IReadOnlyList<CompatibilityScoreRow> rows)
    {
        // There is no empty case here; zero rows give a 74-high chart with only the title.
        var height = 50d + rows.Count * 40d + 24d;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(460)} {F(height)}' font-family='serif'>");
        // Both names are cut to 8 characters plus an ellipsis so the title fits the 460-wide
        // canvas.
        sb.Append($"<text x='16' y='28' font-size='14' font-weight='bold' fill='{Accent}'>相性　{Esc(Trunc(nameA, 8))} x {Esc(Trunc(nameB, 8))}</text>");
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var top = 50d + i * 40;
            sb.Append($"<text x='12' y='{F(top + 16)}' font-size='12' fill='{Ink}'>{Esc(Trunc(r.Theme, 6))}</text>");
            sb.Append($"<rect x='110' y='{F(top + 4)}' width='280' height='16' fill='{Soft}' stroke='{Line}' stroke-width='0.6'/>");
            // Same clamping as the naming bars but on a 280 track, so a score of 50 gives 140.
            var w = 280d * Math.Clamp(r.Score, 0, 100) / 100d;
            sb.Append($"<rect x='110' y='{F(top + 4)}' width='{F(w)}' height='16' fill='{Accent}'/>");
            sb.Append($"<text x='{F(398)}' y='{F(top + 16)}' font-size='11' fill='{Ink}'>{r.Score}</text>");
        }
        sb.Append("</svg>");
        return sb.ToString();
    }
    /// <summary>
    /// Matching is by exact string; any other text falls through to Accent.
    /// </summary>
    private static string FortuneColor(string fortune) => fortune switch
    {
        "大吉" or "吉" => Good,
        "凶" or "大凶" => Bad,
        _ => Accent,
    };
    /// <summary>
    /// Invariant culture keeps '.' as the decimal point, which the SVG attributes need; "0.#" gives
    /// at most one decimal, so 236.66 becomes "236.7" and 640 stays "640".
    /// </summary>
    private static string F(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);
    /// <summary>
    /// A null input becomes empty text. '&amp;' is replaced first so the entities added by the
    /// later replacements aren't escaped again; the results are placed only as element text.
    /// </summary>
    private static string Esc(string s) => (s ?? "")
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;");
    /// <summary>
    /// Length counts UTF-16 chars; for example, a 10-char theme with max 6 keeps the first 6 and
    /// adds "…".
    /// </summary>
    private static string Trunc(string s, int max) => s.Length <= max ? s : s[..max] + "…";
}
/// <summary>相性の各テーマのスコア行（UI 用）。</summary>
public sealed record CompatibilityScoreRow(string Theme, int Score, string Grade, string Point);
/// <summary>ライブラリカテゴリ行: Name=名前、DisplayName=表示名、Count=件数。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
