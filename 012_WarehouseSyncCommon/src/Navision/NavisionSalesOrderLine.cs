/*
 * Holds one sales order line as a plain data object for Newtonsoft.Json. Each JsonProperty
 * attribute fixes the JSON key for its backing field. Document_No links the line to a header's No.
 * The numeric fields are plain decimals with no calculation between them. Unmapped server keys are
 * kept in AdditionalData for the round trip.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Navision
{
    /// <summary>
    /// Sales order line for Navision OData V4 API
    /// </summary>
    public class NavisionSalesOrderLine
    {
        #region Fields
        
        private string m_documentNo;
        /// <summary>
        /// Defaults to "Order", matching the header's default, so a new line and a new header agree
        /// unless one of them is changed.
        /// </summary>
        private string m_documentType = "Order";
        /// <summary>
        /// Kept as a string even though it is a number, so any JSON value for it is stored as text
        /// and not parsed.
        /// </summary>
        private string m_lineNo;
        private string m_no;
        private string m_description;
        /// <summary>
        /// Decimals default to 0 and are always written. Amount is not computed from Quantity and
        /// Unit_Price: setting Quantity 2 and Unit_Price 5 still sends Amount 0 unless it is set
        /// explicitly.
        /// </summary>
        private decimal m_quantity;
        private decimal m_unitPrice;
        private decimal m_amount;
        private decimal m_amountIncludingVAT;
        /// <summary>
        /// Filled during deserialization with keys that match no property, and emitted again when
        /// serializing, so server-only fields survive an update.
        /// </summary>
        private Dictionary<string, object> m_additionalData;
        
        #endregion
        
        #region Constructor
        
        public NavisionSalesOrderLine()
        {
        }
        
        #endregion
        
        #region Properties
        
        [JsonProperty("Document_No")]
        public string Document_No
        {
            get { return m_documentNo; }
            set { m_documentNo = value; }
        }
        
        [JsonProperty("Document_Type")]
        public string Document_Type
        {
            get { return m_documentType; }
            set { m_documentType = value; }
        }
        
        [JsonProperty("Line_No")]
        public string Line_No
        {
            get { return m_lineNo; }
            set { m_lineNo = value; }
        }
        
        [JsonProperty("No")]
        public string No
        {
            get { return m_no; }
            set { m_no = value; }
        }
        
        [JsonProperty("Description")]
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        
        [JsonProperty("Quantity")]
        public decimal Quantity
        {
            get { return m_quantity; }
            set { m_quantity = value; }
        }
        
        [JsonProperty("Unit_Price")]
        public decimal Unit_Price
        {
            get { return m_unitPrice; }
            set { m_unitPrice = value; }
        }
        
        [JsonProperty("Amount")]
        public decimal Amount
        {
            get { return m_amount; }
            set { m_amount = value; }
        }
        
        [JsonProperty("Amount_Including_VAT")]
        public decimal Amount_Including_VAT
        {
            get { return m_amountIncludingVAT; }
            set { m_amountIncludingVAT = value; }
        }
        
        /// <summary>
        /// Additional data that might come from the server
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> AdditionalData
        {
            get { return m_additionalData; }
            set { m_additionalData = value; }
        }
        
        #endregion
    }
}
