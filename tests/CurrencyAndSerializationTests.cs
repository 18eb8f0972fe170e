/*
 * Checks the profit label derived from a product, the JSON round trip of a saved configuration,
 * and the CSV export of result rows with default and custom separators.
 */
using System.Text.Json;
using OptionsCalculatorLib;

namespace OptionsCalculatorLib.Tests;

public class CurrencyAndSerializationTests
{
    [Fact]
    public void CurrencyLabelOfProduct()
    {
        Assert.Equal("Profit/Loss (EUR)", CurrencyRetriever.GetCurrency("DAX30", 1));
    }

    [Fact]
    public void CurrencyLabelRules()
    {
        // A currency pair takes the currency after the slash.
        Assert.Equal("Profit/Loss (JPY)", CurrencyRetriever.GetCurrency("EUR/JPY", 1));
        Assert.Equal("Profit/Loss (USD)", CurrencyRetriever.GetCurrency("SP500", 1));
        // A conversion rate of 1.1 drops the currency from the label.
        Assert.Equal("Profit/Loss", CurrencyRetriever.GetCurrency("DAX30", 1.1));
        // The third argument replaces the default label.
        Assert.Equal("P/L", CurrencyRetriever.GetCurrency("", 1, "P/L"));
    }

    [Fact]
    public void ConfigurationSavesAndLoads()
    {
        var configuration = new OperationsConfiguration { MinRange = "14000", Steps = 30, ActualPrice = 15010.5, Product = "DAX30" };
        configuration.OptionsInput.Add(new Operation(OperationCommand.Sell, OperationType.Put, 2, 14500, 80, "DAX30", new DateOnly(2027, 3, 20), null, 7) { OpenPrice = 15000 });

        string json = SerializationUtility.SerializeConfiguration(configuration);
        var loaded = SerializationUtility.GetConfiguration(json);

        // Enums serialize by name and dates as year-month-day.
        Assert.Contains("\"Sell\"", json);
        Assert.Contains("\"2027-03-20\"", json);
        // MaxRange was left unset and loads as Auto.
        Assert.Equal(("14000", "Auto", 30, 15010.5, "DAX30"), (loaded.MinRange, loaded.MaxRange, loaded.Steps, loaded.ActualPrice, loaded.Product));
        var leg = Assert.Single(loaded.OptionsInput);
        Assert.Equal((OperationCommand.Sell, OperationType.Put, 2, 14500.0, 80.0, 15000.0, 7), (leg.OperationCommand, leg.OperationType, leg.Volume, leg.StrikeOrPrice, leg.Premium, leg.OpenPrice, leg.Ticket));
        Assert.Equal((new DateOnly(2027, 3, 20), (DateOnly?)null), (leg.ExpirationDate.Value, leg.SettledDate));
    }

    [Fact]
    public void ConfigurationLoadRejectsBadContent()
    {
        // A date not in year-month-day form fails with FormatException, and an unknown enum name
        // fails with JsonException or a subclass of it.
        Assert.Throws<FormatException>(() => SerializationUtility.GetConfiguration("{\"OptionsInput\":[{\"ExpirationDate\":\"20/03/2027\"}]}"));
        Assert.ThrowsAny<JsonException>(() => SerializationUtility.GetConfiguration("{\"OptionsInput\":[{\"OperationType\":\"Swap\"}]}"));
    }

    [Fact]
    public void ResultsExportAsCsv()
    {
        var results = new[] { new CalculationResult(14999.5, -12.25, "Prezzo Attuale"), new CalculationResult(15000, 0) };

        // The defaults are a semicolon between fields and a decimal comma. An empty note leaves a
        // trailing separator, and line endings are normalized so the comparison holds on any
        // platform.
        Assert.Equal("Underlyng Price;Profit/Loss;Notes\n14999,5;-12,25;Prezzo Attuale\n15000;0;\n", SerializationUtility.ExportResultsToCsv(results).ReplaceLineEndings("\n"));
        Assert.Equal("Underlyng Price,Profit/Loss,Notes\n14999.5,-12.25,Prezzo Attuale\n15000,0,\n", SerializationUtility.ExportResultsToCsv(results, ",", ".").ReplaceLineEndings("\n"));
    }
}
