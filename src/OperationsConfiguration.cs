/*
 * Root object that SerializationUtility reads from and writes to JSON. It holds range bounds kept
 * as strings defaulting to "Auto", step count, conversion rate, price, product and operations.
 */
using System.Collections.Generic;

namespace OptionsCalculatorLib;

public class OperationsConfiguration
{
    public string MinRange { get; set; } = "Auto";
    public string MaxRange { get; set; } = "Auto";
    public int Steps { get; set; } = 10;
    public double ConversionRate { get; set; } = 1.0;
    public double ActualPrice { get; set; }
    public string Product { get; set; } = string.Empty;
    public List<Operation> OptionsInput { get; set; } = new List<Operation>();
}
