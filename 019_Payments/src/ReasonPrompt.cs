/*
 * JSON model for a prompt with three string values, mapped to the displayText, boxButtons and
 * reasonType keys. Each property simply reads or writes its backing field, with no validation or
 * defaults.
 */
using Newtonsoft.Json;

internal sealed class ReasonPrompt
{
    private string displayText;
    private string boxButtons;
    private string reasonType;

    public ReasonPrompt() {
    }

    [JsonProperty("displayText")]
    public string DisplayText {
        get {
            return displayText;
        }
        set {
            displayText = value;
        }
    }

    [JsonProperty("boxButtons")]
    public string BoxButtons {
        get {
            return boxButtons;
        }
        set {
            boxButtons = value;
        }
    }

    [JsonProperty("reasonType")]
    public string ReasonType {
        get {
            return reasonType;
        }
        set {
            reasonType = value;
        }
    }
}
