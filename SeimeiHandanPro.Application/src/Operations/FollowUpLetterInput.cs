namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// フォローレター生成入力。<see cref="SeimeiFollowUpDetector.Detect"/> の検出結果と
/// 顧客情報・挨拶・結びを束ねる。
/// </summary>
public sealed record FollowUpLetterInput(
    string CustomerId,
    string CustomerName,
    string CurrentStatusLine,
    IReadOnlyList<SeimeiFollowUpEvent> Events,
    string Greeting,
    string Closing);
