/*
 * Checks two file-backed singletons: the zip index built from streets.csv in the data folder, and
 * the provider list that is rewritten to Provider.json beside the test binaries on each change.
 */
using System.Text.Json;
using SelreTia.Common.Singletons;

namespace SelreTia.Tests.Common;

public class SingletonTests
{
    [Fact]
    public void ZipCityStreets_IndexesStreetsAndCitiesPerFiveDigitZip()
    {
        // streets.csv lives under LocalApplicationData; an instance built before the file
        // existed picks it up on the next access.
        var dataHome = TestEnvironment.DataHome;
        Directory.CreateDirectory(Path.Combine(dataHome, "SelreTia"));
        // Only the two Berlin rows should count: the blank line, the repeated Hauptstraße row, the
        // four-digit zip and the non-numeric zip are all expected to be dropped, leaving the
        // streets in file order.
        File.WriteAllLines(Path.Combine(dataHome, "SelreTia", "streets.csv"),
        [
            "street,zip,city",
            "Hauptstraße,10115,Berlin",
            "Gartenweg,10115,Berlin",
            "",
            "Hauptstraße,10115,Berlin",
            "Dorfstraße,1234,Nirgendwo",
            "Am Markt,0abcd,Irgendwo"
        ]);

        var index = ZipCityStreets.Instance.ZipCode;

        Assert.Equal(["10115"], index.Keys);
        Assert.Equal(["Berlin"], index["10115"].Cities);
        Assert.Equal(["Hauptstraße", "Gartenweg"], index["10115"].Streets);
    }

    [Fact]
    public void ProviderManager_WritesEveryChangeToProviderJson()
    {
        var manager = ProviderManager.Instance;
        var path = Path.Combine(AppContext.BaseDirectory, "Provider.json");

        manager.AddProvider(new Provider { CompanyName = "Telefonica Germany", StreetOrDepartment = "Kündigungsabteilung", Zip = "90345", City = "Nürnberg", Fax = "0911 123456" });
        var saved = JsonSerializer.Deserialize<List<Provider>>(File.ReadAllText(path))!;
        Assert.Contains(saved, p => p.CompanyName == "Telefonica Germany" && p.Fax == "0911 123456");

        // The name differs in case from the one added, so removal is expected to match without
        // regard to case.
        manager.RemoveProvider("TELEFONICA germany");
        saved = JsonSerializer.Deserialize<List<Provider>>(File.ReadAllText(path))!;
        Assert.DoesNotContain(saved, p => p.CompanyName == "Telefonica Germany");
        Assert.DoesNotContain(manager.Providers, p => p.CompanyName == "Telefonica Germany");
    }
}
