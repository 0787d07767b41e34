namespace Warehouse.Sync.Common.Telemetry {
    using Newtonsoft.Json;
    
    
    /// <summary>
    /// The telemetrycommandackrequest.
    /// </summary>
    public class TelemetryCommandAckRequest {
        
        /// <summary>
        /// The JSON names come from the attributes, not from the property names. Renaming a
        /// property leaves the wire format unchanged, while changing an attribute string breaks the
        /// receiver.
        /// </summary>
        private string afm;
        
        private string afn;
        
        private string afo;
        
        /// <summary>
        /// Constructor pentru TelemetryCommandAckRequest.
        /// </summary>
        public TelemetryCommandAckRequest() {
        }
        
        /// <summary>
        /// Gets or sets the CommandId camp private.
        /// </summary>
        [JsonPropertyAttribute("commandId")]
        public string CommandId {
            // This is serialized as "commandId". All three values are free text, and nothing here
            // checks or restricts them.
            get {
                return this.afm;
            }
            set {
                this.afm = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Status camp private.
        /// </summary>
        [JsonPropertyAttribute("status")]
        public string Status {
            get {
                return this.afn;
            }
            set {
                this.afn = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Result camp private.
        /// </summary>
        [JsonPropertyAttribute("result")]
        public string Result {
            get {
                return this.afo;
            }
            set {
                this.afo = value;
            }
        }
    }
}
