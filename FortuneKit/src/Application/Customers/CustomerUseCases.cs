/*
 * The customer use cases the shell and the CLI call. Ids are new GUIDs and times are taken when
 * the record is made; the store does the rest.
 */
namespace FortuneKit.Application.Customers;

public sealed class InitializeCustomerStoreUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(CancellationToken cancellationToken = default) =>
        repository.EnsureSchemaAsync(cancellationToken);
}

public sealed class SearchCustomersUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<CustomerDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken cancellationToken = default) =>
        repository.SearchAsync(query, cancellationToken);
}

public sealed class CreateCustomerUseCase(ICustomerRepository repository)
{
    public async Task<CustomerDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken cancellationToken = default)
    {
        var customer = new CustomerDto(
            Guid.NewGuid().ToString("N"),
            request.DisplayName.Trim(),
            request.Kana.Trim(),
            request.BirthDate,
            request.BirthTime,
            request.Gender,
            request.Contact,
            request.Memo,
            DateTimeOffset.Now,
            LastReadingTheme: null);
        await repository.InsertAsync(customer, cancellationToken).ConfigureAwait(false);
        return customer;
    }
}

public sealed class UpdateCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(UpdateCustomerRequest request, CancellationToken cancellationToken = default) =>
        repository.UpdateAsync(request with { DisplayName = request.DisplayName.Trim(), Kana = request.Kana.Trim() }, cancellationToken);
}

/// <summary>顧客を削除する。その方の鑑定履歴も一緒に消える。</summary>
public sealed class DeleteCustomerUseCase(ICustomerRepository repository)
{
    public Task ExecuteAsync(string customerId, CancellationToken cancellationToken = default) =>
        repository.DeleteAsync(customerId, cancellationToken);
}

public sealed class CreateReadingSessionUseCase(ICustomerRepository repository)
{
    public async Task<ReadingSessionDto> ExecuteAsync(CreateReadingSessionRequest request, CancellationToken cancellationToken = default)
    {
        var session = new ReadingSessionDto(
            Guid.NewGuid().ToString("N"), request.CustomerId, request.RuleSetId, request.Theme, DateTimeOffset.Now);
        await repository.InsertSessionAsync(session, cancellationToken).ConfigureAwait(false);
        return session;
    }
}

/// <summary>顧客の鑑定履歴を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase(ICustomerRepository repository)
{
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int limit, CancellationToken cancellationToken = default) =>
        repository.ListSessionsAsync(customerId, limit, cancellationToken);
}
