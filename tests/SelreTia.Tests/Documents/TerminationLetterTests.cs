/*
 * Checks the termination letter end to end. Customers and contracts are stored in a fresh SQLite
 * database, and ContractTerminationViewModel loads the customer's eligible contracts for one
 * chosen contract. ContractTerminationHelper then writes a PDF, whose text, read back with PdfPig,
 * must carry sender, recipient, fax number and both mobile numbers. The key-value helpers are
 * pointed at this test's database before the view model runs. The PDF is deleted even when an
 * assertion fails.
 */
using PdfSharp.Fonts;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Singletons;
using SelreTia.Common.ViewModels;
using SelreTia.Data.Helper;
using SelreTia.Resolver;
using SelreTia.Tests.Data;
using UglyToad.PdfPig;

namespace SelreTia.Tests.Documents;

// DbKeyValueHelper keeps its factory static: classes that set it must not run in parallel.
[Collection("KeyValueHelper")]
public sealed class TerminationLetterTests : IDisposable
{
    private readonly SqliteData _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task TerminationLetter_ForTheCustomersContracts_NamesSenderRecipientFaxAndBothNumbers()
    {
        // Set up as MainWindow and App do.
        GlobalFontSettings.FontResolver ??= new CustomFontResolver();
        // The static factory now names this instance's database, which is disposed together with
        // the test class.
        DbKeyValueHelperBase.SetDbContextFactory(_db.Factory);
        KeyValueHelper.SetImplementation(DbKeyValueHelper.Instance);
        await _db.Get<ICustomerService>().AddCustomerAsync(new Customer { Id = 1, FirstName = "Erika", LastName = "Mustermann", Street = "Hauptstraße", StreetNo = "5", Zip = "10115", City = "Berlin" });
        // A second customer, whose contract 4 must not reach the first customer's selection.
        await _db.Get<ICustomerService>().AddCustomerAsync(new Customer { Id = 2, FirstName = "Otto", LastName = "Normal" });
        var contracts = _db.Get<IContractService>();
        Contract first = (await contracts.AddContractAsync(new Contract { Id = 1, CustomerId = 1, ContractType = ContractType.Mobilfunk, MobilNumberOrImei = "0176 1111111", EndDate = new DateOnly(2026, 5, 31) })).Data;
        await contracts.AddContractAsync(new Contract { Id = 2, CustomerId = 1, ContractType = ContractType.Mobilfunk, MobilNumberOrImei = "0176 2222222", EndDate = new DateOnly(2026, 2, 28) });
        await contracts.AddContractAsync(new Contract { Id = 3, CustomerId = 1, ContractType = ContractType.MyHandy, MobilNumberOrImei = "0176 3333333" });
        await contracts.AddContractAsync(new Contract { Id = 4, CustomerId = 2, ContractType = ContractType.Mobilfunk, MobilNumberOrImei = "0176 4444444" });

        var viewModel = new ContractTerminationViewModel(contracts, _db.Get<ICustomerService>());
        await viewModel.Update(first);
        // The chosen contract comes first and is ticked; MyHandy and other customers' contracts are left out.
        Assert.Equal([("0176 1111111", true), ("0176 2222222", false)], viewModel.ContractSelections.Select(c => (c.MobileNumber, c.IsSelected)));
        // Both listed contracts are ticked, so the letter names both numbers.
        foreach (var selection in viewModel.ContractSelections)
            selection.IsSelected = true;
        viewModel.SelectedProvider = new Provider { CompanyName = "Telefónica Germany", StreetOrDepartment = "Kündigungsabteilung", Zip = "90345", City = "Nürnberg", Fax = "0911 987654" };

        // Filled in as ContractTerminationControl's letter button does.
        var provider = viewModel.SelectedProvider;
        // A new GUID per run keeps file names apart; the helper receives only the name, and the
        // test expects the file in the user's Documents folder, where it opens and later deletes
        // it.
        string fileName = $"Kuendigung-{Guid.NewGuid():N}.pdf";
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
        try
        {
            ContractTerminationHelper.GenerateKündigungPdf(fileName, viewModel.CustomerFullNameString,
                viewModel.CustomerStreetString + " " + viewModel.CustomerStreetNoString,
                ZipCity.GetZipCity(viewModel.CustomerZipCityString).Zip + " " + viewModel.CustomerCityString,
                viewModel.ContractSelections.Where(c => c.IsSelected).Select(c => c.MobileNumber).ToArray(),
                provider.CompanyName, provider.StreetOrDepartment, provider.Zip + " " + provider.City, provider.Fax, new DateTime(2025, 11, 3));

            using var pdf = PdfDocument.Open(path);
            // Page text has no line breaks, so the expected strings run the address lines
            // together, for example "Erika Mustermann" straight into "Hauptstraße 5".
            string text = string.Concat(pdf.GetPages().Select(p => p.Text));
            Assert.Contains("Erika MustermannHauptstraße 510115 Berlin", text);
            Assert.Contains("Telefónica GermanyKündigungsabteilung90345 Nürnberg", text);
            Assert.Contains("vorab per FAX an: 0911 987654", text);
            // The selected numbers appear in selection order, joined by "und".
            Assert.Contains("Kündigung der Verträge 0176 1111111 und 0176 2222222", text);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
