using System.Text.Json;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// A label — its size and the elements drawn on it, with positions and sizes in
    /// millimetres. Stored as JSON.
    /// </summary>
    public sealed class LabelDefinition
    {
        /// <summary>
        /// Default label size is 50 × 30 mm, used when the stored JSON omits it.
        /// </summary>
        public double Width { get; set; } = 50;
        public double Height { get; set; } = 30;

        public string Background { get; set; }
        public string Border { get; set; }

        public System.Collections.Generic.List<LabelElement> Elements { get; set; } = new System.Collections.Generic.List<LabelElement>();

        /// <summary>Parse a stored definition; null when it is not one — an empty stored value or a corrupt one.</summary>
        public static LabelDefinition Parse(string definition)
        {
            // Null, empty or whitespace-only input gives null without calling the parser.
            if (string.IsNullOrWhiteSpace(definition)) return null;

            try
            {
                // A JSON literal null also deserialises to null, so callers must handle null here
                // too.
                return JsonSerializer.Deserialize<LabelDefinition>(definition, Json);
            }
            catch (JsonException)
            {
                //    Whatever is stored is not a label definition. 
                return null;
            }
        }

        public static string Serialise(LabelDefinition definition)
        {
            // A null definition is stored as an empty string, which Parse reads back as null.
            return definition == null ? string.Empty : JsonSerializer.Serialize(definition, Json);
        }

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
    }
}
