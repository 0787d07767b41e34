using Newtonsoft.Json;

namespace Warehouse.Data;

/// <summary>
/// Writes a DbField as the name of its data field and reads it back from that name.
/// </summary>
public class DbFieldByNameJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(DbField);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value is DbField field)
            writer.WriteValue(field.StrongField.ToString());
        else
            writer.WriteNull();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType != JsonToken.String)
            return null;

        return Enum.TryParse((string) reader.Value, out DataField field) ? new DbField(field) : null;
    }
}
