/*
 * Turns a selected person's chart into a category-specific reading e-mail draft and exports it,
 * with editable greeting, closing and disclaimer templates, as a PDF. SetChart is the entry point:
 * it stores the chart, rule set and customer id, and auto-fills the addressee. GenerateDraft
 * re-runs the reading for the chosen category's theme and shapes it to the target length.
 * ExportPdf fills the placeholders in the templates and hands everything to the exporter. The
 * chart is only kept when AppEdition.IsPremium is true, and both commands check that flag again
 * themselves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using SeimeiHandanPro.Application.Operations;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Presentation.Navigation;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>
/// メール鑑定パック（プロ専用）。鑑定結果テキストを「お送りする鑑定メール」ドラフトへ変換し、
///  定型文テンプレート（レイアウト/定型文変更指示への受け皿）を差し込んで PDF に出力する。
///  表示・入力専用＝占術計算を持たない。
/// </summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    /// <summary>
    /// Null until SetChart receives a chart under the premium edition; GenerateDraft and HasChart
    /// both depend on it.
    /// </summary>
    private SeimeiChart? _chart;
    private string _ruleSetId = "SEIMEI_KUMAZAKI";
    private string _customerId = "";

    /// <summary>
    /// The default TargetChars of 1600 is one of these options.
    /// </summary>
    public IReadOnlyList<int> TargetCharOptions { get; } = new[] { 800, 1200, 1600, 2000, 2500, 3000 };

    /// <summary>自動入力した宛名（ユーザーの手動編集を上書きしないため）。</summary>
    private string? _autoFilledAddressee;

    public MailReadingPackViewModel(ExecuteReadingUseCase executeReading, IMailTemplateStore templateStore, IMailReadingPdfExporter pdfExporter, IPractitionerProfileStore profileStore)
    {
        _executeReading = executeReading;
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;

        // The templates are read once, at construction; the three properties are then edited in
        // memory and written back only by SaveTemplates.
        var set = _templateStore.Load();
        _greetingTemplate = set.Greeting;
        _closingTemplate = set.Closing;
        _disclaimerTemplate = set.Disclaimer;
    }

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;

    [ObservableProperty] private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;
    [ObservableProperty] private int _targetChars = 1600;
    [ObservableProperty] private string _addressee = "";
    [ObservableProperty] private string _draftText = "";
    [ObservableProperty] private int _charCount;
    [ObservableProperty] private string _status = "対象者を選び、鑑定を実行してから「ドラフトを生成」を押してください。";
    [ObservableProperty] private string _greetingTemplate;
    [ObservableProperty] private string _closingTemplate;
    [ObservableProperty] private string _disclaimerTemplate;
    [ObservableProperty] private string _templateStatus;

    public bool HasChart => _chart is not null;

    /// <summary>対象者が切り替わったらチャートを同期する（ShellViewModel の RefreshCockpit から呼ばれる）。</summary>
    public void SetChart(SeimeiChart? chart, string ruleSetId, string customerId)
    {
        // プレミアム版以外にはチャートを渡さない
        _chart = AppEdition.IsPremium ? chart : null;
        // A blank rule set id keeps the previous value, so the initial default survives until a
        // non-blank id arrives.
        if (!string.IsNullOrWhiteSpace(ruleSetId))
        {
            _ruleSetId = ruleSetId;
        }

        // 対象者が切り替わったら、前の対象者のドラフトを消す（別人の宛先で送ってしまう事故を防ぐ）。
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            DraftText = "";
            CharCount = 0;
            Status = "対象者が切り替わりました。「ドラフトを生成」を押してから出力してください。";
        }

        _customerId = customerId;
        // HasChart is computed from _chart, so its change notification has to be raised by hand
        // here.
        OnPropertyChanged(nameof(HasChart));

        if (chart is null || !AppEdition.IsPremium)
        {
            return;
        }

        // 宛名は未入力か、前回自動入力した値のままのときだけ補う（手動編集は上書きしない）。
        if (string.IsNullOrWhiteSpace(Addressee) || Addressee == _autoFilledAddressee)
        {
            Addressee = chart.DisplayName;
            _autoFilledAddressee = chart.DisplayName;
        }
    }

    [RelayCommand]
    private void GenerateDraft()
    {
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }

        if (_chart is null)
        {
            Status = "鑑定実行後にドラフトを生成できます。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        try
        {
            // The reading is executed again with the category's ReadingTheme rather than reused
            // from the chart, so every click runs a new reading.
            var p = _chart.Input;
            var request = new ReadingRequest(p.Surname, p.GivenName, p.SurnameReading, p.GivenReading,
                _ruleSetId, category.ReadingTheme, p.BirthDate, p.Gender, p.StrokeOverrides);
            var execution = _executeReading.Execute(request);
            var result = MailDraftBuilder.Build(execution.ReadingText, category.Id, TargetChars);

            DraftText = result.Text;
            CharCount = result.CharCount;
            // The builder supplies both bounds; a count on either bound still counts as in range.
            var inRange = result.CharCount >= result.LowerBound && result.CharCount <= result.UpperBound;
            Status = $"「{category.Label}」のドラフトを生成しました（本文 {result.CharCount}字・目標 {TargetChars}字の{(inRange ? "範囲内" : "範囲外")}・節 {result.UsedHeadings.Count}件）。";
        }
        catch (Exception ex)
        {
            // On failure, DraftText and CharCount keep their previous values; only the status
            // changes.
            Status = $"ドラフトの生成に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void SaveTemplates()
    {
        // Export always uses the current template properties, whether or not they have been saved.
        _templateStore.Save(new MailTemplateSet(GreetingTemplate, ClosingTemplate, DisclaimerTemplate));
        TemplateStatus = "定型文テンプレートを保存しました。次回以降のドラフト生成から使えます。";
    }

    [RelayCommand]
    private void ExportPdf()
    {
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }

        // SetChart clears DraftText when the customer changes, so this check stops a previous
        // person's draft from being exported.
        if (string.IsNullOrWhiteSpace(DraftText))
        {
            Status = "先に「ドラフトを生成」してください。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        // Name precedence: the trimmed Addressee, then the chart's DisplayName, then the fixed
        // honorific. For example, an addressee of "  B " is rendered as "B".
        var customerName = !string.IsNullOrWhiteSpace(Addressee) ? Addressee.Trim() : (_chart?.DisplayName ?? "お客様");

        // テンプレート内の {customerName} / {category} を差し込んでから PDF へ渡す（プレースホルダを置き換えないと原文のまま載る）
        string Fill(string t) => (t ?? "").Replace("{customerName}", customerName).Replace("{category}", category.Label);

        try
        {
            // The folder is built under the user's Documents folder, in a fixed three-level
            // subfolder.
            var outputDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "SeimeiHandanPro", "Exports", "メール鑑定パック");

            var profile = _profileStore.Load();
            var request = new MailReadingPdfRequest(
                customerName, category.Label, TargetChars, DraftText,
                Fill(GreetingTemplate), Fill(ClosingTemplate), Fill(DisclaimerTemplate),
                outputDir, profile, false);
            var result = _pdfExporter.Export(request);
            // The exporter's message and the output path are shown on separate lines.
            Status = $"{result.Message}\n{result.OutputPath}";
        }
        catch (Exception ex)
        {
            Status = $"PDF作成でエラーが発生しました: {ex.Message}";
        }
    }
}
