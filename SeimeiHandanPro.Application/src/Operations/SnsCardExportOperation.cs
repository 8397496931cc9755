/*
 * Defines the request and result for exporting a social-media card as a PNG, and builds the card's
 * file name. A request names one of three templates, a square or portrait size and one of three
 * colour themes, along with the chart, a date and an output folder. The result reports the written
 * path, the pixel size and the byte count. SnsCardFileNaming builds the name from the template,
 * date, size and colour alone, so two exports get different names only when one of those four
 * values differs.
 */
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>1080px (正方形) / 1080x1350px (縦長) を指定。</summary>
public enum SnsCardSizeKind
{
    Square,
    Portrait,
}

/// <summary>3 種テンプレートを選択する列挙。</summary>
public enum SnsCardTemplateKind
{
    TodayKanji,
    SuriIntroduction,
    SansaiPoint,
}

/// <summary>SNS カード用カラーテーマ 3 種。</summary>
public enum SnsCardColorThemeKind
{
    /// <summary>白（本番デフォルト、SNS 可視性最高）。</summary>
    White,

    /// <summary>紺（術師ブランド強調）。</summary>
    Navy,

    /// <summary>生成り（柔らかい本番向け）。</summary>
    Kinari,
}

/// <summary>SNS カード PNG 出力リクエスト。</summary>
/// <param name="Template">テンプレート種別。</param>
/// <param name="ReferenceChart">姓名判断チャート。</param>
/// <param name="Date">内部計算対象日。</param>
/// <param name="Size">出力サイズ。</param>
/// <param name="ColorTheme">配色テーマ。</param>
/// <param name="Profile">占者プロフィール（null = デフォルト）。</param>
/// <param name="OutputDirectory">PNG 出力先ディレクトリ。null / 空 = %USERPROFILE%\Documents\SeimeiHandanPro\sns-cards。</param>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    SeimeiChart ReferenceChart,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile? Profile,
    string OutputDirectory);

/// <summary>SNS カード PNG 出力結果。</summary>
public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes,
    string Message);

/// <summary>SNS カード出力のファイル名生成ロジックを共通化する Operation 補助クラス。</summary>
public static class SnsCardFileNaming
{
    /// <summary>テンプレート・日付・サイズ・配色から一意なファイル名を生成する。</summary>
    public static string BuildFileName(
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardSizeKind size,
        SnsCardColorThemeKind colorTheme)
    {
        // Any value other than SuriIntroduction or SansaiPoint, including an undefined cast
        // integer, falls to "today-kanji", the same token TodayKanji gets.
        var templateToken = template switch
        {
            SnsCardTemplateKind.SuriIntroduction => "suri-introduction",
            SnsCardTemplateKind.SansaiPoint => "sansai-point",
            _ => "today-kanji",
        };
        // Every value except Portrait, undefined ones included, yields "square".
        var sizeToken = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        var colorToken = colorTheme switch
        {
            SnsCardColorThemeKind.Navy => "navy",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };
        // The date is written as eight digits, year then month then day, with no separators. For
        // example, SansaiPoint, Portrait and Navy give
        // sns_sansai-point_YYYYMMDD_portrait_navy.png. Repeating the same four inputs always gives
        // the same name.
        return $"sns_{templateToken}_{date:yyyyMMdd}_{sizeToken}_{colorToken}.png";
    }
}
