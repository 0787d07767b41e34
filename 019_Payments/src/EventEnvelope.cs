/*
 * JSON model for an event message that carries its name and a result object under the eventName
 * and result keys. PropertiesEvent extends it.
 */
using Newtonsoft.Json;

internal class EventEnvelope
{
    private string eventName;
    private ResultInfo result;

    public EventEnvelope() {
    }

    [JsonProperty("eventName")]
    public string EventName {
        get {
            return eventName;
        }
        set {
            eventName = value;
        }
    }

    [JsonProperty("result")]
    public ResultInfo Result {
        get {
            return result;
        }
        set {
            result = value;
        }
    }
}
