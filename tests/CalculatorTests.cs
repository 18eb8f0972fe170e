/*
 * Checks the expiry payoff table of Calculator, the table of BlackScholesCalculator on a day
 * before expiry, and the model prices directly. Each expected value is worked by hand from the
 * legs given.
 */
using OptionsCalculatorLib;

namespace OptionsCalculatorLib.Tests;

public class CalculatorTests
{
    [Fact]
    public void ExpiryTableHasStrikesCurrentPriceAndBreakEven()
    {
        // Long call at 100 for 4.3: it is worthless at 95 for -4.3, gives 103 - 100 - 4.3 = -1.3
        // at the current price, breaks even at 100 + 4.3 = 104.3 and gives 0.7 at 105.
        var table = new Calculator().CalculateTablePayoff(new[] { new Operation(OperationCommand.Buy, OperationType.Call, 1, 100, 4.3) }, currentPrice: 103);

        Assert.Equal((95.0, -4.3, ""), (table[0].UnderlyingPrice, table[0].PL, table[0].annotation));
        Assert.Contains(new CalculationResult(100, -4.3, "Strike/Spot Price"), table);
        Assert.Contains(new CalculationResult(103, -1.3, "Prezzo Attuale"), table);
        Assert.Contains(new CalculationResult(104.3, 0, "Break Even"), table);
        Assert.Equal((105.0, 0.7), (table[^1].UnderlyingPrice, table[^1].PL));
    }

    [Fact]
    public void ExpiryPayoffRules()
    {
        var calculator = new Calculator();
        var operations = new[]
        {
            // A sell leg negates, volume multiplies and the conversion rate divides.
            new Operation(OperationCommand.Sell, OperationType.Put, 2, 100, 5),
            new Operation(OperationCommand.Buy, OperationType.Spot, 1, 100, 0),
            new Operation(OperationCommand.Buy, OperationType.Call, 0, 50, 1),
        };

        // At 80 the short puts give (5 - 20) × 2 = -30 and the spot gives -20, and the rate of 2
        // halves -50 to -25; at 120 the puts keep 10 and the spot gains 20, halved to 15.
        var table = calculator.CalculateTablePayoff(operations, step: 2, fromPrice: 80, toPrice: 120, conversionRate: 2);

        Assert.Equal(new[] { 80.0, 97, 100, 120 }, table.Select(r => r.UnderlyingPrice));
        Assert.Equal(new[] { -25.0, 0, 5, 15 }, table.Select(r => r.PL));
        // A leg with zero volume, on its own, yields an empty table.
        Assert.Empty(calculator.CalculateTablePayoff(new[] { operations[2] }));
    }

    [Fact]
    public void TableBeforeExpiryIsPricedByTheModel()
    {
        var calculator = new BlackScholesCalculator();
        // Premium 2.29 is the model price of this at-the-money call at 20% volatility over 30
        // days, as checked below.
        var operations = new[] { new Operation(OperationCommand.Buy, OperationType.Call, 1, 100, 2.29, 100, 30) };

        var table = calculator.CalculateTablePayoffAtTime(operations, 15, step: 2, fromPrice: 90, toPrice: 110, currentPrice: 100);

        // At expiry the row at 100 would be -2.29: half the time left keeps some time value.
        Assert.Equal(-0.67, table.Single(r => r.UnderlyingPrice == 100).PL, 0.01);
        Assert.Equal(30, calculator.GetMaxDays(operations));
    }

    [Fact]
    public void ModelPricesAndImpliedVolatility()
    {
        double call = ModelloBlackScholes.CalcolaPremio(OperationType.Call, 100, 100, 30, 0.2);

        Assert.Equal(2.29, call, 0.01);
        // With no interest rate, put-call parity makes call minus put equal spot minus strike,
        // which is zero at the money.
        Assert.Equal(call, ModelloBlackScholes.CalcolaPremio(OperationType.Put, 100, 100, 30, 0.2), 1e-9);
        // CalcolaIV inverts CalcolaPremio by root finding, so it returns the volatility that
        // produced the premium.
        Assert.Equal(0.2, ModelloBlackScholes.CalcolaIV(OperationType.Call, 100, 100, 30, call), 1e-6);
    }

    [Fact]
    public void ParsedPositionsArePricedByTheModelUntilExpiry()
    {
        var operations = AvaOptionsOperationsParser.GetOperationsFromAvaOptions(
            "DAX30\tBUY\tCALL\t1\t15000\t20/03/2027\t120.5\tx\tx\tx\tx\tx\t13/12/2026\n" +
            "DAX30\tSELL\tCALL\t1\t15500\t20/03/2027\t40\tx\tx\tx\tx\tx\t13/12/2026").ToArray();
        foreach (var operation in operations)
        {
            operation.OpenPrice = 15000;
        }

        var calculator = new BlackScholesCalculator();
        // Days run from the settled date 13/12/2026 to the expiry 20/03/2027: 18 + 31 + 28 + 20 =
        // 97.
        Assert.Equal(97, calculator.GetMaxDays(operations));
        var today = calculator.CalculateTablePayoffAtTime(operations, 0, 10);

        Assert.Equal(14250, today[0].UnderlyingPrice);
        // The spread costs 120.5 - 40 = 80.5, so far below both strikes the loss sits just past
        // that amount.
        Assert.InRange(today[0].PL, -81, -80.51);
        Assert.InRange(today.MinBy(r => Math.Abs(r.UnderlyingPrice - 15000)).PL, -5, 5);

        // The spread is deducted while the model prices a leg, and dropped once all legs expired.
        var later = calculator.CalculateTablePayoffAtTime(operations, 60, 10);
        Assert.Equal(later[0].PL - 5, calculator.CalculateTablePayoffAtTime(operations, 60, 10, spread: 5)[0].PL, 1e-9);
        // On day 97 both legs have expired, so the loss is exactly the 80.5 paid and the spread of
        // 5 is not deducted.
        Assert.Equal(-80.5, calculator.CalculateTablePayoffAtTime(operations, 97, 10, spread: 5)[0].PL);
    }
}
