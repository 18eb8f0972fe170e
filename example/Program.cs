/*
 * Parses a pasted positions file into legs, keeps those of the first product found, works out
 * their expiry payoff table and prints it as CSV with the profit column relabelled by currency.
 */
using System.Globalization;
using OptionsCalculatorLib;

// Prints the expiry payoff of the positions pasted in a file: Program <positions file> [current price]
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: OptionsCalculatorExample <positions file> [current price]");
    return 1;
}

var operations = AvaOptionsOperationsParser.GetOperationsFromAvaOptions(File.ReadAllText(args[0]));
string product = AvaOptionsOperationsParser.GetProducts(operations).FirstOrDefault() ?? string.Empty;
// Invariant culture reads 15010.5 the same way on any locale, and without the argument the price
// is 0.
double currentPrice = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 0;

var results = new Calculator().CalculateTablePayoff(AvaOptionsOperationsParser.FilterByProduct(operations, product).ToArray(), currentPrice: currentPrice);

Console.Write(SerializationUtility.ExportResultsToCsv(results).Replace("Profit/Loss", CurrencyRetriever.GetCurrency(product, 1)));
return 0;
