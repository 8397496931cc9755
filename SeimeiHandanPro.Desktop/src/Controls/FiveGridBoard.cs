/*
 * Draws the five-grid board as a vertical stack of rows, one per GridCell from the
 * ShellViewModel's presenter, using the shared ChartColors palette. The control hosts a single
 * StackPanel as its only visual and logical child. It rebuilds every row from scratch whenever
 * DataContext is replaced, and without a presenter it shows a placeholder line instead. Each row
 * is a four-column Grid: grid name, stroke count with lookup number, Element and InYou with
 * meaning, and a coloured fortune badge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeimeiHandanPro.Presentation.ViewModels;

namespace SeimeiHandanPro.Desktop.Controls;

/// <summary>五格盤の配色（Pixel Hanko 視覚仕様: 淡・中間）。</summary>
internal static class ChartColors
{
    public static readonly Brush Ink        = New("#1F2430");
    public static readonly Brush Muted      = New("#6B7280");
    public static readonly Brush Grid       = New("#E6E8EF");
    public static readonly Brush Accent     = New("#3F6FA0");
    public static readonly Brush AccentSoft = New("#EAF1F8");
    public static readonly Brush Person     = New("#3F6FA0");
    public static readonly Brush Good       = New("#1F7A4D");  // 吉凶（判定可読性のため保持）
    public static readonly Brush Bad        = New("#B23A48");
    /// <summary>
    /// Only the four exact strings map to Good or Bad; any other value, including an empty string,
    /// falls back to Accent, so callers passing an enum's ToString get these colours only when it
    /// produces these strings.
    /// </summary>
    public static Brush Fortune(string fortune) => fortune switch
    {
        "大吉" or "吉" => Good,
        "凶" or "大凶" => Bad,
        _ => Accent,
    };
    /// <summary>
    /// Throws if the string is not a colour ColorConverter can parse; the brushes above are built
    /// once, when the class is first used.
    /// </summary>
    public static Brush New(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
}

/// <summary>五格盤（天格・人格・地格・外格・総格）の板（XAML層は薄く、値はPresenterから）。</summary>
public sealed class FiveGridBoard : Control
{
    private readonly StackPanel _panel = new();

    public FiveGridBoard()
    {
        // AddVisualChild and the overrides of VisualChildrenCount and GetVisualChild must agree on
        // this one child, or WPF will neither render nor hit-test the panel.
        AddVisualChild(_panel);
        AddLogicalChild(_panel);
        // Rows are rebuilt only when DataContext is replaced; changes inside the same view model
        // do not trigger Redraw.
        DataContextChanged += (_, _) => Redraw();
        MinHeight = 420;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _panel;

    protected override Size MeasureOverride(Size constraint)
    {
        // With an unbounded width, such as inside a horizontal ScrollViewer, the board assumes
        // 720; the height stays unbounded so the panel reports the full height of all rows.
        var width = double.IsInfinity(constraint.Width) ? 720 : constraint.Width;
        _panel.Measure(new Size(width, double.PositiveInfinity));
        return new Size(width, _panel.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _panel.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void Redraw()
    {
        // Clearing first means each call replaces the rows instead of appending to them.
        _panel.Children.Clear();
        ChartPresenter? presenter = (DataContext as ShellViewModel)?.Presenter;
        if (presenter is null)
        {
            _panel.Children.Add(new TextBlock
            {
                Text = "鑑定を実行すると、ここに五格盤（天・人・地・外・総）が表示されます。",
                Foreground = ChartColors.Muted,
                Margin = new Thickness(8)
            });
            return;
        }

        foreach (var cell in presenter.GridCells)
        {
            _panel.Children.Add(BuildGridRow(cell));
        }
    }

    private static Border BuildGridRow(GridCell cell)
    {
        // The person grid gets twice the border thickness (1.6 against 0.8) and the soft accent
        // background so the main fortune stands out.
        var border = new Border
        {
            BorderBrush = ChartColors.Grid,
            BorderThickness = new Thickness(cell.IsPerson ? 1.6 : 0.8),
            Background = cell.IsPerson ? ChartColors.AccentSoft : Brushes.White,
            Padding = new Thickness(14, 10, 14, 10),
            Margin = new Thickness(0, 0, 0, 8),
            CornerRadius = new CornerRadius(6)
        };

        var grid = new Grid();
        // Fixed 88 and 96 wide columns keep names and numbers aligned across rows; the star column
        // takes the rest and the auto column fits the badge.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(88) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var kindLabel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        kindLabel.Children.Add(new TextBlock
        {
            Text = cell.KindName,
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = cell.IsPerson ? ChartColors.Person : ChartColors.Ink
        });
        if (cell.IsPerson)
        {
            kindLabel.Children.Add(new TextBlock { Text = "主運", FontSize = 10, Foreground = ChartColors.Person });
        }

        // Not exclusive with IsPerson: a cell flagged both ways shows both small labels.
        if (cell.IsTotal)
        {
            kindLabel.Children.Add(new TextBlock { Text = "総合", FontSize = 10, Foreground = ChartColors.Muted });
        }

        Grid.SetColumn(kindLabel, 0);
        grid.Children.Add(kindLabel);

        var numbers = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var strokeLine = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        strokeLine.Inlines.Add(
            new System.Windows.Documents.Run($"{cell.Strokes}")
            {
                FontSize = 26,
                FontWeight = FontWeights.Bold,
                Foreground = ChartColors.Ink
            });
        strokeLine.Inlines.Add(
            new System.Windows.Documents.Run(" 画")
            {
                FontSize = 12,
                Foreground = ChartColors.Muted
            });
        numbers.Children.Add(strokeLine);
        numbers.Children.Add(new TextBlock { Text = $"81数理 No.{cell.LookupNumber}", FontSize = 10, Foreground = ChartColors.Accent });
        Grid.SetColumn(numbers, 1);
        grid.Children.Add(numbers);

        var attrs = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        attrs.Children.Add(new TextBlock { Text = "五行 " + cell.Element + "　陰陽 " + cell.InYou, FontSize = 12, Foreground = ChartColors.Ink });
        // An empty or whitespace meaning adds no second line, so the attribute block stays one
        // text line high.
        if (!string.IsNullOrWhiteSpace(cell.Meaning))
        {
            attrs.Children.Add(new TextBlock { Text = cell.Meaning, FontSize = 11.5, Foreground = ChartColors.Muted, TextWrapping = TextWrapping.Wrap });
        }

        Grid.SetColumn(attrs, 2);
        grid.Children.Add(attrs);

        var fortuneBadge = new Border
        {
            Background = ChartColors.Fortune(cell.Fortune),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10, 3, 10, 3),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = cell.Fortune,
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White
            }
        };
        Grid.SetColumn(fortuneBadge, 3);
        grid.Children.Add(fortuneBadge);

        border.Child = grid;
        return border;
    }
}
