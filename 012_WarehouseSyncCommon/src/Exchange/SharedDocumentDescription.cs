/*
 * Plain data holder describing a document for exchange: header data such as number, date, title
 * and totals, supplier and recipient details, page count and a list of line descriptions. Total,
 * VAT and TotalPlusVAT are stored separately and are never derived from one another or from the
 * lines.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business.Documenting;

namespace Warehouse.Sync.Common.Exchange;

public class SharedDocumentDescription
{
    /// <summary>
    /// Defaults to Guid.Empty until it is assigned.
    /// </summary>
    private Guid _id;
    private string _number;
    private DateTime _date;
    private string _title;
    private double _total;
    private double _vat;
    private double _totalPlusVAT;
    /// <summary>
    /// Not initialised by the constructor, so Details is null until a caller assigns a list.
    /// </summary>
    private List<SharedDocumentDetailDescription> _details;
    private string _supplierName;
    private string _supplierNumber;
    private string _supplierAddress;
    private string _recipientName;
    private string _recipientNumber;
    private string _recipientAddress;
    private int _pageCount;
    private DocumentBase _sourceDocument;

    public SharedDocumentDescription()
    {
    }

    public Guid Id
    {
        get => _id;
        set => _id = value;
    }

    public string Number
    {
        get => _number;
        set => _number = value;
    }

    public DateTime Date
    {
        get => _date;
        set => _date = value;
    }

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public double Total
    {
        get => _total;
        set => _total = value;
    }

    public double VAT
    {
        get => _vat;
        set => _vat = value;
    }

    public double TotalPlusVAT
    {
        get => _totalPlusVAT;
        set => _totalPlusVAT = value;
    }

    public List<SharedDocumentDetailDescription> Details
    {
        get => _details;
        set => _details = value;
    }

    public string SupplierName
    {
        get => _supplierName;
        set => _supplierName = value;
    }

    public string SupplierNumber
    {
        get => _supplierNumber;
        set => _supplierNumber = value;
    }

    public string SupplierAddress
    {
        get => _supplierAddress;
        set => _supplierAddress = value;
    }

    public string RecipientName
    {
        get => _recipientName;
        set => _recipientName = value;
    }

    public string RecipientNumber
    {
        get => _recipientNumber;
        set => _recipientNumber = value;
    }

    public string RecipientAddress
    {
        get => _recipientAddress;
        set => _recipientAddress = value;
    }

    public int PageCount
    {
        get => _pageCount;
        set => _pageCount = value;
    }

    /// <summary>
    /// Excluded from JSON, so the source document object stays local; a deserialised description
    /// always has it null.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DocumentBase SourceDocument
    {
        get => _sourceDocument;
        set => _sourceDocument = value;
    }
}
