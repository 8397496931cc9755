/*
 * Builds a fixed-size WPF element tree for one social-media card. Build takes the theme colours
 * and makes a two-row grid. It fills the top row with one of three template bodies and the bottom
 * row with a brand footer. Template font sizes and gaps are fractions of the card's width and
 * height, so a layout keeps its proportions at any size. The body sits in a shrink-only Viewbox,
 * so long texts scale down rather than push into the footer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Text;

namespace SeimeiHandanPro.Desktop.Rendering;

/// <summary>
/// SNS カードのビジュアルツリー構築。
/// </summary>
public static class SnsCardElementBuilder
{
    /// <summary>
    /// Only the card argument that matches the template is read, so the others may be null. The
    /// result is always exactly width by height, whatever the host.
    /// </summary>
    public static FrameworkElement Build(
        SnsCardTemplateKind template,
        SnsTodayKanjiCard? todayKanji, SnsSuriIntroductionCard? suriIntroduction,
        SnsSansaiPointCard? sansaiPoint,
        SnsCardColorThemeKind theme, PractitionerProfile profile,
        double width, double height)
    {
        var (bg, fg, muted) = ThemeColors(theme);
        // Side padding is 7% of the width: on a card 1080 wide it is 75.6, which leaves body
        // panels 928.8 wide.
        var pad = width * 0.07;

        var root = new Grid { Width = width, Height = height, Background = bg };
        // Grid sizes the Auto footer row before the star row, so the body gets whatever height the
        // footer leaves.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // If the matching card is null, or the template has any other value, the body is an empty
        // panel, so the card still shows its background and footer.
        FrameworkElement content = template switch
        {
            SnsCardTemplateKind.TodayKanji when todayKanji != null => BuildTodayKanji(todayKanji, fg, muted, width, height, pad),
            SnsCardTemplateKind.SuriIntroduction when suriIntroduction != null => BuildSuriIntroduction(suriIntroduction, fg, muted, width, height, pad),
            SnsCardTemplateKind.SansaiPoint when sansaiPoint != null => BuildSansaiPoint(sansaiPoint, fg, muted, width, height, pad),
            _ => new StackPanel()
        };
        var wrapped = WrapToFit(content);
        Grid.SetRow(wrapped, 0);
        root.Children.Add(wrapped);

        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// コンテンツを Viewbox で包み、収まりきらない高さの時だけ等倍で縮小する
    /// （SNS カードは文量が多いと縦に溢れ、下部が切れる）。
    /// </summary>
    private static Viewbox WrapToFit(FrameworkElement content)
    {
        // Uniform keeps the aspect ratio, so a tall body that shrinks also narrows and gains wider
        // side margins; DownOnly never enlarges a short body.
        var viewbox = new Viewbox { Child = content, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
        viewbox.HorizontalAlignment = HorizontalAlignment.Stretch;
        viewbox.VerticalAlignment = VerticalAlignment.Stretch;
        return viewbox;
    }

    /// <summary>
    /// Returns the background, main text and secondary text brushes; any theme other than Navy
    /// or Kinari gets the white scheme. The navy background comes from the default branding profile,
    /// not from the profile passed to Build.
    /// </summary>
    private static (Brush bg, Brush fg, Brush muted) ThemeColors(SnsCardColorThemeKind theme) => theme switch
    {
        SnsCardColorThemeKind.Navy => (Brush(SeimeiHandanBranding.DefaultProfile.AccentColorHex), Brushes.White, Brush(185, 194, 208)),
        SnsCardColorThemeKind.Kinari => (Brush(243, 235, 221), Brush(31, 36, 48), Brush(124, 115, 99)),
        _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128))
    };

    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));

    // ReSharper disable once InconsistentNaming
    private static SolidColorBrush Brush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// From top to bottom the lines are the date caption, the count with its 画 suffix, the fortune
    /// label, the meaning and the overview; only the last two wrap. At width 1080 the count is
    /// 172.8 and the caption 45.36.
    /// </summary>
    private static FrameworkElement BuildTodayKanji(SnsTodayKanjiCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = new StackPanel { Width = width - pad * 2, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        // The format writes month and day without leading zeros.
        panel.Children.Add(Text($"{card.Date:yyyy年M月d日}の一字（画数と意味）", width * 0.042, muted, TextAlignment.Center));
        panel.Children.Add(Text($"{card.Number}画", width * 0.16, fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.FortuneLabel, width * 0.06, fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text(card.Meaning, width * 0.04, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.04, 0, 0)));
        panel.Children.Add(Text(card.Overview, width * 0.03, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildSuriIntroduction(SnsSuriIntroductionCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = new StackPanel { Width = width - pad * 2, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(Text("81数理の紹介", width * 0.05, muted, TextAlignment.Center));
        panel.Children.Add(Text($"No.{card.Number}", width * 0.14, fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        // Label and meaning share one wrapping line, joined by a full-width space.
        panel.Children.Add(Text(card.FortuneLabel + "　" + card.Meaning, width * 0.05, fg, TextAlignment.Center, bold: true, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.Overview, width * 0.032, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.04, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildSansaiPoint(SnsSansaiPointCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = new StackPanel { Width = width - pad * 2, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(Text("名前の三才ワンポイント", width * 0.05, muted, TextAlignment.Center));
        panel.Children.Add(Text(card.Pattern, width * 0.14, fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.FortuneLabel, width * 0.055, fg, TextAlignment.Center, bold: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        // Each relation line carries its fixed prefix and wraps, with only a small gap between the
        // two lines.
        panel.Children.Add(Text("天格→人格　" + card.RelationHeavenPerson, width * 0.03, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.04, 0, 0)));
        panel.Children.Add(Text("人格→地格　" + card.RelationPersonEarth, width * 0.03, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.015, 0, 0)));
        panel.Children.Add(Text(card.Tone, width * 0.03, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var stack = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        stack.Children.Add(new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 1, 0, 0), Opacity = 0.4, Margin = new Thickness(0, 0, 0, 10) });
        // A null, empty or whitespace practitioner name leaves the brand alone; otherwise a
        // full-width space joins the brand and the name.
        var name = string.IsNullOrWhiteSpace(profile.PractitionerName) ? profile.Brand : $"{profile.Brand}　{profile.PractitionerName}";
        // The footer uses a fixed size of 22 rather than a width fraction, so it stays the same on
        // every card size.
        stack.Children.Add(Text(name, 22, fg, TextAlignment.Center, bold: true));
        return stack;
    }

    /// <summary>
    /// Font size is floored at 10, so on a card 200 wide a 0.03 line, which would be 6, renders at
    /// 10; the margin defaults to zero.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, TextAlignment alignment,
        bool bold = false, bool wrap = false, Thickness? margin = null) => new()
    {
        Text = text, FontSize = Math.Max(10, fontSize), Foreground = foreground, TextAlignment = alignment,
        FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
        TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = margin ?? new Thickness(0)
    };
}
