namespace FortuneKit.Presentation.Services;

/// <summary>はい／いいえの確認ダイアログ（デスクトップ側が実装する）。</summary>
public interface IConfirmationDialog
{
    /// <summary>利用者が「はい」を選んだら true。</summary>
    bool Confirm(string title, string message);
}
