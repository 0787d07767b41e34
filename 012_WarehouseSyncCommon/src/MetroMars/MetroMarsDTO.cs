/*
 * Three plain data shapes for the Metro Mars API: a sale event to post, a waiting article as read
 * back, and the smaller payload used to create a waiting article. Each public property reads and
 * writes only its own private backing field. Its JsonProperty name sets the camelCase key that
 * Newtonsoft.Json writes and reads, so renaming a C# property keeps the wire format, but changing
 * an attribute string changes it. No class validates, converts or derives a value, so callers
 * supply every field, including already formatted date and time text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.MetroMars
{
    /// <summary>
    /// Sale event payload posted to the Metro Mars API.
    /// </summary>
    public class MetroMarsSaleEvent
    {
        /// <summary>
        /// Backing fields hold exactly what the setters were given. None is initialised, so string
        /// and nullable fields start null and the two doubles start at 0.
        /// </summary>
        private string _ean;
        private string _sourceProductId;
        private string _articleNumber;
        private string _articleDescription;
        private string _categoryName;
        private string _metroCategoryName;
        private string _saleTime;
        private string _saleDate;
        /// <summary>
        /// VatPercentage is a plain double, so an event that never sets it still carries a VAT rate
        /// of 0. Unlike the decimal? amounts, it cannot be left null.
        /// </summary>
        private double _vatPercentage;
        private double _quantity;
        /// <summary>
        /// Money amounts are nullable decimals, so an unset amount stays null and can be told apart
        /// from a real zero. Decimal also keeps exact base-10 cents that a double would round.
        /// </summary>
        private decimal? _receiptValue;
        private decimal? _totalDiscountValue;
        private string _receiptId;
        private string _unitOfMeasure;
        private decimal? _itemSellingPrice;
        private decimal? _itemValue;
        private string _categoryId;
        private string _metroCategoryId;

        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json create the object and then fill it
        /// through the setters.
        /// </summary>
        public MetroMarsSaleEvent() { }

        /// <summary>
        /// The EAN is kept as a string, so a barcode with leading zeros, such as a 13-digit code
        /// starting with 0, reaches the API digit for digit.
        /// </summary>
        [JsonProperty("ean")]
        public string Ean
        {
            get { return _ean; }
            set { _ean = value; }
        }

        [JsonProperty("sourceProductId")]
        public string SourceProductId
        {
            get { return _sourceProductId; }
            set { _sourceProductId = value; }
        }

        [JsonProperty("articleNumber")]
        public string ArticleNumber
        {
            get { return _articleNumber; }
            set { _articleNumber = value; }
        }

        [JsonProperty("articleDescription")]
        public string ArticleDescription
        {
            get { return _articleDescription; }
            set { _articleDescription = value; }
        }

        [JsonProperty("categoryName")]
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }

        [JsonProperty("metroCategoryName")]
        public string MetroCategoryName
        {
            get { return _metroCategoryName; }
            set { _metroCategoryName = value; }
        }

        /// <summary>
        /// Sale time and date are separate strings, and nothing here formats them, so the caller
        /// decides the exact text the API receives.
        /// </summary>
        [JsonProperty("saleTime")]
        public string SaleTime
        {
            get { return _saleTime; }
            set { _saleTime = value; }
        }

        [JsonProperty("saleDate")]
        public string SaleDate
        {
            get { return _saleDate; }
            set { _saleDate = value; }
        }

        [JsonProperty("vatPercentage")]
        public double VatPercentage
        {
            get { return _vatPercentage; }
            set { _vatPercentage = value; }
        }

        /// <summary>
        /// Quantity is a double, so fractional amounts such as 1.5 can be sent. The unit travels
        /// separately in UnitOfMeasure.
        /// </summary>
        [JsonProperty("quantity")]
        public double Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [JsonProperty("receiptValue")]
        public decimal? ReceiptValue
        {
            get { return _receiptValue; }
            set { _receiptValue = value; }
        }

        [JsonProperty("totalDiscountValue")]
        public decimal? TotalDiscountValue
        {
            get { return _totalDiscountValue; }
            set { _totalDiscountValue = value; }
        }

        [JsonProperty("receiptId")]
        public string ReceiptId
        {
            get { return _receiptId; }
            set { _receiptId = value; }
        }

        [JsonProperty("unitOfMeasure")]
        public string UnitOfMeasure
        {
            get { return _unitOfMeasure; }
            set { _unitOfMeasure = value; }
        }

        [JsonProperty("itemSellingPrice")]
        public decimal? ItemSellingPrice
        {
            get { return _itemSellingPrice; }
            set { _itemSellingPrice = value; }
        }

        /// <summary>
        /// JsonIgnore keeps ItemValue out of the payload. Code can still set and read it, but
        /// Newtonsoft.Json neither writes nor reads an itemValue key for it.
        /// </summary>
        [JsonIgnore]
        public decimal? ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        /// <summary>
        /// The event carries two category pairs, CategoryId/CategoryName and
        /// MetroCategoryId/MetroCategoryName, and each is sent under its own key.
        /// </summary>
        [JsonProperty("categoryId")]
        public string CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        [JsonProperty("metroCategoryId")]
        public string MetroCategoryId
        {
            get { return _metroCategoryId; }
            set { _metroCategoryId = value; }
        }
    }

    /// <summary>
    /// Waiting article returned by the Metro Mars API.
    /// </summary>
    public class MetroMarsWaitingArticle
    {
        /// <summary>
        /// The id, the status and the created/updated fields appear only in this read-back shape,
        /// not in the post shape below.
        /// </summary>
        private string _waitingArticleId;
        private string _articleLibraryId;
        private string _waitingArticleStatus;
        private string _name;
        private string _subsysId;
        private string _mgbId;
        private string _ean;
        /// <summary>
        /// Other barcodes arrive as a List here but are an array in the post shape, so copying
        /// between the two needs a conversion such as ToArray.
        /// </summary>
        private List<string> _otherEans;
        private string _categoryId;
        private string _bundleUnit;
        /// <summary>
        /// Bundle size is a nullable double, so a bundleSize key that is missing or null stays null
        /// instead of becoming 0.
        /// </summary>
        private double? _bundleSize;
        private string _brand;
        /// <summary>
        /// Timestamps stay as the raw strings from the response, and nothing here parses them into
        /// dates.
        /// </summary>
        private string _createdAt;
        private string _updatedAt;
        private string _createdBy;
        private string _updatedBy;

        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json build instances from response JSON.
        /// </summary>
        public MetroMarsWaitingArticle() { }

        [JsonProperty("waitingArticleId")]
        public string WaitingArticleId
        {
            get { return _waitingArticleId; }
            set { _waitingArticleId = value; }
        }

        [JsonProperty("articleLibraryId")]
        public string ArticleLibraryId
        {
            get { return _articleLibraryId; }
            set { _articleLibraryId = value; }
        }

        /// <summary>
        /// Status is a plain string, and no set of allowed values is enforced here.
        /// </summary>
        [JsonProperty("waitingArticleStatus")]
        public string WaitingArticleStatus
        {
            get { return _waitingArticleStatus; }
            set { _waitingArticleStatus = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [JsonProperty("subsysId")]
        public string SubsysId
        {
            get { return _subsysId; }
            set { _subsysId = value; }
        }

        [JsonProperty("mgbId")]
        public string MgbId
        {
            get { return _mgbId; }
            set { _mgbId = value; }
        }

        [JsonProperty("ean")]
        public string Ean
        {
            get { return _ean; }
            set { _ean = value; }
        }

        [JsonProperty("otherEans")]
        public List<string> OtherEans
        {
            get { return _otherEans; }
            set { _otherEans = value; }
        }

        [JsonProperty("categoryId")]
        public string CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        [JsonProperty("bundleUnit")]
        public string BundleUnit
        {
            get { return _bundleUnit; }
            set { _bundleUnit = value; }
        }

        [JsonProperty("bundleSize")]
        public double? BundleSize
        {
            get { return _bundleSize; }
            set { _bundleSize = value; }
        }

        [JsonProperty("brand")]
        public string Brand
        {
            get { return _brand; }
            set { _brand = value; }
        }

        [JsonProperty("createdAt")]
        public string CreatedAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        [JsonProperty("updatedAt")]
        public string UpdatedAt
        {
            get { return _updatedAt; }
            set { _updatedAt = value; }
        }

        [JsonProperty("createdBy")]
        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }

        [JsonProperty("updatedBy")]
        public string UpdatedBy
        {
            get { return _updatedBy; }
            set { _updatedBy = value; }
        }
    }

    /// <summary>
    /// Request payload sent to create a waiting article in the Metro Mars API.
    /// </summary>
    public class MetroMarsWaitingArticlePost
    {
        /// <summary>
        /// Only the fields a caller supplies are carried here. The id, status and audit fields of
        /// the read-back shape are absent, so none of them can be sent.
        /// </summary>
        private string _articleLibraryId;
        private string _name;
        private string _subsysId;
        private string _mgbId;
        private string _ean;
        /// <summary>
        /// Other barcodes are an array here, unlike the List in the read-back shape. A null array
        /// is still written under otherEans unless the serializer settings drop nulls.
        /// </summary>
        private string[] _otherEans;
        private string _categoryId;
        private string _bundleUnit;
        /// <summary>
        /// Bundle size stays nullable here as well, so leaving it unset sends no size instead of 0.
        /// </summary>
        private double? _bundleSize;
        private string _brand;

        /// <summary>
        /// The parameterless constructor allows object-initializer construction and
        /// deserialization.
        /// </summary>
        public MetroMarsWaitingArticlePost() { }

        [JsonProperty("articleLibraryId")]
        public string ArticleLibraryId
        {
            get { return _articleLibraryId; }
            set { _articleLibraryId = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [JsonProperty("subsysId")]
        public string SubsysId
        {
            get { return _subsysId; }
            set { _subsysId = value; }
        }

        [JsonProperty("mgbId")]
        public string MgbId
        {
            get { return _mgbId; }
            set { _mgbId = value; }
        }

        [JsonProperty("ean")]
        public string Ean
        {
            get { return _ean; }
            set { _ean = value; }
        }

        [JsonProperty("otherEans")]
        public string[] OtherEans
        {
            get { return _otherEans; }
            set { _otherEans = value; }
        }

        [JsonProperty("categoryId")]
        public string CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        [JsonProperty("bundleUnit")]
        public string BundleUnit
        {
            get { return _bundleUnit; }
            set { _bundleUnit = value; }
        }

        [JsonProperty("bundleSize")]
        public double? BundleSize
        {
            get { return _bundleSize; }
            set { _bundleSize = value; }
        }

        [JsonProperty("brand")]
        public string Brand
        {
            get { return _brand; }
            set { _brand = value; }
        }
    }
}
