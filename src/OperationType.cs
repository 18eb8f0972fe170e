/*
 * Instrument kind; OperationCalculator chooses its payoff formula from this value.
 */
namespace OptionsCalculatorLib
{
    public enum OperationType
    {
        Spot = 0,
        Call = 1,
        Put = 2,
    }
}
