/*
 * Runs the customer service against a fresh SqliteData per test, seeding contracts through the
 * contract service where a query depends on them. It covers add, update and delete, the
 * per-customer list of contract numbers, lookup by phone number and the list of message
 * recipients.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;

namespace SelreTia.Tests.Data;

public sealed class CustomerServiceTests : IDisposable
{
    private readonly SqliteData _db = new();
    private ICustomerService Customers => _db.Get<ICustomerService>();
    private IContractService Contracts => _db.Get<IContractService>();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// CreateDate is set to midnight of the start date, so both dates order the seeded contracts
    /// the same way.
    /// </summary>
    private Task AddContractAsync(int id, int customerId, ContractType type, string number, DateOnly start) =>
        Contracts.AddContractAsync(new Contract { Id = id, CustomerId = customerId, ContractType = type, MobilNumberOrImei = number, StartDate = start, CreateDate = start.ToDateTime(TimeOnly.MinValue) });

    [Fact]
    public async Task AddUpdateDelete_KeepsIdUniqueAndWorksOnTheStoredRow()
    {
        var added = await Customers.AddCustomerAsync(new Customer { Id = 1, FirstName = "Anna", LastName = "Berg" });
        Assert.True(added.Success);

        var duplicate = await Customers.AddCustomerAsync(new Customer { Id = 1, FirstName = "Other" });
        Assert.False(duplicate.Success);
        Assert.Contains("already exists", duplicate.Message);

        var customer = await Customers.GetCustomerByIdAsync(1);
        customer!.City = "Köln";
        // The update works on the row read back from the service, whose stored identifier is then
        // used for both deletes.
        Assert.True(await Customers.UpdateCustomerAsync(customer));
        Assert.Equal("Köln", (await Customers.GetCustomerByIdAsync(1))!.City);

        Assert.True(await Customers.DeleteCustomerAsync(customer.UniqueIdentifier));
        Assert.False(await Customers.DeleteCustomerAsync(customer.UniqueIdentifier));
        Assert.Empty(await Customers.GetAllCustomersAsync());
    }

    [Fact]
    public async Task GetAllCustomers_ListsEachMobileAndInsuranceNumberOnceNewestFirst()
    {
        await Customers.AddCustomerAsync(new Customer { Id = 1, LastName = "Berg" });
        await Customers.AddCustomerAsync(new Customer { Id = 2, LastName = "Ohne" });
        await AddContractAsync(1, 1, ContractType.Mobilfunk, "0170111", new DateOnly(2024, 1, 1));
        await AddContractAsync(2, 1, ContractType.Versicherung, "0170222", new DateOnly(2024, 2, 1));
        await AddContractAsync(3, 1, ContractType.Mobilfunk, "0170111", new DateOnly(2024, 3, 1));
        await AddContractAsync(4, 1, ContractType.DSL, "0221333", new DateOnly(2024, 4, 1));

        var all = await Customers.GetAllCustomersAsync();

        // Customer 1's DSL number is left out; 0170111, used twice and newest in March, comes
        // before the February insurance number 0170222 and appears only once. A customer without
        // contracts gets an empty list.
        Assert.Equal(["0170111", "0170222"], all.Single(c => c.Id == 1).ContractNumbers);
        Assert.Empty(all.Single(c => c.Id == 2).ContractNumbers);
    }

    [Fact]
    public async Task GetCustomerByPhoneNumber_MatchesBothNumberFormsContractFirst()
    {
        await Customers.AddCustomerAsync(new Customer { Id = 1, LastName = "Vertrag" });
        await Customers.AddCustomerAsync(new Customer { Id = 2, LastName = "Kunde", MobilNumber = "+491701234567" });
        await Customers.AddCustomerAsync(new Customer { Id = 3, LastName = "Nur Kunde", MobilNumber = "01709999" });
        await AddContractAsync(1, 1, ContractType.DSL, "01701234567", new DateOnly(2024, 1, 1));

        // Customer 2 holds "+491701234567" directly, yet the contract of customer 1 with
        // "01701234567" wins: the +49 and leading-0 forms are treated as one number and contracts
        // are searched first. Customer 3 is found through its own number, and an unknown number
        // gives null.
        Assert.Equal(1, (await Customers.GetCustomerByPhoneNumberAsync("+491701234567"))!.Id);
        Assert.Equal(1, (await Customers.GetCustomerByPhoneNumberAsync("01701234567"))!.Id);
        Assert.Equal(3, (await Customers.GetCustomerByPhoneNumberAsync("+491709999"))!.Id);
        Assert.Null(await Customers.GetCustomerByPhoneNumberAsync("0301111"));
    }

    [Fact]
    public async Task MessageRecipients_TakeTheLatestContractPerNumber()
    {
        await Customers.AddCustomerAsync(new Customer { Id = 1, FirstName = "Zoe", LastName = "Alt" });
        await Customers.AddCustomerAsync(new Customer { Id = 2, FirstName = "Ben", LastName = "Neu" });
        await AddContractAsync(1, 1, ContractType.Mobilfunk, "0170111", new DateOnly(2023, 1, 1));
        await AddContractAsync(2, 2, ContractType.Mobilfunk, "0170111", new DateOnly(2024, 1, 1));
        await AddContractAsync(3, 1, ContractType.Versicherung, "0170222", new DateOnly(2022, 1, 1));
        await AddContractAsync(4, 1, ContractType.DSL, "0221333", new DateOnly(2024, 1, 1));
        await AddContractAsync(5, 2, ContractType.Mobilfunk, " ", new DateOnly(2024, 1, 1));

        var recipients = await Customers.GetAllMessageContractRecipientsAsync();

        // 0170111 goes to contract 2, the 2024 one of customer 2, not to the 2023 one; the
        // insurance number is kept, while the DSL number and the blank " " number are left out.
        Assert.Equal([("0170111", 2, 2), ("0170222", 1, 3)],
            recipients.Select(r => (r.MobilNumber, r.CustomerId, r.ContractId)));
        Assert.Equal("Ben", recipients[0].FirstName);
    }
}
