/*
 * Defines the numeric result codes returned by a fiscal device and the small contracts used to
 * talk to it: reading nullable error and status codes, stepping through records and releasing
 * them, and running a device session. A session wraps a connector type that must have a
 * parameterless constructor. Through that session, callers connect with parameters, disconnect,
 * feed paper and print a form.
 */
using Warehouse.Business.Devices;
using Warehouse.Component.Documenting;

internal enum FiscalResponseCode
{
    /// <summary>
    /// At -1, this value sits outside every range the device uses, so it cannot collide with a real
    /// response.
    /// </summary>
    UnknownResponseCode = -1,
    IncorrectPassword = 101,
    IncorrectSession = 102,
    IncorrectRequestHeader = 103,
    IncorrectSequenceNumber = 104,
    IncorrectJson = 105,
    IncorrectPin = 111,
    NoSuchOperator = 112,
    OperatorNotActive = 113,
    ERROR_NO_USER = 121,
    LastReceiptNotPresent = 141,
    LastReceiptAnotherOperator = 142,
    PrinterError = 143,
    PrinterInitError = 144,
    PrinterNoPaper = 145,
    InvalidDept = 151,
    InsufficientPayment = 152,
    ReceiptTotalOverflow = 153,
    ReceiptTotalNegative = 154,
    PrinterSyncRequired = 155,
    InvalidItemsCount = 156,
    IncorrectReturnNumber = 157,
    ReceiptAlreadyReturned = 158,
    InvalidPriceOrQuantity = 159,
    InvalidDiscount = 160,
    ItemCodeEmpty = 161,
    ItemNameEmpty = 162,
    ItemMeasurementUnitEmpty = 163,
    /// <summary>
    /// Codes below 200 are device-specific failures grouped by area; 200 and the 4xx and 5xx values
    /// reuse HTTP-style numbers.
    /// </summary>
    OK = 200,
    BadRequest = 400,
    WrongProtocolVersion = 402,
    UnauthorizedConnection = 403,
    BadOperationCode = 404,
    InternalError = 500
}

internal interface IStatusProvider
{
    IStatusCodes GetStatus();
}

internal interface IStatusCodes
{
    /// <summary>
    /// Both codes are nullable, so callers must handle an absent value before comparing against
    /// FiscalResponseCode.
    /// </summary>
    int? ErrorCode();

    int? StatusCode();
}

/// <summary>
/// The last argument is passed by ref, so one transform call can update state that the next call
/// sees.
/// </summary>
internal delegate T5 ArgumentTransform<T0, T1, T2, T3, T4, T5>(T0 first, T1 second, T2 third, T3 fourth, ref T4 state);

internal interface IRecordEnumerator<T0> : IIterator, IReleasable
{
    /// <summary>
    /// The "new" keyword hides the untyped IIterator.Current, so implementers must supply both the
    /// typed and object-returning versions.
    /// </summary>
    new T0 Current();
}

internal interface IIterator
{
    object Current();

    bool MoveNext();

    void Reset();
}

internal interface IReleasable
{
    void Release();
}

internal interface IDeviceSession<out T0> : IStatusCodes where T0 : DeviceConnector, new()
{
    T0 Connector { get; }

    ErrorState LastErrorState { get; }

    void Connect(ConnectParametersCollection par);

    void Disconnect();

    void PaperFeed();

    void PrintDocument(Form form);
}
