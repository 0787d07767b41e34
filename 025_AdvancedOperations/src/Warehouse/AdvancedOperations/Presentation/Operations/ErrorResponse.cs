/*
 * Holds an error message that Json.NET reads and writes under the JSON key "error".
 */
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;

namespace Warehouse.AdvancedOperations.Presentation.Operations
{
     sealed class ErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }
    }

}
