/*
 * Runs the customer, reading-session and appointment use cases against real SQLite files in a
 * per-test temporary folder. The customer and practice repositories share one database path. Each
 * helper call builds a repository over a fresh connection factory, and Customers takes an optional
 * key so that a wrong key can be tried. Dispose clears the connection pools before deleting the
 * folder so that no open handle blocks the delete.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace SeimeiHandanPro.Tests;

public sealed class CustomerPracticeTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own uniquely named folder, so tests never share a database.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("seimei-data-").FullName;

    private string DbPath => Path.Combine(_dir, "Data", "seimei-pro.db");

    // As App.ConfigureServices wires them, on SeimeiHandanAppPlatform.CreateDataOptions()'s shape.
    private SqliteCustomerRepository Customers(string key = "TESTKEY") =>
        new(new SqliteConnectionFactory(new SqliteDataOptions(DbPath, key)));

    /// <summary>
    /// Same path and key as Customers, so both repositories work on the same database file.
    /// </summary>
    private SqlitePracticeRepository Practice() =>
        new(new SqliteConnectionFactory(new SqliteDataOptions(DbPath, "TESTKEY")));

    public void Dispose()
    {
        // Connection pools are cleared first, because a pooled connection could still hold the
        // file open.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, recursive: true);
    }

    [Fact]
    public async Task Customers_CreateSearchUpdateDelete_AndTheirSessionsGoWithThem()
    {
        var repo = Customers();
        await new InitializeCustomerStoreUseCase(repo).ExecuteAsync();
        var create = new CreateCustomerUseCase(repo);
        var search = new SearchCustomersUseCase(repo);
        // Only 佐藤 gets a reading session, and the last assertion checks that deleting him removes
        // it too.
        var sato = await create.ExecuteAsync(new CreateCustomerRequest("佐藤 太郎", "さとう たろう", new DateOnly(1985, 6, 15), null, Gender.Male, "", ""));
        // default(DateOnly) with a birth time of 9:30 is stored and read back unchanged, as the
        // tuple check below shows.
        var suzuki = await create.ExecuteAsync(new CreateCustomerRequest("鈴木 花子", "すずき はなこ", default, new TimeOnly(9, 30), Gender.Female, "", ""));
        await new CreateReadingSessionUseCase(repo).ExecuteAsync(new CreateReadingSessionRequest(sato.CustomerId, "SEIMEI_KUMAZAKI", "仕事運"));

        Assert.Equal(sato.CustomerId, Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("佐藤", 100, 0))).CustomerId);
        // Search matches the kana reading as well as the display name.
        var found = Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("はなこ", 100, 0)));
        Assert.Equal((default(DateOnly), new TimeOnly(9, 30), Gender.Female), (found.BirthDate, found.BirthTime, found.Gender));

        await new UpdateCustomerUseCase(repo).ExecuteAsync(new UpdateCustomerRequest(
            suzuki.CustomerId, "鈴木 花", "すずき はな", new DateOnly(1990, 2, 3), null, Gender.Female, "090-0000-0000", "改名"));
        await new DeleteCustomerUseCase(repo).ExecuteAsync(sato.CustomerId);

        var left = Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("", 100, 0)));
        Assert.Equal(("鈴木 花", new DateOnly(1990, 2, 3), "改名"), (left.DisplayName, left.BirthDate, left.Memo));
        // The deleted customer's session list comes back empty.
        Assert.Empty(await new ListReadingSessionsUseCase(repo).ExecuteAsync(sato.CustomerId, 50));
    }

    [Fact]
    public async Task ReadingSessions_AreListedNewestFirst_AndTheNewestThemeShowsOnTheCustomer()
    {
        var repo = Customers();
        await new InitializeCustomerStoreUseCase(repo).ExecuteAsync();
        var customer = await new CreateCustomerUseCase(repo).ExecuteAsync(
            new CreateCustomerRequest("田中 美咲", "たなか みさき", new DateOnly(1990, 2, 3), null, Gender.Female, "", ""));
        var record = new CreateReadingSessionUseCase(repo);
        // Sessions are recorded in the order 総合, 結婚, 仕事.
        foreach (var theme in new[] { "総合", "結婚", "仕事" })
            await record.ExecuteAsync(new CreateReadingSessionRequest(customer.CustomerId, null, theme));

        // With a limit of 2 only the two newest sessions come back, newest first.
        var sessions = await new ListReadingSessionsUseCase(repo).ExecuteAsync(customer.CustomerId, 2);

        Assert.Equal(["仕事", "結婚"], sessions.Select(s => s.Theme));
        // The customer's LastReadingTheme is the theme of the newest session.
        Assert.Equal("仕事", (await new SearchCustomersUseCase(repo).ExecuteAsync(new CustomerSearchQuery("", 100, 0)))[0].LastReadingTheme);
    }

    [Fact]
    public async Task SeedCustomers_AsAppRunSeedCustomers_AreStoredWithBirthDateAndGender()
    {
        var repo = Customers();
        await new InitializeCustomerStoreUseCase(repo).ExecuteAsync();
        var createUseCase = new CreateCustomerUseCase(repo);
        var samples = new (string Name, string Kana, int Y, int M, int D, Gender G)[]
        {
            ("検証家族 父", "けんしょうかぞく ちち", 1968, 3, 12, Gender.Male),
            ("検証家族 母", "けんしょうかぞく はは", 1971, 9, 4, Gender.Female),
        };
        foreach (var s in samples)
        {
            await createUseCase.ExecuteAsync(new CreateCustomerRequest(
                s.Name, s.Kana, new DateOnly(s.Y, s.M, s.D), null, s.G, "", "検証用サンプル顧客（--seed-customers）"));
        }

        // A kana prefix search with a limit of 500 finds both seeded customers.
        var stored = await new SearchCustomersUseCase(repo).ExecuteAsync(new CustomerSearchQuery("けんしょう", 500, 0));

        Assert.Equal(2, stored.Count);
        var father = Assert.Single(stored, c => c.DisplayName == "検証家族 父");
        Assert.Equal((new DateOnly(1968, 3, 12), Gender.Male), (father.BirthDate, father.Gender));
    }

    [Fact]
    public async Task Appointments_ListNewestFirst_RevenueSummary_AndMonthlyRevenue()
    {
        var repo = Practice();
        await new InitializePracticeStoreUseCase(repo).ExecuteAsync();
        // The month boundaries follow the clock at run time, so the expected month labels are
        // computed from DateTime.Now, not fixed.
        var now = DateTime.Now;
        var monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Local);
        var create = new CreateAppointmentUseCase(repo);
        // Three appointments: mid last month (5000), the first instant of this month (8000) and
        // early next month (10000).
        foreach (var (when, fee) in new[] { (monthStart.AddMonths(-1).AddDays(14), 5000), (monthStart, 8000), (monthStart.AddMonths(1).AddDays(3), 10000) })
            await create.ExecuteAsync(new CreateAppointmentRequest("佐藤 太郎", new DateTimeOffset(when), fee, "総合", "予約", ""));

        var list = await new ListAppointmentsUseCase(repo).ExecuteAsync(50);
        var summary = await new GetRevenueSummaryUseCase(repo).ExecuteAsync();
        var monthly = await new GetMonthlyRevenueUseCase(repo).ExecuteAsync(12);

        // The list is ordered by scheduled time, newest first.
        Assert.Equal([10000, 8000, 5000], list.Select(a => a.Fee));
        Assert.Equal(new DateTimeOffset(monthStart), list[1].ScheduledAt);
        // The summary's 1 and 8000 match this month's single appointment, and its 3 and 23000
        // match all three (5000+8000+10000).
        Assert.Equal(new RevenueSummaryDto(1, 8000, 3, 23000, 1), summary);
        Assert.Equal(12, monthly.Count);
        // Twelve months end with the current one: index 11 is this month and index 10 is last
        // month. Next month's 10000 falls outside, so the months sum to 13000.
        Assert.Equal(new MonthlyRevenueDto(monthStart.ToString("yyyy/MM"), 1, 8000), monthly[11]);
        Assert.Equal(new MonthlyRevenueDto(monthStart.AddMonths(-1).ToString("yyyy/MM"), 1, 5000), monthly[10]);
        Assert.Equal(13000, monthly.Sum(m => m.Revenue));
    }

    [Fact]
    public async Task Database_CannotBeOpenedWithAnotherKey_AndIsNotPlainSqlite()
    {
        // The data is written with KEY-A and then read through a repository opened with KEY-B.
        var repo = Customers("KEY-A");
        await new InitializeCustomerStoreUseCase(repo).ExecuteAsync();
        await new CreateCustomerUseCase(repo).ExecuteAsync(new CreateCustomerRequest("佐藤 太郎", "さとう たろう", default, null, Gender.Male, "", ""));

        var other = new SearchCustomersUseCase(Customers("KEY-B"));

        await Assert.ThrowsAsync<SqliteException>(() => other.ExecuteAsync(new CustomerSearchQuery("", 100, 0)));
        // A plain SQLite file starts with the 15 ASCII bytes "SQLite format 3", and this database
        // file must not.
        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(DbPath), 0, 15));
    }
}
