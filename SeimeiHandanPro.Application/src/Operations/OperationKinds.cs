namespace SeimeiHandanPro.Application.Operations;

/// <summary>プレミアム一括で作るシートの種類。</summary>
public enum PremiumBatchKind
{
    /// <summary>標準の鑑定書。</summary>
    Standard,

    /// <summary>一生鑑定書。</summary>
    Lifetime,

    /// <summary>リピーター差分レポート。</summary>
    Diff,
}

/// <summary>講師キットの難易度。</summary>
public enum LecturerKitLevel
{
    /// <summary>初級（画数と人格）。</summary>
    Beginner,

    /// <summary>中級（五格すべて＋三才）。</summary>
    Intermediate,
}
