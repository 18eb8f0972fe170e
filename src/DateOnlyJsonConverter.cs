/*
 * Reads and writes DateOnly values as JSON strings in the fixed yyyy-MM-dd form, using the
 * invariant culture so that results do not depend on the machine's regional settings.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OptionsCalculatorLib
{
    public class DateOnlyJsonConverter : JsonConverter<DateOnly>
    {
        private const string Format = "yyyy-MM-dd";

        public override DateOnly Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any other layout, such as 2024/01/05, makes ParseExact throw a FormatException.
            return DateOnly.ParseExact(reader.GetString(), Format, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public override void Write(Utf8JsonWriter writer, DateOnly value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString(Format, CultureInfo.InvariantCulture));
        }
    }
}
