/*
 * Customers and their reading sessions: the records the shell and the CLI read and write, and
 * the store they go through. A customer without a birth date keeps DateOnly's default.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>お客様 1 人。BirthDate が default なら生年月日は未入力。LastReadingTheme は最新の鑑定のテーマ。</summary>
public sealed record CustomerDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo,
    DateTimeOffset CreatedAt,
    string? LastReadingTheme);

/// <summary>顧客検索。Text が空なら全員（氏名・ふりがなの部分一致）。</summary>
public sealed record CustomerSearchQuery(string Text, int Limit, int Offset);

/// <summary>顧客の新規登録。</summary>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>登録済み顧客の内容の書き換え。</summary>
public sealed record UpdateCustomerRequest(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>鑑定 1 件の記録。</summary>
public sealed record CreateReadingSessionRequest(string CustomerId, string? RuleSetId, string Theme);

/// <summary>顧客と鑑定履歴の保存先。</summary>
public interface ICustomerRepository
{
    /// <summary>表がなければ作る（何度呼んでもよい）。</summary>
    Task EnsureSchemaAsync(CancellationToken cancellationToken = default);

    /// <summary>新しく登録した順に返す。</summary>
    Task<IReadOnlyList<CustomerDto>> SearchAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default);

    Task InsertAsync(CustomerDto customer, CancellationToken cancellationToken = default);

    Task UpdateAsync(UpdateCustomerRequest request, CancellationToken cancellationToken = default);

    /// <summary>顧客とその鑑定履歴をすべて消す。</summary>
    Task DeleteAsync(string customerId, CancellationToken cancellationToken = default);

    Task InsertSessionAsync(ReadingSessionDto session, CancellationToken cancellationToken = default);

    /// <summary>新しい順に最大 limit 件。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListSessionsAsync(string customerId, int limit, CancellationToken cancellationToken = default);
}
