namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>テーマ切替ボタンに並べる1項目。</summary>
public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
