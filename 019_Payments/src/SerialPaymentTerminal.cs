/*
 * Base for payment processors that talk to a terminal over a serial port. ExecuteRequest is the
 * entry point for subclasses: it numbers the request, opens the port on demand through
 * EnsureConnected and sends a handshake once per session. It then passes the frame to
 * SendAndReceive, which resends, answers hold frames and waits for the matching reply. The
 * connector and the handshake flag persist across calls: a format-error reply clears the flag, and
 * a connection failure disconnects. ShowResponseError turns a reply status into a warning for the
 * user.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Presentation;

internal abstract class SerialPaymentTerminal : LicensedProcessorBase
{
    /// <summary>
    /// One connector per processor instance; it is opened on demand and stays open between requests
    /// until Disconnect.
    /// </summary>
    private readonly SerialDeviceConnector _connector = new SerialDeviceConnector();
    /// <summary>
    /// Passed by reference to every DeviceMessage.Send call, so that code can read and update the
    /// counter across requests; it is separate from the frame numbers NextMessageNumber supplies.
    /// </summary>
    private int _msgNum = 1;
    /// <summary>
    /// Set once the terminal has answered a handshake; ExecuteRequest clears it after a
    /// message-format-error reply to force a fresh handshake.
    /// </summary>
    private bool _handshakeDone;

    /// <summary>
    /// Called once for each outgoing request, handshake and hold reply, so a single ExecuteRequest
    /// may use up several numbers.
    /// </summary>
    protected abstract int NextMessageNumber();

    protected SerialPaymentTerminal() : base() { }

    public override bool IsSelectable => true;

    public override bool UsesPaymentType => true;

    public override bool UsesSerialPort => true;

    public override bool UsesLocationId => true;

    public override string LocationIdLabel => ResourceStrings.GetLocalizedString(1533560579);

    /// <summary>
    /// Opens the port only when it is not already connected, using the configured port name and
    /// fixed settings: 2400 baud, 8 data bits, no parity, one stop bit and a 1000 ms read timeout.
    /// </summary>
    private void EnsureConnected()
    {
        try
        {
            try
            {
                if (!_connector.IsConnected)
                {
                    _connector.PortName = (string)connectParams[PaymentProcessorParameters.Port];
                    _connector.BaudRate = 2400;
                    _connector.DataBits = 8;
                    _connector.Parity = Parity.None;
                    _connector.StopBits = StopBits.One;
                    _connector.ReadTimeout = 1000;
                    _connector.Connect();
                }
            }
            catch (IOException ex)
            {
                // I/O and access errors raised while opening become a critical hardware error that
                // keeps the original as its inner exception; ExecuteRequest offers a retry for
                // this type.
                throw new HardwareErrorException(new ErrorState(ResourceStrings.GetLocalizedString(1533573356), HardwareErrorSeverity.Critical), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new HardwareErrorException(new ErrorState(ResourceStrings.GetLocalizedString(1533573356), HardwareErrorSeverity.Critical), ex);
            }
        }
        catch (Exception)
        {
            // Any failure, wrapped or not, closes the port before rethrowing, so the next attempt
            // reconnects from scratch; throw; keeps the original stack trace.
            Disconnect();
            throw;
        }
    }

    /// <summary>
    /// Closes the port only if it is open, so a second call does nothing to it, then lets the base
    /// class release its own state.
    /// </summary>
    public override void Disconnect()
    {
        if (_connector.IsConnected)
        {
            _connector.Disconnect();
        }
        base.Disconnect();
    }

    protected DeviceMessage ExecuteRequest(ManualResetEvent cancellationEvent, DeviceMessage requestMessage)
    {
        DeviceMessage inboundMessage;
        // The request is numbered before any handshake, so if NextMessageNumber returns 5 and then
        // 6, the request carries 5 and the handshake, although sent first, carries 6.
        requestMessage.GetFrame().SetMessageNumber(NextMessageNumber());
        // Logging starts before any I/O and the finally block always ends it: the captured log is
        // written as an error when the exchange failed and discarded otherwise.
        _connector.StartDataLogging();
        // success becomes true only for a non-null OK reply; section allows the
        // handshake-and-resend recovery once per call, so a second format-error reply goes back to
        // the caller instead of looping.
        bool success = false, section = false;
        try
        {
            bool retry;
            do
            {
                try
                {
                    EnsureConnected();
                    // A handshake carrying the system id, passed through PadOrTrimLeft with width
                    // 8 and a space, is sent once per session; if it gets no reply, the request
                    // itself is never sent and null is returned.
                    if (!_handshakeDone)
                    {
                        var handShakeMsg = new DeviceMessage();
                        handShakeMsg.GetFrame().SetMessageNumber(NextMessageNumber());
                        handShakeMsg.GetFrame().SetOperation(ControlCode.Handshake);
                        handShakeMsg.SetField(FieldKey.SystemId, ((string)connectParams[PaymentProcessorParameters.SystemId]).PadOrTrimLeft(8, ' '));
                        inboundMessage = SendAndReceive(cancellationEvent, handShakeMsg);
                        if (inboundMessage == null)
                        {
                            // Processor not ready
                            return null;
                        }
                        _handshakeDone = true;
                    }
                    var inboundMessage0 = SendAndReceive(cancellationEvent, requestMessage);
                    // On the first format-error reply the handshake flag is cleared, and continue
                    // goes straight to the retry test, so the loop sends a fresh handshake and
                    // then resends the same frame, which keeps its number.
                    if (inboundMessage0?.GetFrame().GetStatus() == FrameFlag.MessageFormatError && !section)
                    {
                        // Retry message transmission with HandShake - necessary when previous session was interrupted
                        retry = true;
                        section = true;
                        _handshakeDone = false;
                        continue;
                    }
                    // A reply with any status other than OK is still returned so ShowResponseError
                    // can report it, but success stays false and the exchange log is recorded as
                    // an error.
                    success = inboundMessage0 != null && inboundMessage0.GetFrame().GetStatus() == FrameFlag.OK;
                    return inboundMessage0;
                }
                catch (HardwareErrorException ex)
                {
                    // The device manager decides, through the user's choice, whether to reconnect
                    // and try again; if it declines, the loop ends and the method returns null.
                    retry = BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.Criticals).Retry;
                }
            }
            while (retry);
            return null;
        }
        finally
        {
            if (!success)
            {
                // Unsuccessful transaction processing, close the log
                ErrorHandling.LogError(_connector.FinishDataLogging(), ErrorSeverity.Error);
            }
            else
            {
                // Discard any buffered log messages
                _connector.FinishDataLogging();
            }
        }
    }

    private DeviceMessage SendAndReceive(ManualResetEvent cancellationEvent, DeviceMessage request)
    {
        // A single 210-second deadline covers every send and read for this request; resending does
        // not reset it.
        var responseTimeout = DateTime.Now.AddMilliseconds(210000);
        const int diconnectedThreshold = 3;
        // Allows up to three sends. An I/O, access or not-acknowledged error waits 3 seconds
        // before the next send, and running out of reads without a match also moves on to the next
        // send.
        for (int reconnectAttempt = 0; reconnectAttempt < diconnectedThreshold; reconnectAttempt++)
        {
            if (cancellationEvent.WaitOne(0))
            {
                return null;
            }
            try
            {
                // Only the first send passes true as the last argument; resends pass false, and so
                // does the hold reply.
                request.Send(_connector, ref _msgNum, reconnectAttempt == 0);
                // attempts caps consecutive read timeouts; it starts at 3, ACK and Hold frames
                // raise or reset it, and the overall deadline still applies.
                int attempts = 3;
                int timeouts = 0;
                while (timeouts < attempts && DateTime.Now < responseTimeout)
                {
                    try
                    {
                        var response = new DeviceMessage(_connector, cancellationEvent);
                        // Any frame that arrives resets the count, so only consecutive timeouts
                        // end the wait.
                        timeouts = 0;
                        if (cancellationEvent.WaitOne(0))
                        {
                            return null;
                        }
                        if (response.GetFrame().GetOperation() == ControlCode.ACK)
                        {
                            // After an ACK, up to 90 consecutive timeouts are allowed, still
                            // bounded by the deadline.
                            attempts = 90;
                            continue;
                        }
                        if (response.GetFrame().GetOperation() == ControlCode.Hold)
                        {
                            // A Hold frame is answered with an OK Hold response that echoes its
                            // receipt number, and the timeout allowance becomes the hold time;
                            // holdTime * 1000 / 1000 gives 30 for a hold time of 30.
                            int holdTime = response.GetFieldNumber(FieldKey.HoldTime);
                            var holdReply = new DeviceMessage();
                            holdReply.GetFrame().SetMessageNumber(NextMessageNumber());
                            holdReply.GetFrame().SetMode(MessageKind.Response);
                            holdReply.GetFrame().SetOperation(ControlCode.Hold);
                            holdReply.GetFrame().SetStatus(FrameFlag.OK);
                            holdReply.GetFrame().SetReceiptNumber(response.GetFrame().GetReceiptNumber());
                            holdReply.Send(_connector, ref _msgNum, false);
                            attempts = holdTime * 1000 / 1000;
                            continue;
                        }
                        // Only a frame with the request's operation and receipt number ends the
                        // wait; any other frame is skipped and reading continues.
                        if (response.GetFrame().GetOperation() == request.GetFrame().GetOperation() && response.GetFrame().GetReceiptNumber() == request.GetFrame().GetReceiptNumber())
                        {
                            return response;
                        }
                        // A frame with no operation abandons this send and moves on to the next
                        // send attempt.
                        if (response.GetFrame().GetOperation() == ControlCode.None)
                        {
                            break;
                        }
                    }
                    catch (TimeoutException)
                    {
                        timeouts++;
                    }
                }
                // ExceedMaxRetries
            }
            catch (IOException)
            {
                // Reconnect
                Thread.Sleep(3000);
            }
            catch (UnauthorizedAccessException)
            {
                // Reconnect
                Thread.Sleep(3000);
            }
            catch (CommandNotAcknowledgedException)
            {
                // Reconnect
                Thread.Sleep(3000);
            }
        }
        // Reached after three failed sends, which includes the deadline passing without a matching
        // reply.
        return null;
    }

    /// <summary>
    /// Returns true only for an OK reply. A null reply shows a warning unless the cancellation
    /// event is set, and each listed failure status shows its own unrecoverable warning and returns
    /// false. Any unlisted status throws ArgumentOutOfRangeException.
    /// </summary>
    protected static bool ShowResponseError(ManualResetEvent cancellationEvent, DeviceMessage smsg)
    {
        if (smsg == null)
        {
            if (!cancellationEvent.WaitOne(0))
            {
                // The text is passed as a lambda, so it is translated only when the controller
                // evaluates it.
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560477)), ErrorSeverity.Unrecoverable);
            }
            return false;
        }
        switch (smsg.GetFrame().GetStatus())
        {
            case FrameFlag.OK:
                return true;
            case FrameFlag.UnsupportedProtocolVersion:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560435)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.MessageFormatError:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560367)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.TransactionDeclined:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560371)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.CurrencyNotSupported:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560343)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.UnableToVoid:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560821)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.TimeoutToHost:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560771)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.UserBreak:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560746)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.Busy:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560706)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.GeneralError:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560682)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.MessageNumberMismatch:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560695)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.InvalidMessageSequence:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560662)), ErrorSeverity.Unrecoverable);
                break;
            case FrameFlag.NoLoyaltyId:
                PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533560630)), ErrorSeverity.Unrecoverable);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }
}
