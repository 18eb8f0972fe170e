/*
 * Whether an operation buys or sells; written to JSON by name.
 */
namespace OptionsCalculatorLib
{
    public enum OperationCommand
    {
        Buy = 0,
        Sell = 1,
    }
}
