/*
 * Represents one checkbox row for a printable report chapter. Key, name and description are fixed
 * at construction, and IsEnabled is the only value that changes and notifies.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>印刷物に出す・出さない章の 1 行（チェックボックス）。</summary>
public sealed partial class ReportChapterItem : ObservableObject
{
    [ObservableProperty] private bool _isEnabled;

    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Setting the field directly raises no change notification during construction.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }

    public string DisplayName { get; }

    public string Description { get; }

    /// <summary>常に含める章（チェック不可）。</summary>
    public bool IsFixed { get; }

    public bool CanEdit => !IsFixed;

    /// <summary>
    /// Fixed rows are dimmed to 0.6 and also report CanEdit as false.
    /// </summary>
    public double RowOpacity => IsFixed ? 0.6 : 1.0;
}
