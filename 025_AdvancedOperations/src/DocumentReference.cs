/*
 * JSON-serialisable reference to a document by its Guid and number.
 */
using System;
using Newtonsoft.Json;

sealed class DocumentReference
{
    [JsonProperty("Id")]
    public Guid Id { get; set; }

    [JsonProperty("Number")]
    public string Number { get; set; }
}
