/*
 * Plain data types for the results of a card terminal processor. ProcessingResult bundles a
 * Method, a TransactionStatus and a TransactionData record, and most of the record's fields are
 * strings. The enums give fixed numeric codes for currencies, display languages, transaction and
 * request outcomes, reference-number kinds, beep tones and receipt modes. None of these types has
 * any behaviour: their fields hold the language defaults until they are assigned.
 */
using System;

namespace Warehouse.Payments.Processors.MyPOS
{
    /// <summary>
    /// The three fields are public and start unset, so TranData starts null and Status starts as
    /// Success, the zero value of TransactionStatus.
    /// </summary>
    public class ProcessingResult
    {
        public Method Method;
        public TransactionStatus Status;
        public TransactionData TranData;
    }

    /// <summary>
    /// Amounts and codes are kept as text and are not parsed or checked here. TransactionDate
    /// starts as DateTime.MinValue and SignatureRequired as false. Currency starts as 0, which
    /// matches none of the Currencies members.
    /// </summary>
    public class TransactionData
    {
        public string Type;
        public string AuthCode;
        public string Approval;
        public DateTime TransactionDate;
        public string RRN;
        public string Amount;
        public string TipAmount;
        public Currencies Currency;
        public string TerminalID;
        public string MerchantID;
        public string MerchantName;
        public string MerchantAddressLine1;
        public string MerchantAddressLine2;
        public string PANMasked;
        public string PreauthCode;
        public string EmbossName;
        public string AID;
        public string AIDName;
        public string ApplicationPreferredName;
        public string Stan;
        public bool SignatureRequired;
        public string SoftwareVersion;
    }


    /// <summary>
    /// The values are the ISO 4217 numeric currency codes, so casting a member to int gives the
    /// standard code; for example, EUR gives 978.
    /// </summary>
    public enum Currencies
    {
        EUR = 978,
        BGN = 975,
        CHF = 756,
        GBP = 826,
        RON = 946,
        USD = 840,
        HRK = 191,
        JPY = 392,
        CZK = 203,
        DKK = 208,
        HUF = 348,
        ISK = 352,
        NOK = 578,
        SEK = 752,
        PLN = 985
    }

    /// <summary>
    /// Members are numbered consecutively from 0, so an unset Language is English.
    /// </summary>
    public enum Language
    {
        English = 0,
        Bulgarian = 1,
        Italian = 2,
        Croatian = 3,
        Spanish = 4,
        French = 5,
        German = 6,
        Romanian = 7,
        Greek = 8,
        Dutch = 9,
        Latvian = 10,
        Swedish = 11,
        Portuguese = 12,
        Icelandic = 13,
        Slovenian = 14,
        Hungarian = 15,
        Czech = 16,
        Lithuanian = 17,
        Polish = 18,
        Danish = 19,
        Norwegian = 20
    }

    /// <summary>
    /// The codes are sparse: 42 to 46 are skipped, SuccessWithInfo is 100 and Timeout is -1. A
    /// numeric range check therefore misses cases, so test named members instead.
    /// </summary>
    public enum TransactionStatus
    {
        Success = 0,
        Busy = 1,
        SyntaxError = 2,
        UnsupportedParam = 3,
        UnsupportedMethod = 4,
        NoCardFound = 5,
        UnsupportedCard = 6,
        CardChipError = 7,
        FallbackToMagstripe = 8,
        InvalidPin = 9,
        PinCountLimitExceeded = 10,
        PinCheckOnline = 11,
        InvalidDataFromHost = 12,
        UserCancel = 13,
        InternalError = 14,
        CommunicationError = 15,
        SSLError = 16,
        TransactionNotFound = 17,
        ReversalNotFound = 18,
        InvalidAmount = 19,
        LastTransactionIncomplete = 20,
        NoPrinterAvailable = 21,
        NoPaper = 22,
        IncorrectDataForPrint = 23,
        IncorrectLogoIndex = 24,
        ActivationRequired = 25,
        MandatoryUpdateRequired = 26,
        TerminalAlreadyActive = 27,
        ActivationUnsuccessful = 28,
        NoUpdateFound = 29,
        SoftwareUpdateUnsuccessful = 30,
        SoftwareUpdateWaitHost = 31,
        SoftwareUpdateDontWaitHost = 32,
        DeactivationUnsuccessful = 33,
        OptionalUpdateRequired = 34,
        WrongCode = 35,
        DeactivationNotFinished = 36,
        FingerprintNotFound = 37,
        UnsupportedProtocolVersion = 38,
        WrongPreauthCode = 39,
        PreauthCompleted = 40,
        RemotelyActivated = 41,
        IvalidPAN = 47,
        InvalidExpiryDate = 48,
        WrongPassword = 49,
        SuccessWithInfo = 100,
        Timeout = -1
    }

    /// <summary>
    /// Zero is Finished, so an unset RequestResult reads as finished, not as processing.
    /// </summary>
    public enum RequestResult
    {
        Finished = 0,
        Processing = 1,
        InvalidParams = 2,
        Busy = 3,
        NotInitialized = 4
    }

    /// <summary>
    /// None is zero, so it is the value of an unset field.
    /// </summary>
    public enum ReferenceNumberType
    {
        None = 0,
        ReferenceNumber = 1,
        InvoiceNumber = 2,
        ProductID = 3,
        ReservationNumber = 4
    }

    /// <summary>
    /// Members run from 1 to 7, so a default BeepTone (0) matches none of them.
    /// </summary>
    public enum BeepTone
    {
        Tone_1680_Hz = 1,
        Tone_1850_Hz = 2,
        Tone_2020_Hz = 3,
        Tone_2130_Hz = 4,
        Tone_2380_Hz = 5,
        Tone_2700_Hz = 6,
        Tone_2750_Hz = 7
    }

    public enum ReceiptMode
    {
        /// <summary>
        /// NotConfugred is -1, but the zero default is Automatic, so an unset field reads as
        /// Automatic, not NotConfugred.
        /// </summary>
        NotConfugred = -1,
        Automatic = 0,
        AfterConfirmation = 1,
        MerchantOnly = 2,
        NoReceipt = 3
    }
}
