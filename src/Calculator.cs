/*
 * Computes payoff-at-expiry tables for option and spot legs and provides the grid, rounding,
 * annotation and break-even helpers that BlackScholesCalculator reuses. CalculateTablePayoff keeps
 * legs with positive volume and picks a range around the strikes. It builds a stepped price grid
 * with the strikes and current price added, then sums each leg's expiry payoff per point. Finally
 * it labels the points and merges in interpolated break-evens, sorted by price.
 */
namespace OptionsCalculatorLib;

public class Calculator
{
    /// <summary>
    /// Adds in place. newValues must be at least as long as originals.
    /// </summary>
    protected void AddValueToArray(ref double[] originals, double[] newValues)
    {
        for (int i = 0; i < originals.Length; i++)
        {
            originals[i] += newValues[i];
        }
    }

    /// <summary>
    /// Merging through a HashSet removes duplicates but leaves the order undefined, so callers sort
    /// afterwards.
    /// </summary>
    protected void InsertValueInArray(ref double[] originals, double[] newValues)
    {
        HashSet<double> hashSet = new HashSet<double>(originals);
        hashSet.UnionWith(newValues);
        originals = hashSet.ToArray();
    }

    protected int GetDecimals(double value)
    {
        // 3rd index contains scale between 0 to 28, and byte 2 contains the decimal
        return BitConverter.GetBytes(decimal.GetBits((decimal)value)[3])[2];
    }

    /// <summary>
    /// Returns step prices that start at minValue and end at maxValue, with the middle ones rounded
    /// to the larger decimal count of the two ends. For example, 100, 120 and step 4 give an
    /// increment of 5 and the prices 100, 105, 110, 120.
    /// </summary>
    protected double[] FindRange(double minValue, double maxValue, int step = 20)
    {
        double[] prices = new double[step];

        prices[0] = minValue;

        prices[step - 1] = maxValue;

        int numDecimal = Math.Max(GetDecimals(minValue), GetDecimals(maxValue));

        double division = (maxValue - minValue) / (step);

        for (int i = 1; i < step - 1; i++)
        {
            prices[i] = Math.Round(prices[i - 1] + division, numDecimal);
        }

        return prices;
    }

    /// <summary>
    /// Takes the largest decimal count among all strikes and premiums. The list must not be empty,
    /// because Max throws on an empty list; the table methods return early instead.
    /// </summary>
    protected int GetDataDecimals(Operation[] operations)
    {
        List<int> decimals = new List<int>();

        for (int i = 0; i < operations.Length; i++)
        {
            decimals.Add(GetDecimals(operations[i].StrikeOrPrice));
            decimals.Add(GetDecimals(operations[i].Premium));
        }

        return decimals.Max();
    }

    /// <summary>
    /// Widens the lowest and highest strike by percentage: strikes 100 and 110 at 5 give 95 and
    /// 115.5.
    /// </summary>
    protected (double min, double max) GetAutoRange(Operation[] operations, double percentage = 5)
    {
        int numDecimal = GetDataDecimals(operations);

        double minPrice = operations.Min(x => x.StrikeOrPrice) * (1 - percentage / 100.0);
        double maxPrice = operations.Max(x => x.StrikeOrPrice) * (1 + percentage / 100.0);

        return (Math.Round(minPrice, numDecimal), Math.Round(maxPrice,numDecimal));        
    }

    protected double[] CalculateSinglePayoffAtExpiry(double[] spotRange, Operation operation, double conversionRate)
    {
        double[] results = new double[spotRange.Length];
        CalculatorFunction function = new OperationCalculator().GetCalculatorFunction(operation);

        // Volume doubles as the sign, so a sell of 3 scales the per-unit payoff by -3.
        int sign = operation.OperationCommand == OperationCommand.Buy ? operation.Volume : -operation.Volume;

        for (int i = 0; i < spotRange.Length; i++)
        {
            results[i] = Math.Round(function(operation, spotRange[i]) * sign / conversionRate, 2);
        }
        return results;
    }

    private double[] CalculatePayoffAtExpiry(double[] spotRange, Operation[] operations, double conversionRate)
    {
        double[] totals = new double[spotRange.Length];

        for (int i = 0; i < operations.Length; i++)
        {
            double[] singleTotals = CalculateSinglePayoffAtExpiry(spotRange, operations[i], conversionRate);
            AddValueToArray(ref totals, singleTotals);
        }
        return totals;
    }

    protected double[] FindStrikes(Operation[] operations)
    {
        return operations.Select(o => o.StrikeOrPrice).ToArray();
    }

    /// <summary>
    /// The checks run in order, so the current-price label overrides a strike label, which
    /// overrides a break-even label. Each match uses exact double equality.
    /// </summary>
    protected void AddAnnotations(CalculationResult[] calculationResults, double[] strikes, double currentPrice)
    {
        for (int i = 0; i < calculationResults.Length; i++)
        {
            if (calculationResults[i].PL == 0)
            {
                calculationResults[i] = calculationResults[i] with { annotation = "Break Even" };
            }
            if (strikes.Contains(calculationResults[i].UnderlyingPrice))
            {
                calculationResults[i] = calculationResults[i] with { annotation = "Strike/Spot Price" };
            }
            if (currentPrice > 0 && calculationResults[i].UnderlyingPrice == currentPrice)
            {
                calculationResults[i] = calculationResults[i] with { annotation = "Prezzo Attuale" };
            }
        }
    }

    /// <summary>
    /// Fits the line through both points and returns its root. For (100, -10) and (110, 10) the
    /// slope is 2, the offset is -210 and the break-even is 105.
    /// </summary>
    protected CalculationResult GetSingleBreakEven(CalculationResult firstPoint, CalculationResult secondPoint, int roundFactor)
    {
        double[] xData = new[] { firstPoint.UnderlyingPrice, secondPoint.UnderlyingPrice };
        double[] yData = new[] { firstPoint.PL, secondPoint.PL };
        (double offset, double slope) p = MathNet.Numerics.Fit.Line(xData, yData);

        double breakEven = -p.offset / p.slope;

        return new CalculationResult(Math.Round(breakEven, roundFactor), 0, "Break Even");
    }

    /// <summary>
    /// Yields a point only where consecutive P/L values have strictly opposite signs. A point with
    /// P/L exactly 0 gives a zero product and is labelled by AddAnnotations instead.
    /// </summary>
    protected IEnumerable<CalculationResult> GetBreakEvens(CalculationResult[] calculationResults, int roundFactor)
    {
        for(int i = 1; i<calculationResults.Length; i++)
        {
            if (calculationResults[i].PL * calculationResults[i-1].PL < 0)
            {
                yield return GetSingleBreakEven(calculationResults[i - 1], calculationResults[i], roundFactor);
            }
        }
    }

    public CalculationResult[] CalculateTablePayoff(Operation[] operations, int step = 20, double percentage = 5, double fromPrice = 0, double toPrice = 0, double currentPrice = 0, double conversionRate = 1)
    {
        operations = operations.Where(o=>o.Volume>0).ToArray();
        if (operations.Length == 0)
        {
            return Array.Empty<CalculationResult>();
        }

        var (min, max) = GetAutoRange(operations, percentage);

        if (fromPrice > 0)
        {
            min = fromPrice;
        }

        if (toPrice > 0)
        {
            max = toPrice;
        }

        double[] uniqueStrikes = FindStrikes(operations);
        double[] price = FindRange(min, max, step);
        // Adding the strikes gives each strike its own row in the table.
        InsertValueInArray(ref price, uniqueStrikes);

        if (currentPrice > 0)
        {
            InsertValueInArray(ref price, new[] { currentPrice });
        }

        Array.Sort(price);

        double[] totals = CalculatePayoffAtExpiry(price, operations, conversionRate);

        CalculationResult[] results = new CalculationResult[totals.Length];

        for (int i = 0; i < price.Length; i++)
        {
            results[i] = new CalculationResult(price[i], totals[i]);
        }

        AddAnnotations(results, uniqueStrikes, currentPrice);

        int roundFactor = GetDataDecimals(operations);
        var breakEvens = new List<CalculationResult>(GetBreakEvens(results, roundFactor));
        breakEvens.AddRange(results);

        return breakEvens.OrderBy(res => res.UnderlyingPrice).ToArray();
    }
}

/// <summary>
/// One table row holds the underlying price, the profit or loss, and an optional label set by
/// AddAnnotations or GetSingleBreakEven.
/// </summary>
public record CalculationResult(double UnderlyingPrice, double PL, string annotation = "");
