namespace FortuneKit.Licensing;

/// <summary>
/// 体験版で入力できる生年月日の範囲（両端を含む）と、固定サンプルの生年月日。
/// </summary>
public static class TrialInputPolicy
{
    public static DateOnly WindowStart { get; } = new(1985, 1, 1);

    public static DateOnly WindowEnd { get; } = new(1985, 12, 31);

    /// <summary>体験版サンプル（佐藤 太郎 様）の生年月日。</summary>
    public static DateOnly DefaultDate { get; } = new(1985, 6, 15);

    public const string OutOfRangeMessage =
        "体験版では1985年1月1日〜1985年12月31日の生年月日のみ入力できます。ほかの生年月日の鑑定は製品版でご利用ください。";

    public static bool IsAllowed(DateOnly birthDate) => birthDate >= WindowStart && birthDate <= WindowEnd;
}
