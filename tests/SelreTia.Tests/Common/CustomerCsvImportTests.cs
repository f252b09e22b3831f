/*
 * Writes a one-customer semicolon CSV in Latin-1 to a temporary file and checks that the reader
 * skips the header, trims and collapses spaces in names, parses the German date and yields nothing
 * for a missing file.
 */
using System.Text;
using SelreTia.Models;

namespace SelreTia.Tests.Common;

public class CustomerCsvImportTests
{
    [Fact]
    public void GetCustomersFromCsv_ReadsLatin1RowsAndCleansNames()
    {
        var path = Path.GetTempFileName();
        var row = new string[17];
        Array.Fill(row, "");
        row[0] = "17"; row[1] = " Jürgen   Karl "; row[2] = "Müller  Lüdenscheid"; row[3] = "01.02.1980 00:00:00";
        // The address comes from columns 15, 16, 12 and 5 (street, number, zip, city); the unset
        // columns stay empty strings.
        row[5] = "Köln"; row[10] = "0171 2345678"; row[12] = "50667"; row[13] = "Herr"; row[15] = "Domstraße"; row[16] = "4";
        File.WriteAllLines(path, ["Id;Vorname;Nachname", string.Join(';', row)], Encoding.Latin1);

        var customer = Assert.Single(CustomerViewModel.GetCustomersFromCsv(path));

        Assert.Equal(17, customer.Id);
        Assert.Equal("Jürgen Karl", customer.FirstName);
        Assert.Equal("Müller Lüdenscheid", customer.LastName);
        Assert.Equal(new DateOnly(1980, 2, 1), customer.BirthDate);
        Assert.Equal(("Domstraße", "4", "50667", "Köln"), (customer.Street, customer.StreetNo, customer.Zip, customer.City));
        Assert.Empty(CustomerViewModel.GetCustomersFromCsv(path + ".fehlt"));
    }
}
