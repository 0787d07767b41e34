/*
 * Content block whose event report filters Json.NET serializes under "events".
 */
using Newtonsoft.Json;

using Warehouse.Business;

sealed class EventsDocument : ContentBlock {

	[JsonProperty("events")]
	public System.Collections.Generic.List<EventReportFilter> Events { get; set; }
	
	public EventsDocument() {
	}

}
