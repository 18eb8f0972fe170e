/*
 * Builds the profit/loss column label. It appends the product's currency only when the conversion
 * rate is effectively 1, and falls back to USD for unlisted products.
 */
namespace OptionsCalculatorLib;

public static class CurrencyRetriever
{
    static Dictionary<string, string> productCurrencies = new Dictionary<string, string>()
    {
        //EUR
        {"CAC40", "EUR"},
        {"DAX30", "EUR" },
        {"DJ_EUR50","EUR" },
        //GBP
        {"FTSE100","GBP" },
        //EUR
        {"FTSEMIB40","EUR" },
        //JPY
        {"NIKKEI","JPY" },
        //CHF
        {"SPI200","CHF" },
    };

    /// <summary>
    /// A forex pair is seven characters with '/' at index 3, and its currency is the last three
    /// characters: "EUR/USD" gives "Profit/Loss (USD)".
    /// </summary>
    static bool IsForex(string product) => product.Length == 7 && product[3] == '/';

    static string GetForexCurrency(string product) => product[^3..];

    public static string GetCurrency(string product, double conversionRate, string prefix = "Profit/Loss")
    {
        if (string.IsNullOrEmpty(product))
        {
            return prefix;
        }

        // A rate more than 0.0001 away from 1 leaves the label without any currency.
        if(Math.Abs(1-conversionRate) > 0.0001)
        {
            return prefix;
        }

        if (IsForex(product))
        {
            return prefix + $" ({GetForexCurrency(product)})";
        }

        if(productCurrencies.ContainsKey(product))
        {
            return prefix + $" ({productCurrencies[product]})";
        }

        return prefix + " (USD)";
    }
}
