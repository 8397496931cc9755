/*
 * Draws the premium-only correlation diagram on a fixed 620x580 canvas: the five grids sit as
 * boxes on a circle, and arrows between them show only the relations that
 * GokakuCorrelationAdvisor.SansaiEdges returns for the chart. Redraw runs on each DataContext
 * change; it checks the edition first and then the presenter, and shows a notice if either check
 * fails. Node centres come purely from the fixed order and constants, so the same chart always
 * gives the same picture. Edges are drawn before nodes so the boxes sit above the line ends,
 * followed by the sansai summary line and a disclaimer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Presentation.Navigation;
using SeimeiHandanPro.Presentation.ViewModels;

namespace SeimeiHandanPro.Desktop.Controls;

/// <summary>
/// 五格相関図（天格-人格-地格-外格-総格を円周に配置し、三才の相生相剋(Relationship)関係のみを表示する）。
/// 完全決定的（同一命式→同一座標・同一線）。
/// SRP: この Control は描画だけを担当し、判定は Core の GokakuCorrelationAdvisor に委ねる。
/// </summary>
public sealed class GokakuCorrelationBoard : Control
{
    private const double CanvasWidth = 620;
    private const double CanvasHeight = 580;
    private const double Radius = 175;
    private const double BoxW = 138;
    private const double BoxH = 92;
    /// <summary>
    /// OriginX is half of CanvasWidth; OriginY sits above the middle so the sansai line and
    /// disclaimer fit below the circle.
    /// </summary>
    private const double OriginX = 310;
    private const double OriginY = 250;

    private readonly Canvas _canvas = new() { Width = CanvasWidth, Height = CanvasHeight };

    public GokakuCorrelationBoard()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        MinHeight = CanvasHeight + 24;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        // The diagram never scales: it always asks for 620x580, whatever space the parent offers.
        _canvas.Measure(new Size(CanvasWidth, CanvasHeight));
        return new Size(CanvasWidth, CanvasHeight);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(0, 0, CanvasWidth, CanvasHeight));
        return new Size(CanvasWidth, CanvasHeight);
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        // The edition check comes before the presenter check, so a non-premium edition shows the
        // notice even after a reading.
        if (!AppEdition.IsPremium)
        {
            _canvas.Children.Add(new TextBlock
            {
                Text = "五格相関図はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。",
                Foreground = ChartColors.Muted,
                Margin = new Thickness(8),
                TextWrapping = TextWrapping.Wrap,
                Width = CanvasWidth - 16
            });
            return;
        }

        ChartPresenter? presenter = (DataContext as ShellViewModel)?.Presenter;
        if (presenter is null)
        {
            _canvas.Children.Add(new TextBlock
            {
                Text = "鑑定を実行すると、ここに五格相関図が表示されます。",
                Foreground = ChartColors.Muted,
                Margin = new Thickness(8)
            });
            return;
        }

        SeimeiChart chart = presenter.Chart;
        // The index in this array decides each grid's place on the circle; every edge endpoint is
        // looked up here by Array.IndexOf.
        GridKind[] order =
        {
            GridKind.Heaven, GridKind.Person, GridKind.Earth, GridKind.Outer, GridKind.Total
        };

        var centers = new Point[order.Length];
        for (var i = 0; i < order.Length; i++)
        {
            // Starting at 90 degrees and stepping back 72 each time spaces the five points evenly
            // clockwise from the top, since screen Y is subtracted: Heaven at (310, 75), Person
            // about (476, 196), Earth (413, 392), Outer (207, 392), Total (144, 196).
            var angle = (90 - (72 * i)) * Math.PI / 180;
            centers[i] = new Point(
                OriginX + (Radius * Math.Cos(angle)),
                OriginY - (Radius * Math.Sin(angle)));
        }

        foreach (GokakuRelationEdge edge in GokakuCorrelationAdvisor.SansaiEdges(chart))
        {
            Point from = centers[Array.IndexOf(order, edge.From)];
            Point to = centers[Array.IndexOf(order, edge.To)];
            DrawEdge(from, to, edge);
        }

        for (var i = 0; i < order.Length; i++)
        {
            GridKind kind = order[i];
            GridValue g = chart.Grids[kind];
            _canvas.Children.Add(BuildNode(centers[i], kind, g));
        }

        var sansaiLine = new TextBlock
        {
            Text = $"{chart.Sansai.Pattern} … {chart.Sansai.Fortune}",
            FontSize = 13,
            Foreground = ChartColors.Fortune(chart.Sansai.Fortune.ToString()),
            FontWeight = FontWeights.SemiBold
        };
        // Placed 208 below the origin, at y 458, under the lowest boxes, whose bottoms reach about
        // 438.
        Canvas.SetLeft(sansaiLine, OriginX - 60);
        Canvas.SetTop(sansaiLine, OriginY + 208);
        _canvas.Children.Add(sansaiLine);

        var disclaimer = new TextBlock
        {
            Text = "※ 独自の可視化です。特定の流派固有の図法ではありません。"
                 + "三才の相生相剋は既存の判定に基づきます。",
            FontSize = 10.5,
            Foreground = ChartColors.Muted,
            TextWrapping = TextWrapping.Wrap,
            Width = CanvasWidth - 16
        };
        Canvas.SetLeft(disclaimer, 8);
        // The top is at 486, 94 above the canvas bottom, leaving room for the wrapped disclaimer.
        Canvas.SetTop(disclaimer, CanvasHeight - 94);
        _canvas.Children.Add(disclaimer);
    }

    private void DrawEdge(Point from, Point to, GokakuRelationEdge edge)
    {
        // ノードの枠内に食い込ませない、始点/終点の調整
        double dx = to.X - from.X;
        double dy = to.Y - from.Y;
        double dist = Math.Sqrt((dx * dx) + (dy * dy));
        double ux = 0.0, uy = 0.0;
        // When the centres are under one unit apart the direction stays zero, which avoids a
        // division by zero; start and end then stay at the two centres.
        if (dist >= 1)
        {
            ux = dx / dist;
            uy = dy / dist;
        }

        // Heaven and Person are about 206 apart, so trimming 74 from each end leaves a visible
        // line of about 58.
        var inset = 74.0;
        var start = new Point(from.X + (ux * inset), from.Y + (uy * inset));
        var end = new Point(to.X - (ux * inset), to.Y - (uy * inset));

        // Generates is drawn in the good colour, Overcomes in the bad one, and any other relation
        // in the accent colour; the same brush colours the arrow and the label badge.
        Brush stroke = edge.Relation switch
        {
            ElementRelationKind.Generates => ChartColors.Good,
            ElementRelationKind.Overcomes => ChartColors.Bad,
            _ => ChartColors.Accent
        };

        var line = new Line
        {
            X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y,
            Stroke = stroke, StrokeThickness = 2.2
        };
        _canvas.Children.Add(line);

        // 矢印頭（終点側）。相生・相剋はいずれも向きがあるため、矢印で順序を表す。
        var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
        var tipX = end.X;
        var tipY = end.Y;
        // The two back corners lie 11 units behind the tip along the line and 6.5 to either side
        // of it, giving a 13-wide arrowhead whose tip is the trimmed end point.
        var left = new Point(tipX - (11 * Math.Cos(angle)) + (6.5 * Math.Sin(angle)), tipY - (11 * Math.Sin(angle)) - (6.5 * Math.Cos(angle)));
        var right = new Point(tipX - (11 * Math.Cos(angle)) - (6.5 * Math.Sin(angle)), tipY - (11 * Math.Sin(angle)) + (6.5 * Math.Cos(angle)));
        var arrow = new Polygon { Fill = stroke };
        arrow.Points = new PointCollection { new Point(tipX, tipY), left, right };
        _canvas.Children.Add(arrow);

        var midX = (start.X + end.X) / 2;
        var midY = (start.Y + end.Y) / 2;
        var badge = new Border
        {
            Background = Brushes.White,
            BorderBrush = stroke,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(7, 2, 7, 2),
            Child = new TextBlock { Text = edge.Label, FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = stroke }
        };
        // The badge must be measured before it is added so its DesiredSize can centre it on the
        // line's midpoint.
        badge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(badge, midX - (badge.DesiredSize.Width / 2));
        Canvas.SetTop(badge, midY - (badge.DesiredSize.Height / 2));
        _canvas.Children.Add(badge);
    }

    private static Border BuildNode(Point center, GridKind kind, GridValue g)
    {
        // Fortune is converted to text for ChartColors.Fortune, so its string form decides the
        // border and label colour.
        var fortune = ChartColors.Fortune(g.Fortune.ToString());
        var box = new Border
        {
            Width = BoxW, Height = BoxH,
            BorderBrush = fortune,
            BorderThickness = new Thickness(1.8),
            Background = kind == GridKind.Person ? ChartColors.AccentSoft : Brushes.White,
            CornerRadius = new CornerRadius(9)
        };
        // Canvas positions the top-left corner, so half the box size is subtracted to centre the
        // box on its circle point.
        Canvas.SetLeft(box, center.X - (BoxW / 2));
        Canvas.SetTop(box, center.Y - (BoxH / 2));

        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new TextBlock
        {
            Text = g.KindName,
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = ChartColors.Ink,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        var numberLine = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 0) };
        numberLine.Inlines.Add(new Run($"{g.Strokes}") { FontSize = 24, FontWeight = FontWeights.Bold });
        numberLine.Inlines.Add(new Run(" 画") { FontSize = 11, Foreground = ChartColors.Muted });
        stack.Children.Add(numberLine);
        stack.Children.Add(new TextBlock { Text = $"81数理 No.{g.LookupNumber}", FontSize = 10, Foreground = ChartColors.Accent, HorizontalAlignment = HorizontalAlignment.Center });
        stack.Children.Add(new TextBlock
        {
            Text = g.Fortune.ToString(),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = fortune,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0)
        });

        box.Child = stack;
        return box;
    }
}
