using System.Reflection;

namespace Warehouse.Data;

/// <summary>
/// Operations written row by row: the lines of an operation at one location, the other expenses
/// of a document, and the numbers operations take.
/// </summary>
public abstract partial class DataProvider
{
    private const string OperationDetailColumns =
        "ID AS Id, GoodID AS ItemId, Qtty AS Quantity, PriceIn, PriceOut, VATIn, VATOut, Discount, Lot, LotID AS LotId, Note";

    /// <summary>
    /// The lines of the operation at the location (any with 0) and, when one is given, of the
    /// partner; with <paramref name="roundedPrices"/> their prices rounded to the precision. The
    /// date, the users and <paramref name="usePriceIn"/> are the caller's and change nothing read.
    /// </summary>
    public List<T> GetOperationDetailsById<T>(OperationType operationType, long id, long? partnerId, long locationId, DateTime date,
        long userId, long loggedUserId, int currencyPrecision, bool roundedPrices, bool usePriceIn)
    {
        string columns = roundedPrices
            ? OperationDetailColumns.Replace("PriceIn, PriceOut", "ROUND(PriceIn, @precision) AS PriceIn, ROUND(PriceOut, @precision) AS PriceOut")
            : OperationDetailColumns;
        return ExecuteList<T>($@"SELECT {columns} FROM operations WHERE OperType = @type AND Acct = @id
            AND (@location = 0 OR ObjectID = @location) AND (@partner < 0 OR PartnerID = @partner) ORDER BY ID",
            new DbParam("type", operationType), new DbParam("id", id), new DbParam("location", locationId),
            new DbParam("partner", partnerId ?? -1), new DbParam("precision", currencyPrecision));
    }

    /// <summary>
    /// The lines of the operation, each with the location it is at (a booking's room), the document
    /// it refers to and the time it was saved; the partner, location, date, users, lots and
    /// <paramref name="usePriceIn"/> are the caller's and change nothing read.
    /// </summary>
    public IEnumerable<T> GetOperationDetailsById<T>(OperationType operationType, long id, long? partnerId, long locationId, DateTime? date,
        long userId, long loggedUserId, bool useLots, bool usePriceIn) =>
        ExecuteList<T>($@"SELECT {OperationDetailColumns}, ObjectID AS LocationId, COALESCE(SrcDocID, 0) AS ReferenceDocumentId, UserRealTime AS TimeStamp
            FROM operations WHERE OperType = @type AND Acct = @id ORDER BY ID", new DbParam("type", operationType), new DbParam("id", id));

    /// <summary>The documents (invoices and the like) issued for the operation, as the type T.</summary>
    public List<T> GetAllDocumentsForOperation<T>(long operationId, OperationType operationType) =>
        ExecuteList<T>("SELECT DocumentType AS Type, InvoiceNumber AS Number, InvoiceDate AS Date FROM invoices WHERE OperationID = @id AND OperationType = @type ORDER BY ID",
            new DbParam("id", operationId), new DbParam("type", operationType));

    /// <summary>
    /// The next number of an operation of the type; the numbers run per type, and count the
    /// payments too, as some operations (tips, advances) are only their payments.
    /// </summary>
    public long CreateNewOperationId(OperationType operationType, long locationId, object state) =>
        Math.Max(ExecuteScalar<long>("SELECT COALESCE(MAX(Acct), 0) FROM operations WHERE OperType = @type", new DbParam("type", operationType)),
            ExecuteScalar<long>("SELECT COALESCE(MAX(Acct), 0) FROM payments WHERE OperType = @type", new DbParam("type", operationType))) + 1;

    /// <summary>Removes every row of the operation.</summary>
    public void DeleteOperationId(OperationType operationType, long id) =>
        ExecuteNonQuery("DELETE FROM operations WHERE OperType = @type AND Acct = @id", new DbParam("type", operationType), new DbParam("id", id));

    private static object PropertyValue(object entity, string property) =>
        entity.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).GetValue(entity);

    /// <summary>
    /// Writes the other expenses anew, one row a line, under the document they belong to
    /// (ReferenceDocumentId); they move no stock.
    /// </summary>
    public void AddUpdateOtherExpenses<TOperation, TDetail>(TOperation operation, TDetail[] details)
    {
        using var transaction = new DbTransaction(this);
        var type = new DbParam("type", PropertyValue(operation, "OperationType"));
        var id = new DbParam("id", PropertyValue(operation, "Id"));
        ExecuteNonQuery("DELETE FROM operations WHERE OperType = @type AND Acct = @id", type, id);
        foreach (TDetail detail in details) {
            ExecuteNonQuery(@"INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, OperatorID, Qtty, Sign,
  PriceIn, PriceOut, VATIn, VATOut, Discount, Date, Lot, LotID, Note, SrcDocID, UserID, UserRealTime)
VALUES (@type, @id, @item, @partner, @location, @operator, @quantity, 0,
  @priceIn, @priceOut, @vatIn, @vatOut, @discount, @date, @lot, @lotId, @note, @reference, @user, @timeStamp)",
                type, id, new DbParam("item", PropertyValue(detail, "ItemId")), new DbParam("partner", PropertyValue(operation, "PartnerId")),
                new DbParam("location", PropertyValue(operation, "LocationId")), new DbParam("operator", PropertyValue(operation, "LoggedUserId")),
                new DbParam("quantity", PropertyValue(detail, "Quantity")), new DbParam("priceIn", PropertyValue(detail, "PriceIn")),
                new DbParam("priceOut", PropertyValue(detail, "PriceOut")), new DbParam("vatIn", PropertyValue(detail, "VATIn")),
                new DbParam("vatOut", PropertyValue(detail, "VATOut")), new DbParam("discount", PropertyValue(detail, "Discount")),
                new DbParam("date", PropertyValue(operation, "Date")), new DbParam("lot", PropertyValue(detail, "Lot")),
                new DbParam("lotId", PropertyValue(detail, "LotId")), new DbParam("note", PropertyValue(detail, "Note")),
                new DbParam("reference", PropertyValue(operation, "ReferenceDocumentId")), new DbParam("user", PropertyValue(operation, "UserId")),
                new DbParam("timeStamp", PropertyValue(operation, "TimeStamp")));
            detail.GetType().GetProperty("Id").SetValue(detail, GetLastAutoId());
        }
        transaction.Complete();
    }

    /// <summary>The header of the other expenses of the document, or null; LoadDetails reads its lines.</summary>
    public T GetOtherExpenseByReferenceId<T>(long referenceId) =>
        ExecuteObject<T>(@"SELECT Acct AS Id, OperType AS OperationType, PartnerID AS PartnerId, ObjectID AS LocationId, UserID AS UserId,
  OperatorID AS LoggedUserId, Date, UserRealTime AS TimeStamp, SrcDocID AS ReferenceDocumentId FROM operations
  WHERE OperType = @type AND SrcDocID = @reference ORDER BY ID",
            new DbParam("type", OperationType.OtherExpenses), new DbParam("reference", referenceId));

    /// <summary>The records of the operation's change log (operationchanges) of one kind, in the order they were made.</summary>
    private List<T> GetOperationLog<T>(int kind, string columns, long operationId, OperationType operationType) =>
        ExecuteList<T>($@"SELECT {columns} FROM operationchanges c LEFT JOIN users u ON u.ID = c.UserID
  LEFT JOIN objects o ON o.ID = c.ObjectID LEFT JOIN goods g ON g.ID = c.GoodID
  WHERE c.Kind = @kind AND c.OperType % 1000 = @type AND c.Acct = @id ORDER BY c.ID",
            new DbParam("kind", kind), new DbParam("type", operationType), new DbParam("id", operationId));

    /// <summary>The operation's header each time it was logged: its location and who logged it when.</summary>
    public List<T> GetOperationChanges<T>(long operationId, OperationType operationType) =>
        GetOperationLog<T>(0, @"c.Acct AS OperationId, c.OperType AS OperationType, c.ObjectID AS OperationLocation2Id, o.Name AS OperationLocationName,
  c.CreatedAt AS OperationCreatedAt, c.UserRealTime AS OperationUserRealTime, u.Name AS OperationPropertyUserName", operationId, operationType);

    /// <summary>The operation's properties each time it was logged.</summary>
    public List<T> GetOperationPropertyChanges<T>(long operationId, OperationType operationType) =>
        GetOperationLog<T>(1, @"c.DetailID AS OperationPropertyOperationId, c.OperType AS OperationPropertyOperationType, c.PropertyKey AS OperationPropertyKey,
  c.IntValue AS OperationPropertyIntValue, c.StringValue AS OperationPropertyStringValue, c.DateValue AS OperationPropertyDateValue,
  c.CreatedAt AS OperationPropertyCreatedAt, c.UserRealTime AS OperationPropertyUserRealTime, u.Name AS OperationPropertyUserName", operationId, operationType);

    /// <summary>The operation's lines each time it was logged.</summary>
    public List<T> GetOperationDetailChanges<T>(long operationId, OperationType operationType) =>
        GetOperationLog<T>(2, @"c.DetailID AS OperationId, c.Acct AS OperationNumber, c.OperType AS OperationType, c.GoodID AS ItemId, g.Name AS ItemName,
  c.Qtty AS Quantity, c.PriceIn AS PriceIn, c.PriceOut AS PriceOut, c.Discount AS Discount, c.UserRealTime AS OperationUserRealTime,
  c.CreatedAt AS OperationCreatedAt, u.Name AS OperationDetailUserName", operationId, operationType);

    /// <summary>The operation's payments each time it was logged.</summary>
    public List<T> GetOperationPaymentChanges<T>(long operationId, OperationType operationType) =>
        GetOperationLog<T>(3, @"c.DetailID AS sfPayment, c.Acct AS sfOperationId, c.OperType AS sfOperType, c.Qtty AS sfAmount, c.Mode AS sfLevel,
  c.TypeID AS sfPaymentChangePaymentType, u.Name AS sfUserName, c.UserRealTime AS sfLogTime, c.CreatedAt AS sfModTime", operationId, operationType);

    /// <summary>The operation's invoices each time it was logged.</summary>
    public List<T> GetOperationDocumentChanges<T>(long operationId, OperationType operationType) =>
        GetOperationLog<T>(4, @"c.StringValue AS InvoiceNumber, c.Mode AS DocumentType, c.OperType AS OperationType, c.TypeID AS PaymentTypeId,
  c.DateValue AS TaxDate, c.Recipient AS Recipient, c.RecipientEGN AS RecipientEGN, c.Provider AS Provider, c.Reason AS Reason,
  c.Description AS Description, c.Location AS Location, u.Name AS UserName, c.UserRealTime AS UserRealTime, c.CreatedAt AS CreatedAt", operationId, operationType);
}
