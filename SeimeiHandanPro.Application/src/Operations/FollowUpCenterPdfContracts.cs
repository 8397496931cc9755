using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// フォローアップのレター文案を <see cref="FollowUpCenterPdfExport"/> へ渡す入力。
/// </summary>
/// <remarks>
/// <para>
/// 【engine / app / UI の境界】 本 record は値だけを運び、照合・文言生成・描画のロジックを一切持たない。
/// </para>
/// <para>
/// 【イミュータブル】 record + init プロパティで、呼び出し側で中身を書き換えられないようにする。
/// </para>
/// </remarks>
/// <param name="Today">PDF に載せる「本日」日付。</param>
/// <param name="ToDate">連絡時期ウィンドウの終端日。</param>
/// <param name="Months">連絡時期ウィンドウの月数(<paramref name="Today"/> からの起算)。</param>
/// <param name="TotalCustomerCount">窓内判定に渡した顧客の総数。</param>
/// <param name="Letters">窓内に該当した顧客の文面一式。</param>
/// <param name="SkippedCustomerNames">窓外だった顧客名。空リストでもよい。</param>
/// <param name="Disclaimer">免責文面の全文。</param>
/// <param name="OutputDirectory">PDF の書き出し先ディレクトリ。</param>
/// <param name="Profile">占い師プロフィール。省略時は null。</param>
/// <param name="IsTrial">試用中かどうか。</param>
/// <param name="DesignThemeId">PDF のデザインテーマ ID。省略時は null。</param>
public sealed record FollowUpCenterPdfRequest(
    DateOnly Today,
    DateOnly ToDate,
    int Months,
    int TotalCustomerCount,
    IReadOnlyList<FollowUpLetterInput> Letters,
    IReadOnlyList<string> SkippedCustomerNames,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// <see cref="FollowUpCenterPdfExport.Generate"/> の返却値。
/// </summary>
/// <param name="OutputPath">書き出した PDF のパス。</param>
/// <param name="BytesWritten">書き込んだバイト数。</param>
/// <param name="PageCount">生成した PDF のページ数。</param>
/// <param name="CustomerCount">文面が出力された顧客数。</param>
/// <param name="EventCount">出力された予定数。</param>
/// <param name="CreatedAt">PDF を生成した日時。</param>
/// <param name="Message">CLI / GUI に出す短い結果文面。</param>
public sealed record FollowUpCenterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CustomerCount,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
