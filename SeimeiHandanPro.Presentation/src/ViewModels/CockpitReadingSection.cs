namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// リーディング画面の独立領域（見出しと本文）。
/// </summary>
public sealed record CockpitReadingSection(string Heading, string Body);
