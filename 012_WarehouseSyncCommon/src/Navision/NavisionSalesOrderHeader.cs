/*
 * Holds one sales order header as a plain data object that Newtonsoft.Json reads from and writes
 * to JSON. Each property stores its value in a private field. Its JsonProperty attribute fixes the
 * exact JSON key, so the C# names must not be relied on for the wire format. Four optional string
 * fields are left out of the output when null. Any keys the server sends that no property maps are
 * kept in AdditionalData, so they are written back on the next serialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Navision
{
    /// <summary>
    /// Sales order header for Navision OData V4 API
    /// </summary>
    public class NavisionSalesOrderHeader
    {
        #region Fields
        
        private string m_no;
        /// <summary>
        /// Preset to "Order", so a header built in code sends "Order" unless changed.
        /// Deserialization replaces it whenever the payload carries Document_Type.
        /// </summary>
        private string m_documentType = "Order";
        private string m_sellToCustomerNo;
        private string m_sellToCustomerName;
        private string m_shipToCode;
        private string m_shipToName;
        /// <summary>
        /// DateTime is a value type, so an Order_Date that was never set stays DateTime.MinValue.
        /// It is still written to the JSON, because this property has no null handling rule.
        /// </summary>
        private DateTime m_orderDate;
        private string m_locationCode;
        private string m_externalDocumentNo;
        private string m_customerPIN;
        private string m_cuSerialNo;
        private string m_invoiceNo;
        /// <summary>
        /// Stays null until the serializer finds JSON properties that none of the mapped members
        /// claim. When serializing, its entries are emitted alongside the mapped keys.
        /// </summary>
        private Dictionary<string, object> m_additionalData;
        
        #endregion
        
        #region Constructor
        
        public NavisionSalesOrderHeader()
        {
        }
        
        #endregion
        
        #region Properties
        
        [JsonProperty("No")]
        public string No
        {
            get { return m_no; }
            set { m_no = value; }
        }
        
        [JsonProperty("Document_Type")]
        public string Document_Type
        {
            get { return m_documentType; }
            set { m_documentType = value; }
        }
        
        [JsonProperty("Sell_to_Customer_No")]
        public string Sell_to_Customer_No
        {
            get { return m_sellToCustomerNo; }
            set { m_sellToCustomerNo = value; }
        }
        
        [JsonProperty("Sell_to_Customer_Name")]
        public string Sell_to_Customer_Name
        {
            get { return m_sellToCustomerName; }
            set { m_sellToCustomerName = value; }
        }
        
        [JsonProperty("Ship_to_Code")]
        public string Ship_to_Code
        {
            get { return m_shipToCode; }
            set { m_shipToCode = value; }
        }
        
        [JsonProperty("Ship_to_Name")]
        public string Ship_to_Name
        {
            get { return m_shipToName; }
            set { m_shipToName = value; }
        }
        
        [JsonProperty("Order_Date")]
        public DateTime Order_Date
        {
            get { return m_orderDate; }
            set { m_orderDate = value; }
        }
        
        /// <summary>
        /// Ignore drops the Location_Code key entirely when the value is null, instead of sending
        /// it as null. The same applies to the three properties further down. Other strings, such
        /// as External_Document_No, are still written as null.
        /// </summary>
        [JsonProperty("Location_Code", NullValueHandling = NullValueHandling.Ignore)]
        public string Location_Code
        {
            get { return m_locationCode; }
            set { m_locationCode = value; }
        }
        
        [JsonProperty("External_Document_No")]
        public string External_Document_No
        {
            get { return m_externalDocumentNo; }
            set { m_externalDocumentNo = value; }
        }
        
        [JsonProperty("Customer_PIN_No", NullValueHandling = NullValueHandling.Ignore)]
        public string Customer_PIN_No
        {
            get { return m_customerPIN; }
            set { m_customerPIN = value; }
        }
        
        [JsonProperty("TIMS_CU_Serial_No", NullValueHandling = NullValueHandling.Ignore)]
        public string TIMS_CU_Serial_No
        {
            get { return m_cuSerialNo; }
            set { m_cuSerialNo = value; }
        }
        
        [JsonProperty("TIMS_Invoice_No", NullValueHandling = NullValueHandling.Ignore)]
        public string TIMS_Invoice_No
        {
            get { return m_invoiceNo; }
            set { m_invoiceNo = value; }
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
