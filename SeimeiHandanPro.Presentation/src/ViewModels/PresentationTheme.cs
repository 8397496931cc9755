/*
 * Four boards presentation mode can enlarge, numbered in declaration order.
 */
namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>プレゼンモードで大きく映す盤。</summary>
public enum PresentationTheme
{
    GridBoard,
    SansaiInYouBoard,
    LifeStageBoard,
    KyokusuBoard,
}
