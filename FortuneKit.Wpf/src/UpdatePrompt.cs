using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>
/// 起動後の更新確認。このアプリは更新の配信元を持たない（どのコードも更新サーバーを指定しない）ため、
/// 確認する先が無く、何も尋ねずに終わる。
/// </summary>
public static class UpdatePrompt
{
    public static void StartBackgroundCheck(Window owner, string productId)
    {
    }
}
