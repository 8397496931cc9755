/*
 * Turns one export request into one PNG card. It first checks that the name-point template has a
 * chart, then builds the day's or the chart's text content and hands it to SnsCardElementBuilder
 * for a sized WPF element. That element is laid out off-screen and encoded. The file name comes
 * from template, date, size and colour theme, so repeating a request rewrites the same file. A
 * failed chart check comes back as a result with an empty path rather than an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Text;

namespace SeimeiHandanPro.Desktop.Rendering;

/// <summary>
/// SNS投稿素材（今日の漢字1枚 / 今日の数理案内1枚 / 名前の三才ワンポイント1枚）を、
/// WPFのRenderTargetBitmapのみで生成してPNGで保存する。
/// 外部の画像処理依存は使わない。生成は決定的（同じ条件＝同じ入力なら同じ出力）であり、
/// 日付を基準にする。命式の再計算はここでは行わない（テキスト層の純粋計算を呼ぶだけ）。
/// </summary>
public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    // 画像の寸法は、正方形が1080x1080、縦型が1080x1920。要素の配置は専用の画像テンプレートが行う。
    private const bool IsPremiumBuild = true;

    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        // 数理案内（kindのみ）は命式を要しないが、名前の三才ワンポイントは命式が要る。
        if (request.Template == SnsCardTemplateKind.SansaiPoint && request.ReferenceChart is null)
        {
            // Width, height and length are all zero here, and nothing has been created yet, not
            // even the output directory.
            return new SnsCardExportResult(string.Empty, 0, 0, 0, "名前の三才ワンポイントには、鑑定実行済みの命式が必要です。");
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);
        SnsTodayKanjiCard? today = null;
        SnsSuriIntroductionCard? suri = null;
        SnsSansaiPointCard? sansai = null;
        // Exactly one of the three content values is filled to match the template; the other two
        // stay null for the element builder.
        switch (request.Template)
        {
            case SnsCardTemplateKind.TodayKanji:
                today = SnsContentBuilder.BuildTodayKanji(request.Date);
                break;
            case SnsCardTemplateKind.SuriIntroduction:
                suri = SnsContentBuilder.BuildSuriIntroduction(request.Date);
                break;
            case SnsCardTemplateKind.SansaiPoint:
                sansai = SnsContentBuilder.BuildSansaiPoint(request.ReferenceChart!);
                break;
        }

        // SNS/画像はテンプレートごとの専用画像テンプレートで描く（構成は SnsCardElementBuilder を一次情報とする）
        var element = SnsCardElementBuilder.Build(request.Template, today, suri, sansai, request.ColorTheme, request.Profile ?? SeimeiHandanBranding.DefaultProfile, width, height);
        var fileName = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme);
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        RenderElementToPng(element, outputPath, width, height);

        var info = new FileInfo(outputPath);
        return new SnsCardExportResult(outputPath, width, height, info.Length, "SNS投稿素材を作成しました。");
    }

    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request) => [Export(request)];

    private static (int Width, int Height) SizeOf(SnsCardSizeKind size) =>
        size == SnsCardSizeKind.Portrait ? (1080, 1920) : (1080, 1080);

    /// <summary>
    /// 要素(SNS画像テンプレート)をサイズへ収めたうえでRenderTargetBitmapに描いてPNG保存する。
    /// </summary>
    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The element is not hosted in a window, so it must be measured, arranged and laid out by
        // hand; otherwise it would have no size and render blank.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        // At 96 DPI one device-independent unit is one pixel, so a 1080x1920 request yields
        // exactly 1080x1920 pixels.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(element);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
