// Stand-in for SukiUI's SukiColorTheme, written from the callers here (the app keeps one in
// GlobalUserData and saves it as JSON with the credentials).
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Media;

namespace SukiUI.Models;

/// <summary>
/// A named pair of theme colours; the colours go to JSON as "#aarrggbb".
/// </summary>
public class SukiColorTheme
{
    public string DisplayName { get; set; }
    [JsonConverter(typeof(ColorJsonConverter))] public Color Primary { get; set; }
    [JsonConverter(typeof(ColorJsonConverter))] public Color Accent { get; set; }

    private class ColorJsonConverter : JsonConverter<Color>
    {
        public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            Color.Parse(reader.GetString());

        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString());
    }
}
