/*
 * Drives a card payment terminal through an HTTP middleware. Each sale, void or end-of-day follows
 * the same pattern: a login, a command, polling the middleware's message queue for the matching
 * answer, then a logout. ProcessPayment and PaymentCommitted decide whether a payment needs the
 * terminal at all. ProcessCommitment charges it under a UI prompt and stores the terminal's
 * authorisation and operation ids in TransactionNumber behind a "SOGEC;" prefix, which
 * PaymentDeleting later reads to void the charge. Every request is built by CreateSogecRequest
 * from the endpoint URL and the userToken field, so MandatorySpainSetupChecks must run before
 * Login refreshes nothing stale. Receipt text that arrives while waiting is split by
 * PollPrintReceipts and handed to the subclass's ApplyTransactionLines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Newtonsoft.Json;

using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Presentation;

internal abstract partial class TerminalPaymentProcessor : ReceiptPrinterBase
{
    #region Private Fields

    /// <summary>
    /// Communication key sent in the Authorization header of every request. It is shared by all
    /// operations of this instance and reloaded by MandatorySpainSetupChecks at the start of each
    /// sale, void and settlement. It is null when no key is configured, and then sales and voids
    /// stop with a warning.
    /// </summary>
    private string userToken;

    #endregion

    #region Construction

    protected TerminalPaymentProcessor ( )
    {

    }

    #endregion

    #region Properties

    /// <summary>
    /// These overrides tell the configuration screen which settings to ask for: payment types,
    /// endpoint URL, terminal id, an optional key and the receipt mode, which defaults to no
    /// receipt.
    /// </summary>
    public override Boolean IsSelectable
    {
        get { return true; }
    }

    public override Boolean UsesPaymentType
    {
        get { return true; }
    }

    public override Boolean UsesEndpointUrl
    {
        get { return true; }
    }

    public override String EndpointUrlLabel
    {
        get { return "URL ethysCARD (ej. http://192.168.1.15:5250/)"; }
    }

    /// <summary>
    /// Returns null when there are no connection parameters or no URL entry, which
    /// MandatorySpainSetupChecks turns into an exception.
    /// </summary>
    public String GetEndpointUrl ( )
    {
        Object v;
        if ( connectParams != null && connectParams.TryGetValue ( PaymentProcessorParameters.EndpointUrl, out v ) ) return ( String ) v;
        else return null;
    }

    public override String DefaultEndpointUrl
    {
        get { return "http://192.168.1.15:5250/"; }
    }

    public override Boolean UsesTerminalId
    {
        get { return true; }
    }

    public override String TerminalIdLabel
    {
        get { return "ID Terminal (ej. 1, 2, 3, ...)"; }
    }

    public override Boolean UsesCommunicationKey
    {
        get { return true; }
    }

    public override String CommunicationKeyLabel
    {
        get { return "Clave de autorización"; }
    }

    public override Boolean CommunicationKeyIsMandatory
    {
        get { return false; }
    }

    public override Boolean UsesPrintReceiptTypes
    {
        get { return true; }
    }

    public override PaymentProcessorPrintReceipts DefaultPrintReceiptType
    {
        get { return PaymentProcessorPrintReceipts.NoPrintReceipt; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Receives the customer and store receipt lines parsed by PollPrintReceipts. The payment is
    /// null when the lines come from a settlement.
    /// </summary>
    protected abstract void ApplyTransactionLines ( Payment payment, String[] customerLines, String[] storeLines );

    public override PaymentProcessorResult ProcessPayment ( Payment payment )
    {
        // Only new payments (Id zero or below) with a non-zero quantity that this processor
        // handles go further; anything else passes untouched. The terminal is never driven here.
        // It is driven from PaymentCommitted, which needs a saved payment, so Asynchronous only
        // marks that the work is still pending.
        if ( !this.IsCompatibleWithPayment ( payment ) || payment.Id > 0 || Number.IsZero ( payment.Quantity ) ) return PaymentProcessorResult.Successful;

        // Payments with a sign of zero or below pass unless they are Change operations, and
        // CheckLicense returning true also lets the payment pass without the terminal.
        if ( payment.Sign <= 0 && payment.OperationType != OperationType.Change ) return PaymentProcessorResult.Successful;
        else if ( this.CheckLicense ( ) )                                         return PaymentProcessorResult.Successful;
        else                                                                      return PaymentProcessorResult.Asynchronous;
    }

    public override PaymentProcessorResult PaymentCommitted ( Payment payment )
    {
        // The order of the checks matters: license, then compatibility and a saved Id, then the
        // charge case, then the void case. The void case is a payment already charged (a "SOGEC;"
        // number) whose quantity was set to zero from a non-zero original, and it is routed to
        // PaymentDeleting.
        if ( this.CheckLicense ( ) )                                             return PaymentProcessorResult.Successful;
        else if ( !this.IsCompatibleWithPayment ( payment ) || payment.Id <= 0 ) return PaymentProcessorResult.Successful;
        else if ( String.IsNullOrWhiteSpace ( payment.TransactionNumber ) &&
                  payment.OperationType == OperationType.Retrieval )
        {
            // A Retrieval payment with no transaction number has not been charged yet, so it is
            // reloaded by Id and the stored copy is charged. If the row is gone the commit is
            // Cancelled.
            Payment savedEntity = Payment.GetById ( payment.Id );
            if ( savedEntity == null ) return PaymentProcessorResult.Cancelled;
            else                       return this.ProcessCommitment ( savedEntity );
        }
        else if ( payment.TransactionNumber != null && payment.TransactionNumber.StartsWith ( "SOGEC;" ) && Number.IsZero ( payment.Quantity ) &&
                 !Number.IsZero ( payment.OriginalQuantity ) ) return this.PaymentDeleting ( payment );
        else return PaymentProcessorResult.Successful;
    }

    private Boolean IsCompatibleWithPayment ( Payment payment )
    {
        if ( payment == null || payment.Mode != PaymentMode.Electronic ) return false;

        // The compatible type ids are read from the connection parameters. A non-empty list is
        // matched against the payment's type id. With an empty list, any payment whose type is
        // based on card payment is accepted. Non-electronic payments are always rejected.
        Int64[] compatibleTypeIds = ( Int64[] ) connectParams [ PaymentProcessorParameters.CompatiblePaymentTypes ];
        if ( compatibleTypeIds.Length > 0 ) return compatibleTypeIds.Contains ( payment.TypeId );
        else                                return payment.Type.BaseType == BasePaymentType.CardPayment;
    }

    private PaymentProcessorResult ProcessCommitment ( Payment payment )
    {
        // The whole charge runs inside the prompt's callback. Each early return still passes
        // through the finally block, so any stop before the last step counts as a failure. In that
        // case the session is logged out, the transaction number is cleared and saved, and
        // callback(false) is reported.
        return PaymentUIController.Controller.ShowPromptAndWait ( payment, ( mre, callback ) =>
        {
            Boolean success = false;

            try
            {
                // Throws when the URL is missing; the catch below logs it and the charge fails.
                this.MandatorySpainSetupChecks ( );

                if ( String.IsNullOrWhiteSpace ( this.userToken ) )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "The user is not configured correctly", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // The login is checked only by its "200" result code. A null result from a failed
                // HTTP call fails the same way.
                ResultInfo loginResponse = this.Login ( payment, ResourceStrings.GetLocalizedString ( 1533592685 ) );
                if ( loginResponse?.ResultCode != "200" )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "Could not establish connection with ethysCARD device", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // Waits up to 120 seconds of silence for either a properties envelope or a
                // configuration envelope whose terminal id is all zeros. The all-zero id is
                // treated as "terminal not reachable". Configuration envelopes with any other id
                // are ignored and the wait continues.
                EventEnvelope connectResponse = this.WaitForResponse ( p =>
                {
                    ConfigurationEnvelope configuration = p as ConfigurationEnvelope;
                    if ( configuration != null && configuration.Properties.TerminalId == "00000000" ) return true;
                    return p is PropertiesEnvelope;
                }, 120 );
                if ( ( connectResponse as ConfigurationEnvelope )?.Properties.TerminalId == "00000000" )
                {
                    this.CancelSequence ( );
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "It was not possible to connect with the payment terminal. Please verify the connection status on the payment terminal", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // A properties envelope must also report Connected; if it does not, or none came,
                // the pending operation is cancelled before the session is left.
                PropertiesEnvelope connectionResponse = connectResponse as PropertiesEnvelope;
                if ( connectionResponse == null || !connectionResponse.Properties.Connected )
                {
                    ErrorHandling.LogError ( "Communication with payment terminal could not be confirmed: " + ( connectionResponse == null ? "no response at all" : JsonConvert.SerializeObject ( connectionResponse ) ), ErrorSeverity.Error );
                    this.CancelSequence ( );
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "It was not possible to establish a connection with the payment terminal. Please verify the connection status on the payment terminal", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // The variable is reused for the result of posting the charge.
                loginResponse = this.SendPayment ( payment );
                if ( loginResponse?.ResultCode != "200" )
                {
                    ErrorHandling.LogError ( "Could not reestablish communication with payment terminal: " + ( loginResponse == null ? "no response at all" : JsonConvert.SerializeObject ( loginResponse ) ), ErrorSeverity.Error );
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "It was not possible to establish a connection with the payment terminal. Please verify the connection status on the payment terminal", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // Waits for the final transaction envelope. Receipt-text messages that arrive
                // first are printed through PollPrintReceipts and the wait keeps going. Because
                // the deadline restarts on each recognised message, 100 seconds is the longest
                // silence allowed, not the total time.
                PropertiesEnvelope4 paymentResponse = this.WaitForResponse ( p =>
                {
                    if ( p is PropertiesEnvelope4 ) return true;

                    PropertiesContainer container = p as PropertiesContainer;
                    if ( container != null ) this.PollPrintReceipts ( payment, container );
                    return false;
                }, 100 ) as PropertiesEnvelope4;
                // The answer is logged before it is checked, so declined and missing answers are
                // on record too.
                this.RegisterPaymentResult ( payment, paymentResponse );
                // Success needs both a "200" result and the transaction status "ACCP"; anything
                // else is a failure.
                if ( paymentResponse?.Result?.ResultCode != "200" ||
                     paymentResponse.Properties?.TransactionStatus != "ACCP" )
                {
                    ErrorHandling.LogError ( "The payment was not confirmed by payment terminal: " + ( paymentResponse == null ? "no response at all" : JsonConvert.SerializeObject ( paymentResponse ) ), ErrorSeverity.Error );
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "It was not possible to establish a connection with the payment terminal. Please verify the connection status on the payment terminal", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                this.LogoutSequence ( );
                // Stored as "SOGEC;" + authorisation id + ";" + operation id, for example
                // "SOGEC;A1B2;77". PaymentDeleting parses this, and PaymentCommitted's void branch
                // recognises it by the prefix.
                payment.TransactionNumber = "SOGEC;" + paymentResponse.Properties.AuthorisationId + ";" + paymentResponse.Properties.OperationId;
                payment.CommitChanges ( );
                success = true;
                return;
            }
            catch ( Exception exc )
            {
                ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );
            }
            finally
            {
                // On failure a stale transaction number is removed so the payment does not look
                // charged.
                if ( !success )
                {
                    this.LogoutSequence ( );
                    payment.TransactionNumber = null;
                    payment.CommitChanges ( );
                }

                BusinessDomain.FeedbackProvider.TrackEvent ( "Payment", "Sogec payment", success ? "successful" : "not successful" );
                callback ( success );
            }
        }, false, false, BasePaymentType.CardPayment, 0 );
    }

    /// <summary>
    /// Only electronic payments whose transaction number carries the "SOGEC;" prefix are voided on
    /// the terminal; all others are deleted without it.
    /// </summary>
    public override PaymentProcessorResult PaymentDeleting ( Payment payment )
    {
        Payment tmpPayment = payment;
        if ( tmpPayment == null || tmpPayment.Mode != PaymentMode.Electronic || tmpPayment.TransactionNumber == null ||
            !tmpPayment.TransactionNumber.StartsWith ( "SOGEC;" ) ) return PaymentProcessorResult.Successful;

        return PaymentUIController.Controller.ShowPromptAndWait ( tmpPayment, ( mre, callback ) =>
        {
            Boolean success = false;

            try
            {
                ResultInfo anulationResponse;
                // Strips the six-character "SOGEC;" prefix and splits the rest. For
                // "SOGEC;A1B2;77" this gives ["A1B2", "77"], and index 1, the operation id, is
                // what gets voided. A number without a second part makes that index throw, which
                // the catch logs as a failed void.
                String[] opData = tmpPayment.TransactionNumber.Substring ( 6 ).Split ( ';' );

                this.MandatorySpainSetupChecks ( );

                if ( String.IsNullOrWhiteSpace ( this.userToken ) )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "The user is not configured correctly", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                anulationResponse = this.Login ( tmpPayment, ResourceStrings.GetLocalizedString ( 1533602666 ) );
                if ( anulationResponse?.ResultCode != "200" )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "Could not establish connection with ethysCARD device", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                // Here a failed result can carry the middleware's own message, which is shown
                // instead of the generic refusal text.
                anulationResponse = this.VoidTransaction ( opData [ 1 ] );
                if ( anulationResponse?.ResultCode != "200" )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => anulationResponse?.ResultMessage ?? Translator.GetString ( "The anulation of the payment has been refused by the payment terminal" ), ErrorSeverity.Warning );
                    return;
                }

                // The void gets 35 seconds of silence to confirm, with receipt text printed while
                // waiting. Success again needs "200" and "ACCP".
                PropertiesEnvelope4 cancelResponse = this.WaitForResponse ( p =>
                {
                    if ( p is PropertiesEnvelope4 ) return true;

                    PropertiesContainer container = p as PropertiesContainer;
                    if ( container != null ) this.PollPrintReceipts ( tmpPayment, container );
                    return false;
                }, 35 ) as PropertiesEnvelope4;
                if ( cancelResponse?.Result?.ResultCode != "200" || cancelResponse.Properties?.TransactionStatus != "ACCP" )
                {
                    PaymentUIController.Controller.ShowWarningMessage ( () => Translator.GetString ( "The cancelation of the payment has not been confirmed by the payment terminal", ResourceStrings.GetLocalizedString ( 1533569922 ) ), ErrorSeverity.Warning );
                    return;
                }

                this.LogoutSequence ( );
                success = true;
                return;
            }
            catch ( Exception exc )
            {
                ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );
            }
            finally
            {
                // Unlike a failed charge, a failed void leaves the transaction number as it was,
                // so the payment can still be recognised and voided later.
                if ( !success ) this.LogoutSequence ( );

                BusinessDomain.FeedbackProvider.TrackEvent ( "Payment", "Sogec payment", success ? "reiumbersement confirmed" : "could not delete" );
                callback ( success );
            }
        }, true, false, BasePaymentType.CardPayment, 0 );
    }

    /// <summary>
    /// Runs a settlement on a background thread and blocks the caller until it ends. The loop below
    /// waits one millisecond at a time and pumps UI events in between, so the screen stays
    /// responsive.
    /// </summary>
    public void WaitForBackgroundWork ( )
    {
        BlockingTaskState state = new BlockingTaskState ( );
        state.Processor = this;
        state.Completed = new ManualResetEvent ( false );
        DataHelper.FireAndForget ( state.Run );
        while ( !state.Completed.WaitOne ( 1 ) )
            ComponentHelper.ProcessUIEvents ( );
    }

    /// <summary>
    /// Works the same way as WaitForBackgroundWork through BackgroundWaitState, whose Run and
    /// HandleMessage do the same thing as BlockingTaskState's.
    /// </summary>
    public void WaitForBackgroundJob ( )
    {
        BackgroundWaitState state = new BackgroundWaitState ( );
        state.Processor = this;
        state.Completed = new ManualResetEvent ( false );
        DataHelper.FireAndForget ( state.Run );
        while ( !state.Completed.WaitOne ( 1 ) )
            ComponentHelper.ProcessUIEvents ( );
    }

    private void PollPrintReceipts ( Payment payment, PropertiesContainer container )
    {
        // Splitting on both '\n' and '\r' turns each "\r\n" into an empty entry, so blank lines
        // end up in the receipt lists.
        String [] printLines = container.Properties.Data.Split ( new Char[] { '\n', '\r' } );
        List <String> customerLines, storeLines;
        Boolean isStoreSection = false;

        customerLines = new List <String> ( );
        storeLines = new List <String> ( );

        foreach ( String line in printLines )
        {
            // A store-section start marker discards earlier store lines, and an end marker
            // discards the customer lines collected so far. So for "A / ##Start Store## / S /
            // ##End Store## / B" the customer gets [B] and the store gets [S].
            if      ( line.StartsWith ( "##Start Store##" ) ) { isStoreSection = true;  storeLines.Clear ( );    }
            else if ( line.StartsWith ( "##End Store##" ) )   { isStoreSection = false; customerLines.Clear ( ); }
            else if ( isStoreSection )                         storeLines.Add ( line );
            else                                               customerLines.Add ( line );
        }

        // The subclass is only called when at least one line was collected.
        if ( customerLines.Count > 0 || storeLines.Count > 0 )
            this.ApplyTransactionLines ( payment, customerLines.ToArray ( ), storeLines.ToArray ( ) );
    }

    /// <summary>
    /// The settings the middleware needs before any call: the authorisation key is the user's token
    /// (sent as Basic authorisation), and the middleware's URL must be set.
    /// </summary>
    private void MandatorySpainSetupChecks ( )
    {
        // Reloaded on every call so a changed key takes effect without rebuilding the processor. A
        // missing key leaves the token null.
        this.userToken = this.connectParams.TryGetValue ( PaymentProcessorParameters.CommunicationKey, out Object key ) ? ( String ) key : null;
        if ( String.IsNullOrWhiteSpace ( this.GetEndpointUrl ( ) ) )
            throw new InvalidOperationException ( Translator.GetString ( "The URL of ethysCARD is not set" ) );
    }

    /// <summary>Opens the terminal for an operation (a sale or a void) and for this processor's terminal.</summary>
    private ResultInfo Login ( Payment payment, String operation )
    {
        // The operation text becomes the command header, sent to the Login endpoint, and
        // documentNr ties the session to the payment. For a settlement the payment is null and
        // documentNr is empty.
        return this.SendCommand ( "Login", operation, new Dictionary <String, Object> { { "terminalId", this.connectParams [ PaymentProcessorParameters.TerminalId ] }, { "documentNr", PrintBreak ( payment ) } } );
    }

    /// <summary>Asks the terminal to charge the payment, in minor units of the default currency.</summary>
    private ResultInfo SendPayment ( Payment payment )
    {
        Currency currency = Currency.Default;
        // The amount is the quantity times 10 to the power of the currency's minor-unit digits,
        // rounded and cast to Int32. In floating point 19.99 × 100 can come out just under 1999,
        // so rounding gives 1999 where a plain cast could give 1998.
        return this.SogecPost <ResultInfo> ( "DataPhone/Payment", new PaymentOperationRequest
        {
            OperationId = payment.OperationId.ToString ( CultureInfo.InvariantCulture ),
            Amount = ( Int32 ) Math.Round ( payment.Quantity * Math.Pow ( 10, currency.MinorUnitDigits ) ),
            CurrencyCode = currency.Code,
            DocumentNumber = PrintBreak ( payment )
        } );
    }

    /// <summary>Asks the terminal to void the operation it gave a charged payment.</summary>
    private ResultInfo VoidTransaction ( String operationId )
    {
        return this.SogecPost <ResultInfo> ( "DataPhone/Void", new PaymentOperationRequest { OperationId = operationId } );
    }

    /// <summary>Notes the terminal's answer to a charge (none when it gave none) in the log.</summary>
    private void RegisterPaymentResult ( Payment payment, PropertiesEnvelope4 response )
    {
        ErrorHandling.LogError ( "ethysCARD payment " + PrintBreak ( payment ) + ": " + ( response == null ? "no response" : JsonConvert.SerializeObject ( response ) ), ErrorSeverity.Information );
    }

    private void CancelSequence ( )
    {
        // The answer to the command is not checked. The one-second wait only drains queued
        // messages so they do not reach the next operation's wait.
        this.SendCommand ( "Cancel", null, null );
        this.WaitForResponse ( );
    }

    private void LogoutSequence ( )
    {
        // Like CancelSequence, the logout result is ignored and pending messages are drained for
        // about a second.
        this.SendCommand ( "Logout", null, null );
        this.WaitForResponse ( );
    }

    /// <summary>Prints receipt lines on the terminal's own printer.</summary>
    protected void PrintTransaction ( Payment payment, String[] lines )
    {
        // Lines are joined with '\n' into one text block and tagged with the same document number
        // used at login.
        this.SendCommand ( "Print", null, new Dictionary <String, Object> { { "text", String.Join ( "\n", lines ) }, { "documentNr", PrintBreak ( payment ) } } );
    }

    /// <summary>
    /// The end of day on the terminal: it is opened for the settlement, which it closes and answers
    /// with its totals receipt (printed when it comes), and then left.
    /// </summary>
    private void Settle ( Func <EventEnvelope, Boolean> filter )
    {
        try
        {
            this.MandatorySpainSetupChecks ( );
            // The settlement command is only sent after a "200" login, and the totals are only
            // awaited after a "200" settlement answer. The finally block logs out even when the
            // login failed.
            if ( this.Login ( null, "Settlement" )?.ResultCode == "200" && this.SendCommand ( "Settlement", null, null )?.ResultCode == "200" )
                this.WaitForResponse ( filter, 35 );
        }
        catch ( Exception exc )
        {
            ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );
        }
        finally
        {
            this.LogoutSequence ( );
        }
    }

    private ResultInfo SendCommand ( String apiMethod, String command, Dictionary <String, Object> parameters )
    {
        // Posts to "DataPhone/" + apiMethod. When no command is given, the header repeats the
        // endpoint name, for example "Logout" for both.
        return this.SogecPost <ResultInfo> ( "DataPhone/" + apiMethod, new RequestEnvelope { Header = new CommandRequest { Command = command ?? apiMethod }, Params = parameters } );
    }

    private static String PrintBreak ( Payment payment )
    {
        // Operation id followed by month and day, such as "1234" and 5 March giving "123403/05".
        // In a custom format "/" is the current culture's date separator, so the text can differ
        // between cultures.
        if ( payment == null ) return String.Empty;
        else                   return payment.OperationId.ToString ( CultureInfo.InvariantCulture ) + payment.TimeStamp.ToString ( "MM/dd" );
    }

    private void WaitForResponse ( )
    {
        this.WaitForResponse ( null, 1 );
    }

    private EventEnvelope WaitForResponse ( Func <EventEnvelope, Boolean> test, Int32 seconds )
    {
        // The deadline restarts whenever a recognised message arrives, so "seconds" limits silence
        // rather than total time. With 35 seconds, a message at second 30 pushes the end to second
        // 65.
        DateTime until = DateTime.Now.AddSeconds ( seconds );
        while ( DateTime.Now < until )
        {
            String responseText = this.AccessApi ( "DataPhone/GetMessage", null );
            // Blank replies and replies without the marker are skipped without restarting the
            // deadline or calling the test. Polling continues straight away, paced only by the
            // HTTP round trip.
            if ( String.IsNullOrWhiteSpace ( responseText ) ) continue;

            // The lookbehind requires a fixed block of four marker lines, each ending in CRLF. The
            // group captures the text on the line after that block, and "." stops at the next line
            // break.
            Match match = Regex.Match ( responseText, "(?<=\\<//Response\\>\r\n\\<//retMessage\\>\r\n\\<//Response\\>\r\n\\<//retMessage\\>\r\n)(?<jsonMessage>.*)" );
            if ( !match.Success ) continue;

            EventEnvelope responseData;
            String jsonMessage = match.Groups [ "jsonMessage" ].Value;
            // The captured text selects the envelope type by comparing it with localised resource
            // strings, but the whole reply is what gets deserialised. An unknown type gives null,
            // which is still passed to the test, so tests must accept null.
            if      ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603107 ) ) responseData = JsonConvert.DeserializeObject <PropertiesContainer2> ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603122 ) ) responseData = JsonConvert.DeserializeObject <PropertyContainer>    ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603073 ) ) responseData = JsonConvert.DeserializeObject <ConfigurationRequest> ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603088 ) ) responseData = JsonConvert.DeserializeObject <ProcessorPayload>     ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603572 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEnvelope2>  ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603544 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEvent>      ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603516 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEnvelope4>  ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603470 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEnvelope>   ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603459 ) ) responseData = JsonConvert.DeserializeObject <PaymentPropertiesDto> ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603438 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEnvelope5>  ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603446 ) ) responseData = JsonConvert.DeserializeObject <ConnectionEnvelope>   ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603394 ) ) responseData = JsonConvert.DeserializeObject <PropertiesContainer>  ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603408 ) ) responseData = JsonConvert.DeserializeObject <ConfigurationEnvelope> ( responseText );
            else if ( jsonMessage == ResourceStrings.GetLocalizedString ( 1533603364 ) ) responseData = JsonConvert.DeserializeObject <PropertiesEnvelope3>  ( responseText );
            else                                                                          responseData = null;

            // With no test (the drain used by CancelSequence and LogoutSequence) the method never
            // returns early and always ends with null.
            if ( test != null && test ( responseData ) ) return responseData;

            if ( responseData != null ) until = DateTime.Now.AddSeconds ( seconds );
        }

        return null;
    }

    private T SogecPost <T> ( String apiMethod, Object objectToSend )
    {
        HttpWebRequest request = this.CreateSogecRequest ( apiMethod );
        request.Method = "POST";
        // Both timeouts are 100 000 ms, so a stalled middleware can block a call for up to 100
        // seconds.
        request.Timeout = 100000;
        request.ReadWriteTimeout = 100000;

        try
        {
            String json = JsonConvert.SerializeObject ( objectToSend );
            Byte [] data = Encoding.UTF8.GetBytes ( json );
            using ( Stream stream = request.GetRequestStream ( ) )
            {
                stream.Write ( data, 0, data.Length );
                stream.Close ( );
            }

            using ( WebResponse response = request.GetResponse ( ) )
            using ( Stream stream = response.GetResponseStream ( ) )
            using ( StreamReader reader = new StreamReader ( stream ) )
            {
                String responseText = reader.ReadToEnd ( );
                // An empty body returns default(T), null for the result classes used here. Callers
                // read that as failure through their "?.ResultCode" checks.
                if ( String.IsNullOrWhiteSpace ( responseText ) ) return default ( T );

                return JsonConvert.DeserializeObject <T> ( responseText );
            }
        }
        catch ( WebException exc )
        {
            ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );
            // The error response body, when there is one, is logged as well as the exception.
            if ( exc.Response != null )
            using ( WebResponse response = exc.Response )
            using ( Stream stream = response.GetResponseStream ( ) )
            using ( StreamReader reader = new StreamReader ( stream ) )
                ErrorHandling.LogError ( reader.ReadToEnd ( ), ErrorSeverity.Error );

            // Every failure path returns default(T) instead of throwing, so callers only see a
            // missing result.
            return default ( T );
        }
        catch ( Exception exc )
        {
            ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );

            return default ( T );
        }
    }

    private String AccessApi ( String apiMethod, Object objectToSend )
    {
        HttpWebRequest request = this.CreateSogecRequest ( apiMethod );
        request.Method = "GET";

        try
        {
            // The only caller here passes null, so polling requests are sent without a body.
            if ( objectToSend != null )
            {
                String json = JsonConvert.SerializeObject ( objectToSend );
                Byte [] data = Encoding.UTF8.GetBytes ( json );
                using ( Stream stream = request.GetRequestStream ( ) )
                {
                    stream.Write ( data, 0, data.Length );
                    stream.Close ( );
                }
            }
            // Returns the raw text without parsing, because WaitForResponse has to locate the JSON
            // part itself.
            using ( WebResponse response = request.GetResponse ( ) )
            using ( Stream stream = response.GetResponseStream ( ) )
            using ( StreamReader reader = new StreamReader ( stream ) )
                return reader.ReadToEnd ( );
        }
        catch ( WebException exc )
        {
            ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );
            if ( exc.Response != null )
                using ( WebResponse response = exc.Response )
                using ( Stream stream = response.GetResponseStream ( ) )
                using ( StreamReader reader = new StreamReader ( stream ) )
                    ErrorHandling.LogError ( reader.ReadToEnd ( ), ErrorSeverity.Error );

            return null;
        }
        catch ( Exception exc )
        {
            ErrorHandling.LogException ( exc, null, ErrorSeverity.Error );

            return null;
        }
    }

    private HttpWebRequest CreateSogecRequest ( String method )
    {
        // The URL is normalised so users can enter it with or without a scheme, trailing slash or
        // port.
        String url = ( String ) connectParams [ PaymentProcessorParameters.EndpointUrl ];

        url = url.TrimEnd ( '/' );

        String scheme = "http://";
        if ( url.StartsWith ( "https://" ) ) { scheme = "https://"; url = url.Substring ( 8 ); }
        else if ( url.StartsWith ( "http://"  ) ) url = url.Substring ( 7 );

        if ( !url.Contains ( ":" ) ) url += ":5250";

        HttpWebRequest request = ( HttpWebRequest ) WebRequest.Create ( new Uri ( scheme + url + "/" + method ) );
        request.ContentType = "application/json";
        // The token is sent as it is stored, with no encoding applied here; when it is null the
        // header is just "Basic ".
        request.Headers [ "Authorization" ] = "Basic " + this.userToken;
        return request;
    }

    #endregion

    #region Nested Types

    private sealed partial class BlockingTaskState
    {
        /// <summary>
        /// Set by the creator before Run; Completed is the event the caller's UI loop waits on.
        /// </summary>
        public TerminalPaymentProcessor Processor;
        public ManualResetEvent Completed;
        public Func <EventEnvelope, Boolean> Filter;

        public BlockingTaskState ( )
        {

        }

        /// <summary>
        /// Settle is given HandleMessage as its filter. Completed is set in finally so the waiting
        /// loop ends whatever happens in Settle.
        /// </summary>
        internal void Run ( )
        {
            this.Filter = this.HandleMessage;
            try { this.Processor.Settle ( this.Filter ); }
            finally { this.Completed.Set ( ); }
        }

        /// <summary>
        /// The first receipt-text message is printed with no payment and ends the settlement wait.
        /// Any other message type keeps it waiting.
        /// </summary>
        internal Boolean HandleMessage ( EventEnvelope message )
        {
            PropertiesContainer container = message as PropertiesContainer;
            if ( container != null )
            {
                this.Processor.PollPrintReceipts ( null, container );
                return true;
            }

            return false;
        }
    }

    private sealed partial class BackgroundWaitState
    {
        public TerminalPaymentProcessor Processor;
        public ManualResetEvent Completed;
        public Func <EventEnvelope, Boolean> Filter;

        public BackgroundWaitState ( )
        {

        }

        internal void Run ( )
        {
            this.Filter = this.HandleMessage;
            try { this.Processor.Settle ( this.Filter ); }
            finally { this.Completed.Set ( ); }
        }

        internal Boolean HandleMessage ( EventEnvelope message )
        {
            PropertiesContainer container = message as PropertiesContainer;
            if ( container != null )
            {
                this.Processor.PollPrintReceipts ( null, container );
                return true;
            }

            return false;
        }
    }

    #endregion
}

/// <summary>
/// Holds a username and password that serialise to JSON as "username" and "password".
/// </summary>
internal sealed class ServiceCredentials
{
    #region Construction

    public ServiceCredentials ( )
    {

    }

    #endregion

    #region Properties

    [JsonProperty ( "username" )]
    public String Username { get; set; }

    [JsonProperty ( "password" )]
    public String Password { get; set; }

    #endregion
}
