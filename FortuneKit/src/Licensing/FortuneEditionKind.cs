namespace FortuneKit.Licensing;

/// <summary>製品のエディション（ビルド時に決まる。認証状態とは別）。</summary>
public enum FortuneEditionKind
{
    Trial,
    Learning,
    Standard,
    Pro,
    Premium,
}
