using MathNet.Numerics.Distributions;
using MathNet.Numerics.RootFinding;

namespace OptionsCalculatorLib;

/// <summary>
/// Black-Scholes pricing of one unit of a call or a put, with no interest rate; time in years is
/// days / 365.
/// </summary>
public static class ModelloBlackScholes
{
    public static double CalcolaPremio(OperationType operationType, double spot, double strike, int days, double volatility)
    {
        double time = days / 365.0;
        double deviation = volatility * Math.Sqrt(time);
        double d1 = (Math.Log(spot / strike) + deviation * deviation / 2) / deviation;
        double d2 = d1 - deviation;

        if (operationType == OperationType.Call)
        {
            return spot * Normal.CDF(0, 1, d1) - strike * Normal.CDF(0, 1, d2);
        }
        return strike * Normal.CDF(0, 1, -d2) - spot * Normal.CDF(0, 1, -d1);
    }

    /// <summary>
    /// The volatility at which CalcolaPremio gives the premium; throws NonConvergenceException when
    /// no volatility up to 500% gives it.
    /// </summary>
    public static double CalcolaIV(OperationType operationType, double spot, double strike, int days, double premium)
        => Brent.FindRoot(v => CalcolaPremio(operationType, spot, strike, days, v) - premium, 1e-4, 5, 1e-10);
}
