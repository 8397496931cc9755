/*
 * Turns one computed SeimeiChart into display-ready strings and row lists in a single pass in the
 * constructor, so every property is fixed once the presenter is built. The constructor fills the
 * header labels, the five-grid summaries and tables, and the per-character rows, then calls the
 * static builders for the yin-yang cells, life-stage flow, alerts and stroke breakdowns. The
 * character builders walk the surname characters first and then the given-name characters,
 * restarting the index at zero for each part. The advisor and resolver services are read-only
 * inputs: nothing here writes back to the chart.
 */
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Models;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// View が各グリッドの詳細を直接結合する（DataTemplate）ための行モデルです。
/// </summary>
public sealed record GridCell(string KindName, int Strokes, int LookupNumber,
    string Fortune, string Element, string InYou, string Meaning,
    bool IsPerson, bool IsTotal);

/// <summary>
/// Create a new presenter whenever the chart changes, since nothing here is recomputed afterwards.
/// </summary>
public sealed class ChartPresenter
{
    public ChartPresenter(SeimeiChart chart)
    {
        Chart = chart;
        // The header adds 様 to the name and appends the readings in brackets only when at least
        // one reading is non-blank; the bracket gap is closed, e.g. an empty surname reading and
        // "たろう" give "（ たろう）" and then "（たろう）".
        var input = chart.Input;

        // ヘッダー諸元
        HeaderLine = input.DisplayName + " 様" +
                     (string.IsNullOrWhiteSpace(input.SurnameReading) && string.IsNullOrWhiteSpace(input.GivenReading)
                         ? ""
                         : $"（{input.SurnameReading} {input.GivenReading}）".Replace("（ ", "（").Replace(" ）", "）"));
        ReadingLabel = BuildReadingLabel(input);
        RuleSetLabel = chart.Profile.DisplayName;
        MasterVersion = chart.MasterVersion;

        // 3大格サマリー
        PersonLabel = $"人格 {chart.Grids.Person.Strokes}画（{chart.Grids.Person.Fortune}）";
        TotalLabel  = $"総格 {chart.Grids.Total.Strokes}画（{chart.Grids.Total.Fortune}）";
        OuterLabel  = $"外格 {chart.Grids.Outer.Strokes}画（{chart.Grids.Outer.Fortune}）";
        SansaiLabel = $"三才 {chart.Sansai.Pattern}（{chart.Sansai.Fortune}）";
        InYouLabel  = $"陰陽 {chart.InYou.Pattern}（{chart.InYou.Fortune}）";
        OverallLabel = $"総合 {chart.OverallFortune}";
        WarningsText = string.Join("\n", chart.Warnings);
        // Unknown characters take priority: the rule-set note is shown only when every character
        // resolved.
        EffectiveNote = chart.HasUnknownCharacters
            ? "未登録の漢字があります。画数確認パネルで手動画数を指定してください。"
            : $"採用流派：{chart.Profile.DisplayName}（{RuleSetSignatureShort(chart.Profile)}）";

        // 5格テーブル
        GridRows = chart.Grids.All.Select(g => new GridRow(
            g.KindName,
            g.Strokes,
            g.LookupNumber,
            g.Fortune.ToString(),
            SeimeiCodes.Kanji(g.Element),
            g.InYou == InYouKind.陽 ? "陽○" : "陰●",
            g.Meaning,
            g.Note)).ToArray();

        // View が各項目を直接結合して描画するための、セルモデル。
        GridCells = chart.Grids.All.Select(g => new GridCell(
            g.KindName,
            g.Strokes,
            g.LookupNumber,
            g.Fortune.ToString(),
            SeimeiCodes.Kanji(g.Element),
            g.InYou == InYouKind.陽 ? "陽" : "陰",
            g.Meaning,
            g.Kind == GridKind.Person,
            g.Kind == GridKind.Total)).ToArray();

        // 姓名行
        var charRows = new List<CharacterRow>();
        // Surname rows come first and given-name rows second, with positions 姓1, 姓2… and then 名1…;
        // the overrides are passed so that variant candidates resolve with the same manual
        // strokes.
        for (int i = 0; i < chart.SurnameCharacters.Count; i++)
            charRows.Add(BuildCharacterRow(chart.SurnameCharacters[i], true, i, chart.Profile, chart.Input.StrokeOverrides));
        for (int i = 0; i < chart.GivenCharacters.Count; i++)
            charRows.Add(BuildCharacterRow(chart.GivenCharacters[i], false, i, chart.Profile, chart.Input.StrokeOverrides));
        CharacterRows = charRows;

        // 三才
        SansaiText = $"天格 {SeimeiCodes.Kanji(chart.Sansai.Heaven)} → " +
                     $"人格 {SeimeiCodes.Kanji(chart.Sansai.Person)} → " +
                     $"地格 {SeimeiCodes.Kanji(chart.Sansai.Earth)}（{chart.Sansai.Pattern}）";
        SansaiNote = chart.Sansai.Note;
        SansaiFortune = chart.Sansai.Fortune.ToString();

        // 陰陽
        InYouPattern = chart.InYou.Pattern;
        InYouNote = chart.InYou.Note;
        InYouFortune = chart.InYou.Fortune.ToString();
        InYouCells = BuildInYouCells(chart);

        // 運勢の流れ
        LifeStageRows = BuildLifeStageRows(chart);

        // 凶数・判断メモ
        KyokusuAlerts = BuildKyokusuAlerts(chart);
        // Derived from the alert list built just above, so the flag and the rows always agree.
        HasKyokusu = KyokusuAlerts.Count > 0;
        KyokusuSummary = KyokusuAdvisor.Summarize(chart);

        // 画数の算出根拠
        StrokeBreakdownRows = BuildStrokeBreakdownRows(chart);
    }

    public SeimeiChart Chart { get; }
    public string HeaderLine { get; }
    public string ReadingLabel { get; }
    public string RuleSetLabel { get; }
    public string MasterVersion { get; }
    public string PersonLabel { get; }
    public string TotalLabel { get; }
    public string OuterLabel { get; }
    public string SansaiLabel { get; }
    public string InYouLabel { get; }
    public string OverallLabel { get; }
    public string WarningsText { get; }
    public string EffectiveNote { get; }
    /// <summary>
    /// Read from Chart on each access, unlike WarningsText, which was joined once in the
    /// constructor.
    /// </summary>
    public bool HasWarnings => Chart.Warnings.Count > 0;
    public bool HasUnknownCharacters => Chart.HasUnknownCharacters;
    /// <summary>
    /// Text rows whose yin-yang column carries the marks 陽○ or 陰●.
    /// </summary>
    public IReadOnlyList<GridRow> GridRows { get; }
    /// <summary>
    /// The same grids as GridRows, with a plain 陽 or 陰 and flags marking the Person and Total grids
    /// for emphasis.
    /// </summary>
    public IReadOnlyList<GridCell> GridCells { get; }
    public IReadOnlyList<CharacterRow> CharacterRows { get; }
    public string SansaiText { get; }
    public string SansaiNote { get; }
    public string SansaiFortune { get; }
    public string InYouPattern { get; }
    public string InYouNote { get; }
    public string InYouFortune { get; }
    public IReadOnlyList<InYouCell> InYouCells { get; }
    public IReadOnlyList<LifeStageRow> LifeStageRows { get; }
    public IReadOnlyList<KyokusuAlertRow> KyokusuAlerts { get; }
    public bool HasKyokusu { get; }
    public string KyokusuSummary { get; }
    public IReadOnlyList<StrokeBreakdownRow> StrokeBreakdownRows { get; }

    /// <summary>人生の段階順に、各格の運勢の流れを組み立てます。</summary>
    public static IReadOnlyList<LifeStageRow> BuildLifeStageRows(SeimeiChart chart)
    {
        var rows = new List<LifeStageRow>();
        // Row order follows LifeStageMaster.InLifeOrder, not the grid order; every stage's Kind
        // must index a grid in chart.Grids.
        foreach (var stage in LifeStageMaster.InLifeOrder)
        {
            var g = chart.Grids[stage.Kind];
            rows.Add(new LifeStageRow(
                stage.StageName,
                stage.AgeBand,
                g.KindName,
                g.Strokes,
                g.Fortune.ToString(),
                LifeStageStory(stage, g)));
        }
        return rows;
    }

    private static string LifeStageStory(LifeStageMaster.LifeStageEntry stage, GridValue g)
    {
        // Any fortune value not listed falls back to the neutral "目安" wording, so new enum values
        // still produce text.
        string tone = g.Fortune switch
        {
            Fortune.大吉 => "とても安定した運気で、持ち味が素直に発揮されやすい時期",
            Fortune.吉 => "落ち着いた良い運気で、努力が実を結びやすい時期",
            Fortune.半吉 => "良い面と注意したい面が同居し、扱い方しだいで活きる時期",
            Fortune.凶 => "波が出やすく、足元を固める意識が安定につながる時期",
            Fortune.大凶 => "課題が出やすいとされるが、丁寧に手をかける目印として読む時期",
            _ => "傾向の目安として読む時期",
        };
        // The stage role and the tone are joined into one sentence, e.g. role R with Fortune.吉
        // gives "R。落ち着いた良い運気で、努力が実を結びやすい時期です。".
        return $"{stage.Role}。{tone}です。";
    }

    /// <summary>
    /// One row per alert, kept in the order returned by KyokusuAdvisor.Extract, with the fortune
    /// turned into a string.
    /// </summary>
    private static IReadOnlyList<KyokusuAlertRow> BuildKyokusuAlerts(SeimeiChart chart)
        => KyokusuAdvisor.Extract(chart)
            .Select(a => new KyokusuAlertRow(
                a.KindName, a.StageName, a.Strokes, a.LookupNumber,
                a.Fortune.ToString(), a.IsSevere, a.Advice))
            .ToArray();

    private static IReadOnlyList<StrokeBreakdownRow> BuildStrokeBreakdownRows(SeimeiChart chart)
    {
        var rows = new List<StrokeBreakdownRow>();
        // Labels count from 1 within each part, so a two-character surname and a one-character
        // given name give 姓1, 姓2, 名1.
        for (int i = 0; i < chart.SurnameCharacters.Count; i++)
        {
            var b = StrokeBreakdownService.For(chart.SurnameCharacters[i]);
            rows.Add(new StrokeBreakdownRow($"姓{i + 1}", b.Glyph, b.TotalStrokes, b.Formula, b.IsReference));
        }
        for (int i = 0; i < chart.GivenCharacters.Count; i++)
        {
            var b = StrokeBreakdownService.For(chart.GivenCharacters[i]);
            rows.Add(new StrokeBreakdownRow($"名{i + 1}", b.Glyph, b.TotalStrokes, b.Formula, b.IsReference));
        }
        return rows;
    }

    private static IReadOnlyList<InYouCell> BuildInYouCells(SeimeiChart chart)
    {
        var cells = new List<InYouCell>();
        // Falls back to the typed glyph when no resolved glyph exists, so an unknown character
        // still has a cell; IsSurname is true for this loop and false for the next.
        foreach (var c in chart.SurnameCharacters)
            cells.Add(new InYouCell(
                string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph,
                c.Strokes,
                c.InYou == InYouKind.陽,
                true));
        foreach (var c in chart.GivenCharacters)
            cells.Add(new InYouCell(
                string.IsNullOrEmpty(c.Glyph) ? c.InputGlyph : c.Glyph,
                c.Strokes,
                c.InYou == InYouKind.陽,
                false));
        return cells;
    }

    private static string BuildReadingLabel(NameProfile input)
    {
        // Blank or whitespace-only readings are dropped before joining, so a single reading gets
        // no stray space.
        var parts = new[] { input.SurnameReading, input.GivenReading }
            .Where(s => !string.IsNullOrWhiteSpace(s));
        var joined = string.Join(" ", parts).Trim();
        // For example, only "はなこ" gives "ふりがな：はなこ"; both blank give "ふりがな未入力".
        return !string.IsNullOrEmpty(joined) ? $"ふりがな：{joined}" : "ふりがな未入力";
    }

    /// <summary>
    /// Builds a three-part label joined by "・"; each part is two-way, so any glyph style other than
    /// Kyujitai is shown as 新字体.
    /// </summary>
    private static string RuleSetSignatureShort(CalculationProfile p)
    {
        var glyph = p.GlyphStyle == GlyphStyleMode.Kyujitai ? "旧字体" : "新字体";
        var radical = p.RadicalStroke == RadicalStrokeMode.KangxiIndependent ? "部首独立" : "部首通常";
        var reisu = p.Reisu == ReisuMode.Enabled ? "霊数あり" : "霊数なし";
        return $"{glyph}・{radical}・{reisu}";
    }

    /// <summary>
    /// Unmapped sources fall back to the enum member name rather than throwing.
    /// </summary>
    public static string SourceLabel(StrokeSource source) => source switch
    {
        StrokeSource.Bundled => "同梱",
        StrokeSource.Kyujitai => "旧字体",
        StrokeSource.Radical => "部首独立",
        StrokeSource.Kana => "かな",
        StrokeSource.Unihan => "Unihan",
        StrokeSource.Manual => "手動",
        StrokeSource.Unknown => "未登録",
        _ => source.ToString(),
    };

    private static string BuildSourceNote(Character c)
    {
        // Looks up variants by the typed glyph, not the resolved one, so the list matches the one
        // in BuildCharacterRow.
        var variants = VariantMaster.Candidates(c.InputGlyph);
        if (variants.Count == 0) return c.SourceNote;
        var listed = string.Join("・", variants.Select(v => v.Glyph));
        // With candidates, the note gains the variant glyphs joined by "・" and a pointer to the
        // switch button.
        return c.SourceNote + " ／異体字: " + listed + "（右のボタンで切替）";
    }

    private static CharacterRow BuildCharacterRow(Character c, bool isSurname, int idx,
        CalculationProfile profile, IReadOnlyDictionary<string, int> overrides)
    {
        // Each variant is resolved afresh with the character's surname flag, profile and
        // overrides; the notes list only satisfies the resolver and is then dropped.
        var variants = VariantMaster.Candidates(c.InputGlyph).Select(m =>
        {
            var notes = new List<string>();
            var vc = StrokeResolver.Resolve(m.Glyph, isSurname, profile, overrides, notes);
            // An unresolved variant is labeled as needing manual strokes instead of showing a
            // stroke count.
            var label = vc.IsUnknown ? $"{m.Glyph}（手動画数で指定）" : $"{m.Glyph} {vc.Strokes}画";
            // Surname flag and index are carried so that choosing an option identifies which
            // character it replaces.
            return new VariantOption(isSurname, idx, m.Glyph, vc.Strokes, label);
        }).ToArray();

        return new CharacterRow(
            Position: $"{(isSurname ? "姓" : "名")}{idx + 1}",
            InputGlyph: c.InputGlyph,
            Glyph: c.Glyph,
            Strokes: c.Strokes,
            Element: c.IsUnknown ? "—" : SeimeiCodes.Kanji(c.Element),
            InYou: c.IsUnknown ? "—" : (c.InYou == InYouKind.陽 ? "陽○" : "陰●"),
            Source: SourceLabel(c.Source),
            SourceNote: BuildSourceNote(c),
            IsUnknown: c.IsUnknown,
            Variants: variants);
    }
}

/// <summary>陰陽配列の1文字を結合するためのセルモデル（View が直接参照する）。</summary>
public sealed record InYouCell(string Glyph, int Strokes, bool IsYang, bool IsSurname)
{
    /// <summary>
    /// Mark and Label are both derived from IsYang, so the cell stores only the boolean.
    /// </summary>
    public string Mark => IsYang ? "○" : "●";
    public string Label => IsYang ? "陽" : "陰";
}
