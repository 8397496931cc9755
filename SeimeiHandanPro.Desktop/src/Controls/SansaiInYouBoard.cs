/*
 * Builds the whole chart in code, inside a control whose only visual and logical child is one
 * vertical StackPanel. Redraw empties that panel and then fills it again. It shows either a
 * placeholder or two sections, each built by a static builder from the presenter. Those builders
 * are made from small shape helpers: a heading, a circle, an arrow and a cell box. Measuring and
 * arranging pass straight through to the panel. The panel is the only state the control keeps, so
 * every redraw starts from nothing.
 */
namespace SeimeiHandanPro.Desktop.Controls;

/// <summary>
/// 三才（天・人・地の五行）と陰陽の並びを図で表示する WPF ビジュアル。
/// 図面一式は C# で直接組み立てる。
///
/// 三才の円を並べた見取り図と、姓・名それぞれに ○（陽）●（陰）を
/// 横に積んだ陰陽図を、1 枚の図に収める。
/// </summary>
public sealed class SansaiInYouBoard : System.Windows.Controls.Control
{
    /// <summary>
    /// All drawn content goes into this panel. The constructor registers it as a visual and logical
    /// child, and the two overrides below expose it to WPF's visual tree.
    /// </summary>
    private readonly System.Windows.Controls.StackPanel _panel = new();

    public SansaiInYouBoard()
    {
        AddVisualChild(_panel);
        AddLogicalChild(_panel);
        // Redraw is called only from this handler, so the content is rebuilt each time a new
        // DataContext is set.
        DataContextChanged += (_, _) => Redraw();
        // This keeps the reserved height even when only the short placeholder line is shown.
        MinHeight = 360;
    }

    protected override int VisualChildrenCount => 1;
    /// <summary>
    /// The index is ignored because the count above is fixed at one.
    /// </summary>
    protected override System.Windows.Media.Visual GetVisualChild(int index) => _panel;

    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
        // If the parent offers unlimited width, as a horizontal scroll area does, the width falls
        // back to 720. Otherwise the offered width is used as it is. The height is measured as
        // unbounded, so the reported height is exactly the panel's natural content height.
        var width = double.IsInfinity(constraint.Width) ? 720d : constraint.Width;
        _panel.Measure(new System.Windows.Size(width, double.PositiveInfinity));
        return new System.Windows.Size(width, _panel.DesiredSize.Height);
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
    {
        // The panel gets the full arranged rectangle, with no inset.
        _panel.Arrange(new System.Windows.Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void Redraw()
    {
        // Clearing first makes repeated DataContext changes replace the drawing rather than add to
        // it.
        _panel.Children.Clear();

        // The drawing needs a ShellViewModel with a non-null Presenter. A null DataContext, any
        // other type, or a null Presenter shows the placeholder and stops here.
        if (DataContext is not Presentation.ViewModels.ShellViewModel { Presenter: { } presenter })
        {
            _panel.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "鑑定を実行すると、ここに三才・陰陽の図が表示されます。",
                Foreground = ChartColors.Muted,
                Margin = new System.Windows.Thickness(8)
            });
            return;
        }

        // The sections stack in this order, with the three-element diagram above the light/dark
        // row.
        _panel.Children.Add(BuildSansai(presenter));
        _panel.Children.Add(BuildInYou(presenter));
    }

    // ---- 三才 ------------------------------------------------------

    private static System.Windows.FrameworkElement BuildSansai(Presentation.ViewModels.ChartPresenter p)
    {
        // Each role label is paired with the text that SeimeiCodes.Kanji gives for the matching
        // element.
        var s = p.Chart.Sansai;
        (string Role, string Element)[] roles =
        [
            ("天", Core.Domain.SeimeiCodes.Kanji(s.Heaven)),
            ("人", Core.Domain.SeimeiCodes.Kanji(s.Person)),
            ("地", Core.Domain.SeimeiCodes.Kanji(s.Earth))
        ];

        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0, 0, 0, 16) };
        stack.Children.Add(Heading("三才（天→人→地の五行）"));

        var row = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new System.Windows.Thickness(0, 6, 0, 6)
        };
        // An arrow follows only the first two circles. That gives five children in order: circle,
        // arrow, circle, arrow, circle.
        for (var i = 0; i < 3; i++)
        {
            row.Children.Add(Circle(roles[i].Role, roles[i].Element));
            if (i < 2)
            {
                row.Children.Add(Arrow());
            }
        }
        stack.Children.Add(row);

        // The colour is chosen from the string form of Fortune. The text joins the pattern and the
        // fortune with an ellipsis.
        var verdict = new System.Windows.Controls.TextBlock
        {
            FontSize = 14,
            Margin = new System.Windows.Thickness(0, 6, 0, 0),
            Foreground = ChartColors.Fortune(s.Fortune.ToString())
        };
        verdict.Inlines.Add(new System.Windows.Documents.Run($"{s.Pattern} … {s.Fortune}")
        {
            FontWeight = System.Windows.FontWeights.SemiBold
        });
        stack.Children.Add(verdict);

        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = s.Note,
            FontSize = 11.5,
            Foreground = ChartColors.Muted,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 2, 0, 0)
        });
        return stack;
    }

    private static System.Windows.FrameworkElement BuildInYou(Presentation.ViewModels.ChartPresenter p)
    {
        var stack = new System.Windows.Controls.StackPanel();
        stack.Children.Add(Heading("陰陽（姓→名の○●の並び）"));

        var line = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new System.Windows.Thickness(0, 6, 0, 6)
        };
        // One box is added per cell, in the order the presenter supplies them.
        foreach (var cell in p.InYouCells)
        {
            line.Children.Add(InYouBox(cell));
        }
        // An empty cell list gets a placeholder so the row is not blank. The verdict and note
        // below are still drawn.
        if (p.InYouCells.Count == 0)
        {
            line.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "（文字なし）",
                Foreground = ChartColors.Muted
            });
        }
        stack.Children.Add(line);

        // Unlike the three-element section, InYouFortune is passed to the colour lookup already as
        // a string.
        var verdict = new System.Windows.Controls.TextBlock
        {
            FontSize = 14,
            Margin = new System.Windows.Thickness(0, 6, 0, 0),
            Foreground = ChartColors.Fortune(p.InYouFortune)
        };
        verdict.Inlines.Add(new System.Windows.Documents.Run(p.InYouPattern + " … " + p.InYouFortune)
        {
            FontWeight = System.Windows.FontWeights.SemiBold
        });
        stack.Children.Add(verdict);

        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = p.InYouNote,
            FontSize = 11.5,
            Foreground = ChartColors.Muted,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 2, 0, 0)
        });
        return stack;
    }

    // ---- 図形部品 ---------------------------------------------------

    private static System.Windows.Controls.TextBlock Heading(string text) =>
        new()
        {
            Text = text,
            FontSize = 14,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = ChartColors.Accent
        };

    /// <summary>格名つきの円。三才の見取り図で、天→人→地をこの形で並べる。</summary>
    private static System.Windows.FrameworkElement Circle(string role, string element)
    {
        // The 74-pixel grid holds a 70-pixel ring and the text stack in the same cell. The text is
        // therefore centred over the ring, with 2 pixels to spare on each side.
        var grid = new System.Windows.Controls.Grid { Width = 74, Height = 74, VerticalAlignment = System.Windows.VerticalAlignment.Center };

        var ring = new System.Windows.Shapes.Ellipse
        {
            Width = 70,
            Height = 70,
            Stroke = ChartColors.Accent,
            StrokeThickness = 1.6,
            Fill = ChartColors.AccentSoft
        };
        grid.Children.Add(ring);

        var text = new System.Windows.Controls.StackPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
        text.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = role,
            FontSize = 12,
            Foreground = ChartColors.Accent,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
        });
        text.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = element,
            FontSize = 22,
            FontWeight = System.Windows.FontWeights.Bold,
            Foreground = ChartColors.Ink,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
        });
        grid.Children.Add(text);
        return grid;
    }

    /// <summary>
    /// The 8-pixel margin on each side keeps the arrow clear of the neighbouring circles.
    /// </summary>
    private static System.Windows.FrameworkElement Arrow() =>
        new System.Windows.Controls.TextBlock
        {
            Text = "→",
            FontSize = 22,
            Foreground = ChartColors.Ink,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(8, 0, 8, 0)
        };

    /// <summary>方形で文字の○●を1マスに見せる。</summary>
    private static System.Windows.FrameworkElement InYouBox(Presentation.ViewModels.InYouCell cell)
    {
        var border = new System.Windows.Controls.Border
        {
            Width = 54,
            Height = 64,
            BorderBrush = ChartColors.Grid,
            BorderThickness = new System.Windows.Thickness(1),
            Background = cell.IsSurname ? System.Windows.Media.Brushes.White : ChartColors.AccentSoft,
            Margin = new System.Windows.Thickness(0, 0, 8, 0),
            CornerRadius = new System.Windows.CornerRadius(4)
        };

        var stack = new System.Windows.Controls.StackPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        // Yang marks are drawn in the accent colour, and all other marks in ink.
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = cell.Mark,
            FontSize = 24,
            Foreground = cell.IsYang ? ChartColors.Accent : ChartColors.Ink,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
        });
        // The stroke count is followed by 画, so 12 strokes reads "12画".
        stack.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = cell.Strokes + "画",
            FontSize = 9.5,
            Foreground = ChartColors.Muted,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
        });

        border.Child = stack;
        return border;
    }
}
