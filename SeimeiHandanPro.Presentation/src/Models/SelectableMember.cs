/*
 * Wraps one customer with an observable checkbox flag; group compatibility takes only the rows
 * whose flag is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SeimeiHandanPro.Presentation.Models;

/// <summary>グループ相性のメンバー選択の 1 行（チェックボックス）。</summary>
public sealed partial class SelectableMember : ObservableObject
{
    [ObservableProperty] private bool _isSelected;

    public SelectableMember(CustomerListItem customer) => Customer = customer;

    public CustomerListItem Customer { get; }
}
