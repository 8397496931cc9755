namespace FortuneKit.Presentation.Services;

/// <summary>保存先フォルダの選択（デスクトップ側が実装する）。</summary>
public interface ISaveLocationPicker
{
    /// <summary>選ばれたフォルダ。キャンセルなら null。</summary>
    string? PickFolder(string title, string initialFolder);
}
