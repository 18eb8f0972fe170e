/*
 * Picks a function from an operation's type that gives per-unit profit or loss at a spot price. A
 * caller can take the delegate once and apply it to many prices. Volume and Buy/Sell are not
 * applied here.
 */
using System;

namespace OptionsCalculatorLib
{
    public delegate double CalculatorFunction(Operation operation, double spotPrice);

    public class OperationCalculator
    {
        private double GetSpotPrice(Operation operation, double spotPrice)
        {
            return spotPrice - operation.StrikeOrPrice;
        }

        /// <summary>
        /// With strike 100 and premium 5: spot 110 gives max(5, -5) = 5, and spot 90 gives max(-15,
        /// -5) = -5.
        /// </summary>
        private double GetCallPrice(Operation operation, double spotPrice)
            => Math.Max(spotPrice - operation.StrikeOrPrice - operation.Premium, - operation.Premium);

        private double GetPutPrice(Operation operation, double spotPrice)
            => Math.Max(operation.StrikeOrPrice - spotPrice - operation.Premium, -operation.Premium);

        public CalculatorFunction GetCalculatorFunction(Operation operation)
        {
            return operation.OperationType switch
            {
                OperationType.Spot => GetSpotPrice,
                OperationType.Call => GetCallPrice,
                OperationType.Put => GetPutPrice,
                _ => throw new NotImplementedException(),
            };
        }
    }
}
