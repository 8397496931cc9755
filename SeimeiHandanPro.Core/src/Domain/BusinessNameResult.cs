namespace SeimeiHandanPro.Core.Domain;

/// <summary>
/// 商号（屋号）鑑定の結果。
/// </summary>
public sealed record BusinessNameResult(
    /// <summary>入力された商号</summary>
    string Input,
    /// <summary>算出に使用した計算プロファイル</summary>
    CalculationProfile Profile,
    /// <summary>文字列を構成する文字の一覧</summary>
    IReadOnlyList<Character> Characters,
    /// <summary>字画の総和（入力の全文字画数を合計した数）</summary>
    int TotalStrokes,
    /// <summary>吉凶表を引くための数</summary>
    int LookupNumber,
    /// <summary>吉凶（Fortune を参照）</summary>
    Fortune Fortune,
    /// <summary>吉凶表に基づく含意・意味</summary>
    string Meaning,
    /// <summary>吉凶表の注記</summary>
    string Note,
    /// <summary>五行</summary>
    FiveElement Element,
    /// <summary>頭字の字画数</summary>
    int HeadStrokes,
    /// <summary>尾字の字画数</summary>
    int TailStrokes,
    /// <summary>頭字の吉凶</summary>
    Fortune HeadFortune,
    /// <summary>尾字の吉凶</summary>
    Fortune TailFortune,
    /// <summary>商号の総合評価</summary>
    string BusinessEvaluation,
    /// <summary>警告・注意事項</summary>
    IReadOnlyList<string> Warnings,
    /// <summary>使用したマスターのバージョン</summary>
    string MasterVersion)
{
    /// <summary>未収録文字が含まれるか（判定の確実度が落ちる）</summary>
    public bool HasUnknownCharacters =>
        Characters.Any(c => c.IsUnknown);

    /// <summary>入力文字数（<see cref="Characters"/> の件数）</summary>
    public int CharacterCount => Characters.Count;
}
