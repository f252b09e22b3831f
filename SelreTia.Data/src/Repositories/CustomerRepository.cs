/*
 * Reads and writes customers and their contracts through Entity Framework Core. Every method opens
 * its own short-lived context from the injected factory and disposes it before returning, so the
 * factory is the only state shared between calls. Returned entities are detached from any context.
 * Contracts are read alongside customers to attach contract numbers to customers, to find a
 * customer by phone number, and to build one message recipient per mobile number.
 */
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Models;

namespace SelreTia.Data.Repositories;

public class CustomerRepository(IDbContextFactory<AppDbContext> factory) : Interfaces.ICustomerRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory = factory;

    public async Task<bool> ExistsAsync(int id, CancellationToken ct = default)
    {
        // Returns true as soon as a customer with this id exists.
        await using var context = await _factory.CreateDbContextAsync(ct);
        return await context.Customer.AnyAsync(c => c.Id == id, ct);
    }

    public async Task<Customer?> GetByIdAsync(int id, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        return await context.Customer.FirstOrDefaultAsync(c => c.Id.Equals(id), ct);
    }
    
    public async Task<Customer> AddAsync(Customer customer, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // The entity is returned after SaveChangesAsync, so it carries any store-generated key.
        var entry = await context.Customer.AddAsync(customer, ct);
        _ = await context.SaveChangesAsync(ct);
        return entry.Entity;
    }

    public async Task<List<Customer>> GetAllAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);

        // All customers are loaded, newest first, and the contracts of the two types are loaded in
        // one second query, instead of one contract query per customer.
        var entities = await context.Customer
            .AsNoTracking()
            .OrderByDescending(c => c.CreateDate)
            .ToListAsync(ct);

        var contracts = await context.Contract
            .AsNoTracking()
            .Where(c => c.ContractType == ContractType.Mobilfunk || c.ContractType== ContractType.Versicherung)
            .OrderByDescending(c => c.CreateDate) 
            .ToListAsync(ct);
        // Groups the contracts by customer id so each customer's numbers can be looked up by key.
        var byCustomerId = contracts
            .GroupBy(c => c.CustomerId)
            .ToDictionary(g => g.Key, g => g.ToList());

        foreach (var entity in entities)
        {
            // Every customer gets a fresh list, so customers with no matching contract end with an
            // empty list. The numbers stay in contract CreateDate order, newest first, with
            // repeats skipped.
            entity.ContractNumbers = [];
            if (byCustomerId.TryGetValue(entity.Id, out var customerContracts))
            {
                foreach (var contract in customerContracts)
                {
                    if (!entity.ContractNumbers.Contains(contract.MobilNumberOrImei))
                    {
                        entity.ContractNumbers.Add(contract.MobilNumberOrImei);
                    }
                }
            }
        }
        return entities;
    }

    public async Task<bool> UpdateAsync(Customer customer, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Update marks the whole entity as modified, so every column is written from the passed
        // object.
        context.Customer.Update(customer);
        var changedRows = await context.SaveChangesAsync(ct);
        // True only if the save changed at least one row.
        return changedRows > 0;
    }

    public async Task<bool> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // FindAsync looks the customer up by primary key; if there is none, nothing is saved and
        // false is returned.
        var existing = await context.Customer.FindAsync([id], ct);
        if (existing != null)
        {
            context.Customer.Remove(existing);
            var changedRows = await context.SaveChangesAsync(ct);
            return changedRows > 0;
        }
        return false;
    }

    public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Passing the set itself loads every customer into this context before each is marked for
        // deletion; an empty table gives false.
        context.Customer.RemoveRange(context.Customer);
        var changedRows = await context.SaveChangesAsync(ct);
        return changedRows > 0;
    }

    public async Task<Customer?> GetCustomerByPhoneNumberAsync(string phoneNumber, CancellationToken ct = default)
    {
        // Strips one leading "0" or "+49", so both "01701234" and "+491701234" become "1701234". A
        // null phone number throws here.
        if(phoneNumber.StartsWith('0'))
        {
            phoneNumber = phoneNumber.Substring(1);
        }
        else if(phoneNumber.StartsWith("+49"))
        {
            phoneNumber = phoneNumber.Substring(3);
        }

        await using var context = await _factory.CreateDbContextAsync(ct);
        // The match is a substring test, so "1701234" also finds a stored "01701234". No order is
        // set, so with several matches the database picks which contract is returned.
        var contract = await context.Contract
            .FirstOrDefaultAsync(c =>
                 c.MobilNumberOrImei != null && c.MobilNumberOrImei.Contains(phoneNumber),ct);
        if (contract != null)
            return await GetByIdAsync(contract.CustomerId, ct);
        // Customers' own mobile numbers are searched only when no contract matched.
        return await context.Customer
            .FirstOrDefaultAsync(c =>
            c.MobilNumber != null && c.MobilNumber.Contains(phoneNumber), ct);
    }

    public async Task<List<ShortMessageContractRecipient>> GetAllMessageContractRecipientsAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);

        // The inner join drops contracts whose customer id has no customer. Only the two contract
        // types with a non-blank number are kept.
        var rows = await context.Contract
            .Join(context.Customer,
                contract => contract.CustomerId,
                customer => customer.Id,
                (contract, customer) => new { contract, customer })
            .Where(x =>
                (x.contract.ContractType == ContractType.Mobilfunk
                 || x.contract.ContractType == ContractType.Versicherung)
                && !string.IsNullOrWhiteSpace(x.contract.MobilNumberOrImei))
            .Select(x => new { x.contract, x.customer })
            .ToListAsync(ct);

        // Grouping runs in memory after loading. Each number keeps only the contract with the
        // latest StartDate, so two contracts sharing one number give a single recipient. Null
        // customer fields become empty strings, and the results are sorted by first name, then
        // last name.
        return rows
            .GroupBy(x => x.contract.MobilNumberOrImei!)
            .Select(g => g.OrderByDescending(x => x.contract.StartDate).First())
            .Select(x => new ShortMessageContractRecipient
            {
                CustomerId   = x.customer.Id,
                ContractId   = x.contract.Id,
                MobilNumber  = x.contract.MobilNumberOrImei!,
                Title        = x.customer.Title     ?? string.Empty,
                FirstName    = x.customer.FirstName ?? string.Empty,
                LastName     = x.customer.LastName  ?? string.Empty,
                Street       = x.customer.Street    ?? string.Empty,
                StreetNo     = x.customer.StreetNo  ?? string.Empty,
                Zip          = x.customer.Zip       ?? string.Empty,
                City         = x.customer.City      ?? string.Empty
            })
            .OrderBy(r => r.FirstName)
            .ThenBy(r => r.LastName)
            .ToList();
    }
}
