/*
 * Turns text copied from an options trading platform into Operation objects.
 * GetOperationsFromAvaOptions picks one of two parsers: a tab-separated open-orders table read row
 * by row, or a multi-line order ticket scanned line by line with a few flags. The ticket parser
 * leaves the day count at 0, so BlackScholesCalculator later derives it from the expiry and
 * settled dates. GetProducts and FilterByProduct then split the parsed list by product.
 */
using System.Globalization;

namespace OptionsCalculatorLib;

public static class AvaOptionsOperationsParser
{
    /// <summary>
    /// Invariant culture makes prices parse with '.' as the decimal separator, whatever the
    /// machine's regional settings.
    /// </summary>
    static CultureInfo ci = CultureInfo.InvariantCulture;

    /// <summary>
    /// Strips both '.' and ',' so thousand separators in either style vanish: "1.000" and "1,000"
    /// both become "1000". Use it only for integers, since any decimal part would be merged into
    /// the digits.
    /// </summary>
    private static string clearIntString(string input)=> input.Replace(".", string.Empty).Replace(",", string.Empty);

    /// <summary>
    /// Reads one tab-separated row. Column 0 is the product and 1 the side, where anything but
    /// "BUY" is a sell. Column 2 is the type, where anything but "CALL" or "PUT" is spot, and
    /// column 3 is the volume. At least seven columns are required.
    /// </summary>
    private static Operation GetOperationFromOpenOrder(string line)
    {
        string[] tabs = line.Split("\t");

        OperationCommand side = tabs[1] == "BUY" ? OperationCommand.Buy : OperationCommand.Sell;

        OperationType category = tabs[2] switch
        {
            "CALL" => OperationType.Call,
            "PUT" => OperationType.Put,
            _ => OperationType.Spot
        };

        int volume = int.Parse(clearIntString(tabs[3]));

        // Spot rows take their price from column 6 and carry no premium. Option rows take the
        // strike from column 4 and the premium from column 6.
        string priceString = category == OperationType.Spot ? tabs[6] : tabs[4];
        string premiumString = category == OperationType.Spot ? "0" : tabs[6];

        double price = double.Parse(priceString, ci);
        double premium = double.Parse(premiumString, ci);

        DateOnly? expiration = null, settled = null;

        int numExpirationDays = 0;

        if (!string.IsNullOrEmpty(tabs[5]))
        {
            expiration = DateOnly.ParseExact(tabs[5], "dd/MM/yyyy");
        }
        // The settled date and day count are optional trailing columns, and the length checks let
        // shorter rows parse with null and 0.
        if (tabs.Length > 12 && !string.IsNullOrEmpty(tabs[12]))
        {
            settled = DateOnly.ParseExact(tabs[12], "dd/MM/yyyy");
        }
        if (tabs.Length > 13 && !string.IsNullOrEmpty(tabs[13]))
        {
            numExpirationDays = int.Parse(tabs[13]);
        }

        return new Operation(side, category, volume, price, premium, tabs[0], expiration, settled, numExpirationDays);
    }

    private static List<Operation> GetOperationsFromAvaOptionsOpenOrdersTab(string text)
    {
        List<Operation> outputData = new List<Operation>();

        // Accepts any line-ending style. An unparsable row that passes the filter below throws,
        // and nothing is caught, so the whole parse fails.
        string[] lines = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.TrimEntries);

        foreach (string line in lines)
        {
            if (!string.IsNullOrEmpty(line) && !line.Contains("C/V") && !line.Contains("Pending") && !line.Contains("Contingent") && !line.StartsWith("Pro") && line.Contains('\t'))
            {
                outputData.Add(GetOperationFromOpenOrder(line));
            }
        }

        return outputData;
    }

    /// <summary>
    /// Parses an order ticket. The first line's second and third space-separated tokens give the
    /// volume and product. Its first letter sets the side of spot legs, where V or S means sell.
    /// Option legs after the "Market" line come as two lines: the leg itself, then a line whose
    /// first token holds the premium after '='.
    /// </summary>
    private static List<Operation> GetOperationsFromAvaOptionsNewOrder(string text)
    {
        List<Operation> operations = new List<Operation>();
        string[] lines = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        int i = 0;

        bool rowInMarket = false, isSpot = false;

        DateOnly? expiry = null;

        // Every leg gets today as its settled date, so the days to expiry are later computed as
        // expiry minus today.
        DateOnly today = DateOnly.FromDateTime(DateTime.Today);

        int numExpirationDays = 0;

        int volume = int.Parse(lines[0].Split(" ", StringSplitOptions.TrimEntries)[1].Replace(".", string.Empty).Replace(",", string.Empty));
        string product = lines[0].Split(" ", StringSplitOptions.TrimEntries)[2];

        // A second line ending in ')' carries a day count right after '(': "(30 ..." makes the
        // expiry today plus 30 days. Without it, expiry stays null.
        if (lines[1].EndsWith(')'))
        {
            int position = lines[1].IndexOf('(');
            int endPosition = lines[1].IndexOf(' ', position);

            int numDays = int.Parse(lines[1].Substring(position + 1, endPosition - position));

            expiry = DateOnly.FromDateTime(DateTime.Today.AddDays(numDays));
        }

        while (i < lines.Length - 1)
        {
            i++;

            if (lines[i].StartsWith("Market"))
            {
                rowInMarket = true;
                continue;
            }

            // A PAY or RCV line ends the scan. The pass after any spot leg is added also ends it,
            // so at most one spot leg is read.
            if (lines[i].StartsWith("PAY") || lines[i].StartsWith("RCV"))
            {
                isSpot = true;
            }

            if(isSpot)
            {
                break;
            }

            if (!rowInMarket)
            {
                continue;
            }

            string[] data = lines[i].Split(" ", StringSplitOptions.TrimEntries);

            // STOP and LIMIT lines hold the price in the third token: "BUY LIMIT 1.0850" gives
            // 1.0850.
            if (lines[i].StartsWith("BUY STOP") || lines[i].StartsWith("SELL STOP") || lines[i].StartsWith("BUY LIMIT") || lines[i].StartsWith("SELL LIMIT"))
            {
                double price = double.Parse(data[2], ci);

                OperationCommand command = OperationCommand.Buy;

                if (lines[0].StartsWith("V") || lines[0].StartsWith("S"))
                {
                    command = OperationCommand.Sell;
                }

                operations.Add(new Operation(command, OperationType.Spot, volume, price, 0, product, null, today, numExpirationDays));
                isSpot = true;
            }
            else if (data.Length == 1)
            {
                double price = double.Parse(data[0], ci);

                OperationCommand command = OperationCommand.Buy;

                if (lines[0].StartsWith("V") || lines[0].StartsWith("S"))
                {
                    command = OperationCommand.Sell;
                }

                operations.Add(new Operation(command, OperationType.Spot, volume, price, 0, product, null, today, numExpirationDays));
                isSpot = true;
            }
            else
            {
                // A trailing "x2" adds the same leg twice. In data, the first letter B means buy,
                // the second token is the strike, and a third token starting with C means call,
                // otherwise put.
                bool isDouble = lines[i].EndsWith("x2");

                OperationCommand command = data[0].StartsWith("B") ? OperationCommand.Buy : OperationCommand.Sell;

                double strike = double.Parse(data[1], ci);

                OperationType type = data[2].StartsWith("C") ? OperationType.Call : OperationType.Put;

                // Consumes the next line as this leg's premium line, so the loop's own increment
                // moves past it. A first token "P=12.5" yields a premium of 12.5.
                i++;

                string[] datapremium = lines[i].Split(" ", StringSplitOptions.TrimEntries);

                string premiumString = datapremium[0].Split('=')[1];

                double premium = double.Parse(premiumString, ci);

                operations.Add(new Operation(command, type, volume, strike, premium, product, expiry, today, numExpirationDays));

                if (isDouble)
                {
                    operations.Add(new Operation(command, type, volume, strike, premium, product, expiry, today, numExpirationDays));
                }
            }
        }
        return operations;
    }

    public static List<Operation> GetOperationsFromAvaOptions(string text)
    {
        if(text.Contains("Market info"))
        {
            return GetOperationsFromAvaOptionsNewOrder(text);
        }

        return GetOperationsFromAvaOptionsOpenOrdersTab(text);
    }

    /// <summary>
    /// Products come back in first-seen order without duplicates. FilterByProduct matches names
    /// exactly, case included.
    /// </summary>
    public static List<string> GetProducts(List<Operation> operations) => operations.Select(p => p.Product).Distinct().ToList();

    public static List<Operation> FilterByProduct(List<Operation> operations, string product) => operations.Where(o => o.Product == product).ToList();
}
