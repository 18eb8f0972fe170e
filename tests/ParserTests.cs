/*
 * Checks the two text formats the parser accepts: tab-separated open-orders rows read by column,
 * and a new-order ticket whose legs follow a Market info line. Also checks product listing and
 * filtering.
 */
using OptionsCalculatorLib;

namespace OptionsCalculatorLib.Tests;

public class ParserTests
{
    [Fact]
    public void OpenOrdersRowsBecomeLegsAndHeaderOrPendingRowsAreSkipped()
    {
        // The header row and the row marked Pending in its eighth field yield no leg, and the
        // volume 1.000 reads as 1000.
        string text = "Product\tSide\tCategory\n"
            + "DAX30\tBUY\tCALL\t1.000\t15000\t20/03/2027\t120.5\tx\tx\tx\tx\tx\t13/12/2026\t97\n"
            + "DAX30\tSELL\tCALL\t1\t15500\t20/03/2027\t40\tPending\n";

        var leg = Assert.Single(AvaOptionsOperationsParser.GetOperationsFromAvaOptions(text));

        Assert.Equal((OperationCommand.Buy, OperationType.Call, 1000, 15000.0, 120.5, "DAX30"), (leg.OperationCommand, leg.OperationType, leg.Volume, leg.StrikeOrPrice, leg.Premium, leg.Product));
        // The sixth field is the expiry and the thirteenth is the settled date, both in
        // day/month/year form.
        Assert.Equal((new DateOnly(2027, 3, 20), new DateOnly(2026, 12, 13)), (leg.ExpirationDate.Value, leg.SettledDate.Value));
    }

    [Fact]
    public void OpenOrdersRowRules()
    {
        // Unknown category is spot, priced from column 6; anything but BUY sells.
        var spot = AvaOptionsOperationsParser.GetOperationsFromAvaOptions("FTSE100\tVENDI\tFUTURE\t3\t0\t\t7500.5")[0];
        Assert.Equal((OperationCommand.Sell, OperationType.Spot, 7500.5, 0.0), (spot.OperationCommand, spot.OperationType, spot.StrikeOrPrice, spot.Premium));
        // A spot leg has no expiry date.
        Assert.Null(spot.ExpirationDate);

        // The empty last column loses its tab to trimming and must not be read.
        var put = Assert.Single(AvaOptionsOperationsParser.GetOperationsFromAvaOptions("DAX30\tSELL\tPUT\t2\t14500\t20/03/2027\t80\tx\tx\tx\tx\tx\t13/12/2026\t"));
        Assert.Equal((OperationCommand.Sell, OperationType.Put, 2, 14500.0, 80.0), (put.OperationCommand, put.OperationType, put.Volume, put.StrikeOrPrice, put.Premium));
        Assert.Equal((new DateOnly(2027, 3, 20), new DateOnly(2026, 12, 13)), (put.ExpirationDate.Value, put.SettledDate.Value));

        // An expiry in year-month-day form is rejected with FormatException.
        Assert.Throws<FormatException>(() => AvaOptionsOperationsParser.GetOperationsFromAvaOptions("DAX30\tBUY\tCALL\t1\t15000\t2027-03-20\t120.5"));
    }

    [Fact]
    public void NewOrderTicketOptionLeg()
    {
        // Today is read before parsing because the ticket's dates are relative to the current day.
        DateOnly today = DateOnly.FromDateTime(DateTime.Today);

        // The first line gives side, volume and product, and (97 days) sets the expiry 97 days
        // after today with settlement today. The leg and its Price= premium come after Market
        // info.
        var leg = Assert.Single(AvaOptionsOperationsParser.GetOperationsFromAvaOptions("B 1 DAX30\nExpiry March (97 days)\nMarket info\nBUY 15000 CALL\nPrice=120.5 EUR"));

        Assert.Equal((OperationCommand.Buy, OperationType.Call, 1, 15000.0, 120.5, "DAX30"), (leg.OperationCommand, leg.OperationType, leg.Volume, leg.StrikeOrPrice, leg.Premium, leg.Product));
        Assert.Equal((today.AddDays(97), today), (leg.ExpirationDate.Value, leg.SettledDate.Value));
    }

    [Fact]
    public void NewOrderTicketRules()
    {
        // A bare price after "Market info" is a spot leg, and the text may end right there.
        var spot = Assert.Single(AvaOptionsOperationsParser.GetOperationsFromAvaOptions("B 3 DAX30\nSpot\nMarket info\n15100.5"));
        // The spot leg settles today.
        Assert.Equal((OperationCommand.Buy, OperationType.Spot, 3, 15100.5, DateOnly.FromDateTime(DateTime.Today)), (spot.OperationCommand, spot.OperationType, spot.Volume, spot.StrikeOrPrice, spot.SettledDate.Value));

        // A ticket starting with S sells at a stop price.
        var stop = Assert.Single(AvaOptionsOperationsParser.GetOperationsFromAvaOptions("S 2 DAX30\nSpot\nMarket info\nSELL STOP 14900\nignored"));
        Assert.Equal((OperationCommand.Sell, OperationType.Spot, 14900.0), (stop.OperationCommand, stop.OperationType, stop.StrikeOrPrice));

        // Legs before "Market info" are ignored, "x2" doubles a leg, and PAY ends the legs.
        var legs = AvaOptionsOperationsParser.GetOperationsFromAvaOptions("B 1 DAX30\nExpiry (30 days)\nSELL 1 PUT\nMarket info\nSELL 14000 PUT x2\nPrice=50 EUR\nPAY 100\nBUY 16000 CALL\nPrice=10");
        // x2 yields two identical legs rather than one leg of volume 2, and the BUY CALL after PAY
        // adds nothing.
        Assert.Equal(2, legs.Count);
        Assert.All(legs, l => Assert.Equal((OperationCommand.Sell, OperationType.Put, 14000.0, 50.0), (l.OperationCommand, l.OperationType, l.StrikeOrPrice, l.Premium)));
    }

    [Fact]
    public void ProductsAndFilterByProduct()
    {
        var operations = new List<Operation>
        {
            new(OperationCommand.Buy, OperationType.Call, 1, 100, 5, "DAX30"),
            new(OperationCommand.Sell, OperationType.Put, 1, 90, 3, "NIKKEI"),
            new(OperationCommand.Buy, OperationType.Spot, 1, 95, 0, "DAX30"),
        };

        // Each product comes back once, in first-seen order.
        Assert.Equal(new[] { "DAX30", "NIKKEI" }, AvaOptionsOperationsParser.GetProducts(operations));
        // Filtering keeps the matching legs in their original order.
        Assert.Equal(new[] { operations[0], operations[2] }, AvaOptionsOperationsParser.FilterByProduct(operations, "DAX30"));
    }
}
