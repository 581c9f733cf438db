/*
 * Converts a two-dimensional double array to and from JSON as an array of row arrays, so
 * [[1,2],[3,4]] reads as a 2×2 matrix and writes back the same way.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dial.Datahub.Telemetry.Tracking.Converter;

internal sealed class MultidimensionalDoubleArrayConverter : JsonConverter<double[,]>
{
    public override double[,] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parses the jagged form first; a JSON null becomes an empty array and then a 0×0 matrix.
        var jagged = JsonSerializer.Deserialize<double[][]>(ref reader, options) ?? Array.Empty<double[]>();

        if (jagged.Length == 0)
        {
            return new double[0, 0];
        }

        // The column count comes from the first row, and each row is read for that many columns.
        var cols = jagged[0].Length;
        var result = new double[jagged.Length, cols];

        for (var r = 0; r < jagged.Length; r++)
        {
            for (var c = 0; c < cols; c++)
            {
                result[r, c] = jagged[r][c];
            }
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, double[,] value, JsonSerializerOptions options)
    {
        // GetLength(0) gives rows and GetLength(1) gives columns; a 0×3 matrix writes just [].
        var rows = value.GetLength(0);
        var cols = value.GetLength(1);

        writer.WriteStartArray();

        for (var r = 0; r < rows; r++)
        {
            writer.WriteStartArray();

            for (var c = 0; c < cols; c++)
            {
                writer.WriteNumberValue(value[r, c]);
            }

            writer.WriteEndArray();
        }

        writer.WriteEndArray();
    }
}
