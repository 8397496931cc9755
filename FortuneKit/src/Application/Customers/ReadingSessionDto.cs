namespace FortuneKit.Application.Customers;

/// <summary>お客様 1 人の鑑定履歴 1 件。</summary>
public sealed record ReadingSessionDto(
    string SessionId,
    string CustomerId,
    string? RuleSetId,
    string Theme,
    DateTimeOffset CreatedAt);
