/*
 * Converts an OperationsConfiguration to and from indented JSON and turns calculation results into
 * CSV text. In the JSON, dates are yyyy-MM-dd strings and enums are names. Both JSON methods build
 * identical options, so text written by SerializeConfiguration reads back through
 * GetConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OptionsCalculatorLib;

public static class SerializationUtility
{
    public static string SerializeConfiguration(OperationsConfiguration configuration)
    {
        var jsonSerializerOptions = new JsonSerializerOptions{ WriteIndented = true };
        jsonSerializerOptions.Converters.Add(new DateOnlyJsonConverter());
        jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        return JsonSerializer.Serialize(configuration, jsonSerializerOptions);
    }

    public static OperationsConfiguration GetConfiguration(string content)
    {
        var jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true };
        jsonSerializerOptions.Converters.Add(new DateOnlyJsonConverter());
        jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        // If content is the JSON literal null, this returns null; malformed JSON throws a
        // JsonException.
        return JsonSerializer.Deserialize<OperationsConfiguration>(content, jsonSerializerOptions);
    }

    public static string ExportResultsToCsv(IEnumerable<CalculationResult> results, string fieldsSeparator = ";", string decimalSeparator = ",")
    {
        var sb = new StringBuilder();
        string[] headers = {"Underlyng Price" , "Profit/Loss" , "Notes"};

        sb.AppendLine(string.Join(fieldsSeparator, headers));

        foreach (var result in results)
        {
            // Invariant formatting always uses '.' as the decimal point, which is then replaced;
            // with the defaults, 1234.5 becomes 1234,5.
            sb.Append(result.UnderlyingPrice.ToString(CultureInfo.InvariantCulture).Replace(".", decimalSeparator));
            sb.Append(fieldsSeparator);
            sb.Append(result.PL.ToString(CultureInfo.InvariantCulture).Replace(".", decimalSeparator));
            sb.Append(fieldsSeparator);
            // AppendLine ends each row with Environment.NewLine after the annotation text, which
            // is written as is.
            sb.AppendLine(result.annotation);
        }

        return sb.ToString();
    }
}
