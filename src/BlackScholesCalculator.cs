/*
 * Extends Calculator to value a position after a given number of elapsed days, not only at expiry.
 * Each leg is priced by ModelloBlackScholes until it is elapsed or spot, and from then on by the
 * expiry payoff. IsElapsedOrSpot fills in ExpirationDays and the pricing step stores IV, so both
 * change the Operation objects passed in.
 */
namespace OptionsCalculatorLib;

public class BlackScholesCalculator : Calculator
{
    /// <summary>
    /// When ExpirationDays is 0 and both dates exist, it is set to expiry minus settled date. For
    /// example, dates 30 days apart give 30, and with elapsedDays 30 the leg counts as elapsed.
    /// Legs with OpenPrice 0 are also treated as elapsed.
    /// </summary>
    private bool IsElapsedOrSpot(Operation operation, int elapsedDays)
    {
        if(operation.ExpirationDays == 0)
        {
            if (operation.ExpirationDate.HasValue)
            {
                if (operation.SettledDate.HasValue)
                {
                    operation.ExpirationDays = operation.ExpirationDate.Value.DayNumber - operation.SettledDate.Value.DayNumber;
                }
            }
        }

        return operation.OperationType == OperationType.Spot || operation.OpenPrice == 0 || elapsedDays >= operation.ExpirationDays;
    }

    private double[] CalculateSinglePayoffAtTime(double[] spotRange, Operation operation, int elapsedDays, double conversionRate)
    {
        if (IsElapsedOrSpot(operation, elapsedDays))
        {
            return CalculateSinglePayoffAtExpiry(spotRange, operation, conversionRate);
        }

        int daysToExpiration = operation.ExpirationDays - elapsedDays;

        // IV is computed once and stored on the operation, so calls for other elapsed days reuse
        // it.
        if (operation.IV == 0)
        {
            operation.IV = ModelloBlackScholes.CalcolaIV(operation.OperationType, operation.OpenPrice, operation.StrikeOrPrice, operation.ExpirationDays, operation.Premium);
        }

        double[] results = new double[spotRange.Length];

        for (int i = 0; i < spotRange.Length; i++)
        {
            // The per-unit value is the model price at this spot minus the premium and the spread.
            // For example, a model price of 12.5, premium 10 and spread 0.5 give 2.0, which a sell
            // of volume 2 turns into -4.0.
            double singlePayoff = ModelloBlackScholes.CalcolaPremio(operation.OperationType, spotRange[i], operation.StrikeOrPrice, daysToExpiration, operation.IV) - operation.Premium;
            singlePayoff -= operation.Spread;
            int sign = operation.OperationCommand == OperationCommand.Buy ? operation.Volume : -operation.Volume;
            results[i] = Math.Round(singlePayoff * sign / conversionRate, 2);
        }
        return results;
    }

    private double[] CalculatePayoffAtTime(double[] spotRange, Operation[] operations, int elapsedDays, double conversionRate)
    {
        double[] totals = new double[spotRange.Length];

        for(int i = 0; i < operations.Length; i++)
        {
            double[] singleTotals = CalculateSinglePayoffAtTime(spotRange, operations[i], elapsedDays, conversionRate);
            AddValueToArray(ref totals, singleTotals);
        }
        return totals;
    }

    public int GetMaxDays(Operation[] operations)
    {
        operations = operations.Where(o=>o.Volume>0).ToArray();
        if (operations.Length == 0)
        {
            return 0;
        }
        // Derives ExpirationDays from the dates where it is unset, before any table has done so.
        Array.ForEach(operations, o => IsElapsedOrSpot(o, 0));
        return operations.Max(o => o.ExpirationDays);
    }

    public CalculationResult[] CalculateTablePayoffAtTime(Operation[] operations, int elapsedDays, int step = 40, double percentage = 5, double fromPrice = 0, double toPrice = 0, double currentPrice = 0, double conversionRate = 1, double spread=0)
    {
        operations = operations.Where(o => o.Volume > 0).ToArray();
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

        // Unlike CalculateTablePayoff, the strikes are not added to the grid, so a strike is
        // labelled only where a grid point equals it.
        double[] uniqueStrikes = FindStrikes(operations);
        double[] price = FindRange(min, max, step);

        if (currentPrice > 0)
        {
            InsertValueInArray(ref price, new[] { currentPrice });
        }

        Array.Sort(price);

        // The spread is dropped once every leg is elapsed or spot. Otherwise it is subtracted from
        // every point's total.
        if (operations.All(o=>IsElapsedOrSpot(o, elapsedDays)))
        {
            spread = 0;
        }

        double[] totals = CalculatePayoffAtTime(price, operations,elapsedDays, conversionRate);
        CalculationResult[] results = new CalculationResult[totals.Length];

        for (int i = 0; i < price.Length; i++)
        {
            results[i] = new CalculationResult(price[i], totals[i] - spread);
        }

        AddAnnotations(results, uniqueStrikes, currentPrice);

        int roundFactor = GetDataDecimals(operations);
        var breakEvens = new List<CalculationResult>(GetBreakEvens(results, roundFactor));
        breakEvens.AddRange(results);

        return breakEvens.OrderBy(res => res.UnderlyingPrice).ToArray();
    }

}
