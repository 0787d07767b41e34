/*
 * Sends framed commands to a pinpad over a DeviceConnector and reads framed replies, passing
 * unsolicited frames to handler chains that callers register. A frame is the start byte 62, a
 * command byte, a status byte, a two-byte big-endian payload length, the payload and an XOR
 * checksum. Open connects and runs a handshake that reads device info; SendCommandCore accepts
 * commands only while IsReady is true and FaultCode is zero. SendCommand retries SendCommandCore
 * while the device reports busy. SendCommandCore holds syncLock, writes the packet and reads the
 * reply through WaitForResponse and ReadResponse, and ResponseCode from the handshake chooses
 * which cancel and release commands are sent.
 */
using System;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Warehouse.Payments.Processors.Sybedor;
using Newtonsoft.Json;
using System.Linq;
using Warehouse.Business.Devices;

/// <summary>
/// PropertiesContainer2
/// </summary>
sealed class PropertiesContainer2 : EventEnvelope
{
    /// <summary>
    /// Backing field for Properties, which Json.NET reads and writes under the key "properties".
    /// </summary>
    PromptField properties;

    /// <summary>
    /// Properties
    /// </summary>
    [JsonProperty("properties")]
    public PromptField Properties { get { return properties; } set { properties = value; } }
}

///<summary>
/// PinpadProtocol
///</summary>
class PinpadProtocol
{
    /// <summary>
    /// ResponseHandler
    /// </summary>
    public delegate void ResponseHandler(byte[] data);
    /// <summary>
    /// AckHandler
    /// </summary>
    public delegate void AckHandler(byte[] data);
    /// <summary>
    /// ErrorHandler
    /// </summary>
    public delegate void ErrorHandler(byte[] data);
    /// <summary>
    /// DataHandler
    /// </summary>
    public delegate void DataHandler(byte[] data);

    /// <summary>
    /// IsReady
    /// </summary>
    public bool IsReady;
    /// <summary>
    /// IsTransportOpen
    /// </summary>
    protected bool IsTransportOpen;
    /// <summary>
    /// ProtocolRevision
    /// </summary>
    protected int ProtocolRevision;
    /// <summary>
    /// Label
    /// </summary>
    protected string Label;
    /// <summary>
    /// StatusCode
    /// </summary>
    protected int StatusCode;
    /// <summary>
    /// StatusText
    /// </summary>
    protected string StatusText;
    /// <summary>
    /// FirmwareVersionCode
    /// </summary>
    protected int FirmwareVersionCode;
    /// <summary>
    /// FirmwareVersion
    /// </summary>
    protected string FirmwareVersion;
    /// <summary>
    /// ProductName
    /// </summary>
    protected string ProductName;
    /// <summary>
    /// SerialNumber
    /// </summary>
    protected string SerialNumber;
    /// <summary>
    /// SessionKey
    /// </summary>
    protected byte[] SessionKey;
    /// <summary>
    /// SessionKeyHex
    /// </summary>
    protected string SessionKeyHex;
    /// <summary>
    /// Connector
    /// </summary>
    public DeviceConnector Connector;
    /// <summary>
    /// Chain invoked by HandleNotification for frames whose command byte is 160; it is null until a
    /// handler is added.
    /// </summary>
    private DataHandler dataHandler;
    /// <summary>
    /// Chain invoked for frames whose command byte is 14.
    /// </summary>
    private DataHandler reportHandler;
    /// <summary>
    /// Chain invoked for frames whose command byte is 15.
    /// </summary>
    private DataHandler eventHandler;
    /// <summary>
    /// Chain invoked for frames whose command byte is 11.
    /// </summary>
    private DataHandler rawHandler;

    /// <summary>
    /// OptionFlags
    /// </summary>
    public uint OptionFlags;
    /// <summary>
    /// ResponseCode
    /// </summary>
    public int ResponseCode;
    /// <summary>
    /// TimeStamp
    /// </summary>
    public uint TimeStamp;
    /// <summary>
    /// Checksum
    /// </summary>
    public uint Checksum;
    /// <summary>
    /// ConfigFlags
    /// </summary>
    public uint ConfigFlags;
    /// <summary>
    /// FaultCode
    /// </summary>
    public int FaultCode;
    /// <summary>
    /// syncLock
    /// </summary>
    protected object syncLock = new object();
    /// <summary>
    /// Payloads of command-9 frames are appended here in arrival order and are not passed to any
    /// handler.
    /// </summary>
    private List<byte> receivedData = new List<byte>();

    /// <summary>
    /// PinpadProtocol
    /// </summary>
    /// <param name="connector"></param>
    public PinpadProtocol(DeviceConnector connector)
    {
        // Only stores the connector; nothing is sent until Open is called.
        this.Connector = connector;
    }

    ///<summary>
    ///Data handler
    ///</summary>
    public void AddDataHandler(DataHandler method)
    {
        // Lock-free add: take a snapshot of the chain, build the combined chain, and publish it
        // only if the field still holds the snapshot.
        DataHandler start = dataHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Combine(value, method);
            // CompareExchange returns the value it found, so if another thread changed the chain
            // in between, the loop retries with that newer chain and no registration is lost.
            start = Interlocked.CompareExchange<DataHandler>(ref dataHandler, tmp, value);
        }
        while (start != value);
    }
    ///<summary>
    ///Data handler
    ///</summary>
    public void RemoveDataHandler(DataHandler method)
    {
        // Same compare-exchange loop; Delegate.Remove drops the last occurrence of the method,
        // leaves the chain unchanged if the method is absent, and yields null once the chain is
        // empty.
        DataHandler start = dataHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Remove(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref dataHandler, tmp, value);
        }
        while (start != value);
    }

    ///<summary>
    ///Report handler
    ///</summary>
    public void AddReportHandler(DataHandler method)
    {
        // Same lock-free add as AddDataHandler, applied to the report chain.
        DataHandler start = reportHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Combine(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref reportHandler, tmp, value);
        }
        while (start != value);
    }
    ///<summary>
    ///Report handler
    ///</summary>
    public void RemoveReportHandler(DataHandler method)
    {
        // Lock-free removal from the report chain, retried until no other thread has changed it in
        // between.
        DataHandler start = reportHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Remove(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref reportHandler, tmp, value);
        }
        while (start != value);
    }

    ///<summary>
    ///Event handler
    ///</summary>
    public void AddEventHandler(DataHandler method)
    {
        // Lock-free add to the event chain.
        DataHandler start = eventHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Combine(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref eventHandler, tmp, value);
        }
        while (start != value);
    }
    ///<summary>
    ///Event handler
    ///</summary>
    public void RemoveEventHandler(DataHandler method)
    {
        // Lock-free removal from the event chain.
        DataHandler start = eventHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Remove(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref eventHandler, tmp, value);
        }
        while (start != value);
    }

    ///<summary>
    ///Raw handler
    ///</summary>
    public void AddRawHandler(DataHandler method)
    {
        // Lock-free add to the raw chain.
        DataHandler start = rawHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Combine(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref rawHandler, tmp, value);
        }
        while (start != value);
    }
    ///<summary>
    ///Raw handler
    ///</summary>
    public void RemoveRawHandler(DataHandler method)
    {
        // Lock-free removal from the raw chain.
        DataHandler start = rawHandler;
        DataHandler value;
        do
        {
            value = start;
            DataHandler tmp = (DataHandler)Delegate.Remove(value, method);
            start = Interlocked.CompareExchange<DataHandler>(ref rawHandler, tmp, value);
        }
        while (start != value);
    }

    #region Connection

    /// <summary>
    /// Open
    /// </summary>
    public virtual void Open()
    {
        // Clearing IsReady and SessionKey first means a failed Open leaves no state from an
        // earlier session.
        IsReady = false;
        SessionKey = null;
        Connector.Connect();
        // Waits 100 ms after connecting before the handshake sends its first command.
        Thread.Sleep(100);
        // Close disconnects only when this flag is set, so it must be set before the handshake can
        // fail.
        IsTransportOpen = true;
        // TryHandshake already calls Close on failure, and that Close sets Connector to null, so
        // the check below usually skips a second Close; Open then cannot be run again on this
        // instance until Connector is set again.
        if (!TryHandshake())
        {
            if (Connector != null)
                Close();

            throw new TimeoutException(ResourceStrings.GetLocalizedString(1533552805));
        }
        // Set only after the device info was read, so callers see IsReady as true only for a
        // working session.
        IsReady = true;
    }

    /// <summary>
    /// ReadAsciiString
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    protected static string ReadAsciiString(byte[] data)
    {
        // Reads the whole array as text; a null array throws here.
        return ReadAsciiString(data, 0, data.Length);
    }

    /// <summary>
    /// ReadAsciiString
    /// </summary>
    /// <param name="data"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static string ReadAsciiString(byte[] data, int offset, int count)
    {
        // Stops at the first zero byte; for example count 4 over the bytes 'A','B',0,'C' gives
        // length 2 and the text "AB", which is then trimmed of spaces.
        int length = count;
        for (int i = 0; i < count; i++)
        {
            if (data[offset + i] == 0)
            {
                length = i;
                break;
            }
        }
        return Encoding.ASCII.GetString(data, offset, length).Trim();
    }

    /// <summary>
    /// Close
    /// </summary>
    public virtual void Close()
    {
        Close(false);
    }

    /// <summary>
    /// Close
    /// </summary>
    /// <param name="releaseSession"></param>
    protected void Close(bool releaseSession)
    {
        // All errors are swallowed so that closing never throws.
        try
        {
            // ReleaseSession must run before IsReady is cleared below, because SendCommandCore
            // refuses commands while IsReady is false.
            if (releaseSession)
                ReleaseSession();

            IsReady = false;
            if (Connector != null && IsTransportOpen)
            {
                Connector.Disconnect();
                // Connector is released only when the transport was opened, so a later Open on
                // this instance needs a new connector.
                Connector = null;
            }
        }
        catch
        {
        }
    }

    private bool TryHandshake()
    {
        try
        {
            // Set before ReadDeviceInfo because SendCommandCore rejects commands while not ready;
            // on failure Close clears it again.
            IsReady = true;
            ReadDeviceInfo(true);
            return true;
        }
        catch (Exception)
        {
            // Disconnects right away on any handshake error; Open turns the false result into a
            // TimeoutException.
            Close();
        }
        return false;
    }

    #endregion

    #region Receive methods

    /// <summary>
    /// Routes a non-reply frame by its command byte, logs it, and passes the payload to the
    /// matching chain; a chain with no handlers is null and is skipped, and unknown commands are
    /// only logged.
    /// </summary>
    private void HandleNotification(int command, byte[] data)
    {
        switch (command)
        {
            case 14:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533552775));
                reportHandler?.Invoke(data);
                return;
            case 15:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533552736));
                eventHandler?.Invoke(data);
                return;
            case 9:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533552730));
                // Command 9 payloads are kept here instead of being dispatched.
                receivedData.AddRange(data);
                return;
            case 160:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533552703));
                dataHandler?.Invoke(data);
                return;
            case 11:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533552665));
                rawHandler?.Invoke(data);
                return;
            default:
                Connector.LogTextData(ResourceStrings.GetLocalizedString(1533553151) + command.ToString());
                return;
        }
    }

    /// <summary>
    /// Reads up to count bytes into buffer from offset, stops at the first receive timeout, and
    /// returns the number of bytes actually stored.
    /// </summary>
    private int ReadBytes(byte[] buffer, int offset, int count)
    {
        int position = offset;
        int read = 0;
        for (; read < count; read++)
        {
            try
            {
                buffer[position] = Connector.ReceiveByte();
            }
            catch (TimeoutException)
            {
                break;
            }
            position++;
        }
        return read;
    }

    private void SendRaw(byte[] data)
    {
        Connector.SendMessage(data);
    }

    /// <summary>
    /// ReadResponse
    /// </summary>
    /// <param name="deadline"></param>
    /// <param name="cancel"></param>
    /// <param name="poll"></param>
    /// <returns></returns>
    public byte[] ReadResponse(DateTime deadline, ManualResetEvent cancel, Action poll)
    {
        // Each pass of the outer loop assembles one frame; WaitOne(1) both waits 1 ms and checks
        // for cancel, so a signalled cancel ends the read with null.
        while (DateTime.Now < deadline && (cancel == null || !cancel.WaitOne(1)))
        {
            try
            {
                // length and total stay -1 until all five header bytes are in, so a partial header
                // never matches total.
                List<byte> frame = new List<byte>();
                int length = -1;
                int total = -1;
                bool failed = false;
                while (DateTime.Now < deadline && (cancel == null || !cancel.WaitOne(1)))
                {
                    // The poll callback runs before every byte read, including retries after
                    // errors.
                    if (poll != null)
                        poll();

                    // Monitor is reentrant, so when SendCommandCore already holds syncLock on this
                    // thread the lock is taken at once; other threads back off 10 ms and try
                    // again.
                    if (!Monitor.TryEnter(syncLock))
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    try
                    {
                        byte received = Connector.ReceiveByte();
                        // A second 62 right after the start byte is dropped, so repeated start
                        // bytes collapse into one.
                        if (frame.Count == 1 && received == 62)
                            continue;

                        // Bytes before the first 62 are discarded, which resynchronises on the
                        // start of a frame.
                        if (frame.Count > 0 || received == 62)
                            frame.Add(received);

                        if (frame.Count == 5)
                        {
                            // Payload length is big-endian from bytes 3 and 4; for a header
                            // 62,0,0,0,3 the length is 3 and total is 5 + 3 + 1 = 9 bytes with the
                            // checksum.
                            length = frame[3] << 8 | frame[4];
                            total = 5 + length + 1;
                        }
                        if (frame.Count == total)
                            break;
                    }
                    catch (TimeoutException)
                    {
                        failed = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        failed = true;
                    }
                    catch (SocketException)
                    {
                        failed = true;
                    }
                    finally
                    {
                        // Runs on every path, including the continue and break inside the try, so
                        // each successful TryEnter is released exactly once.
                        Monitor.Exit(syncLock);
                    }

                    if (failed)
                    {
                        // After a timeout or port error the partial frame is kept; the read waits
                        // ReceiveRetryWait and then carries on with it.
                        failed = false;
                        Thread.Sleep(Connector.ReceiveRetryWait);
                    }
                }

                // No complete header or frame arrived before the deadline, so nothing is returned
                // from this pass.
                if (length < 0 || frame.Count < total)
                    continue;

                // Frames that claim more than 2048 payload bytes are discarded whole, and reading
                // starts again.
                if (length > 2048)
                    continue;

                // Command byte 0 marks a reply to a request, which is returned whole, header and
                // checksum included; any other command is a notification.
                if (frame[1] == 0)
                    return frame.Take(total).ToArray();

                // Only the payload is passed on, and the loop keeps reading for the reply after a
                // notification.
                HandleNotification(frame[1], frame.Skip(5).Take(length).ToArray());
            }
            catch (Exception)
            {
                // Any other error pauses 100 ms and reading resumes until the deadline.
                Thread.Sleep(100);
            }
        }
        // Null means the deadline passed or cancel was signalled before a reply frame arrived.
        return null;
    }

    private byte[] WaitForResponse(int minLength, int timeout)
    {
        // No cancel event and no poll callback, so only the timeout ends this wait.
        byte[] response = ReadResponse(DateTime.Now.AddMilliseconds(timeout), null, null);
        // FaultCode and IsReady are checked after the read, so a fault or a Close during the wait
        // becomes a TimeoutException even when a reply arrived.
        if (FaultCode != 0)
            throw new TimeoutException(ResourceStrings.GetLocalizedString(1533553093));

        if (!IsReady)
            throw new TimeoutException(ResourceStrings.GetLocalizedString(1533553087));

        // SendCommandCore passes 5 so that the full header can be read from the reply.
        if (response != null && response.Length >= minLength)
            return response;

        throw new TimeoutException(string.Format(ResourceStrings.GetLocalizedString(1533553031), timeout));
    }

    /// <summary>
    /// FormatVersion
    /// </summary>
    /// <param name="i"></param>
    /// <returns></returns>
    public static string FormatVersion(int i)
    {
        // The cast keeps the bit pattern, so negative codes print their high byte as usual.
        return FormatVersion((uint)i);
    }
    /// <summary>
    /// FormatVersion
    /// </summary>
    /// <param name="i"></param>
    /// <returns></returns>
    public static string FormatVersion(uint i)
    {
        // Prints each byte as two lowercase hex digits, highest byte first; for example 0x01020A0F
        // gives "01.02.0a.0f".
        return ((i >> 24) & 0xff).ToString("x"+"2") + "." + ((i >> 16) & 0xff).ToString("x"+"2") + "." + ((i >> 8) & 0xff).ToString("x"+"2") + "." + (i & 0xff).ToString("x"+"2");
    }

    #endregion

    #region Send methods

    /// <summary>
    /// SendCommand
    /// </summary>
    public byte[] SendCommand(int command, byte[] data)
    {
        // No sub-command; the overload below uses a 5000 ms timeout and treats null data as an
        // empty payload.
        return SendCommand(command, -1, data);
    }

    /// <summary>
    /// SendCommand
    /// </summary>
    public byte[] SendCommand(int command, int subCommand)
    {
        // Sends only the sub-command byte, with no further payload.
        return SendCommand(command, subCommand, null, 0, 5000);
    }

    /// <summary>
    /// SendCommand
    /// </summary>
    public byte[] SendCommand(int command, byte[] data, int timeout)
    {
        // No sub-command; data must not be null here because its Length is read.
        return SendCommand(command, -1, data, data.Length, timeout);
    }

    /// <summary>
    /// SendCommand
    /// </summary>
    public byte[] SendCommand(int command, int subCommand, byte[] data)
    {
        // Null data is sent as an empty payload.
        int length = data != null ? data.Length : 0;
        return SendCommand(command, subCommand, data, length, 5000);
    }

    /// <summary>
    /// SendCommand, retried while the device reports busy
    /// </summary>
    public byte[] SendCommand(int command, int subCommand, byte[] data, int length, int timeout)
    {
        // Retries are allowed for 30 s from the first attempt, measured with
        // Environment.TickCount.
        int retryUntil = Environment.TickCount + 30000;
        while (true)
        {
            try
            {
                return SendCommandCore(command, subCommand, data, length, timeout);
            }
            catch (PinpadException ex)
            {
                // Once the 30 s have passed, the busy error goes to the caller.
                if (Environment.TickCount > retryUntil)
                    throw;

                // Only the busy error is retried; other pinpad errors, and the
                // MissingMemberException from SendCommandCore, go straight to the caller.
                if (ex.errorCode != PPErrors.DT_PPAD_EDEVICE_BUSY)
                    throw;

                Thread.Sleep(100);
            }
        }
    }

    private byte[] SendCommandCore(int command, int subCommand, byte[] data, int length, int timeout)
    {
        // Holding syncLock makes send and reply one unit, so another thread cannot read this
        // command's reply.
        lock (syncLock)
        {
            // Commands are refused while a fault is recorded or before the handshake has set
            // IsReady.
            if (FaultCode != 0)
                throw new MissingMemberException(ResourceStrings.GetLocalizedString(1533552994));

            if (!IsReady)
                throw new MissingMemberException(ResourceStrings.GetLocalizedString(1533552970));

            // The sub-command, when given, takes the first payload byte and counts in the length.
            int payloadLength = length + (subCommand != -1 ? 1 : 0);
            // Example: command 54 with sub-command 10 and no data gives payloadLength 1 and the
            // 7-byte packet 62,54,0,0,1,10,3.
            byte[] packet = new byte[5 + payloadLength + 1];
            int position = 0;
            packet[position++] = 62;
            packet[position++] = (byte)command;
            // The status byte is always 0 in requests; replies carry their error code here.
            packet[position++] = 0;
            packet[position++] = (byte)(payloadLength >> 8);
            packet[position++] = (byte)payloadLength;
            if (subCommand != -1)
                packet[position++] = (byte)subCommand;

            if (length > 0)
            {
                Array.Copy(data, 0, packet, position, length);
                position += length;
            }

            // XOR of every byte before it, the start byte included; in the example above
            // 62^54^0^0^1^10 = 3.
            byte checksum = 0;
            for (int i = 0; i < position; i++)
                checksum ^= packet[i];

            packet[position++] = checksum;
            Connector.SendMessage(packet);

            // Throws TimeoutException if no reply of at least five bytes arrives within the
            // timeout.
            byte[] response = WaitForResponse(5, timeout);
            int responseLength = response[3] << 8 | response[4];
            // A nonzero status byte becomes a PinpadException with that code, and SendCommand
            // retries it when it is the busy code.
            if (response[2] != 0)
                throw new PinpadException(response[2] & 0xff);

            byte[] result = new byte[responseLength];
            // Only the payload is returned; the checksum byte after it is dropped.
            Array.Copy(response, 5, result, 0, responseLength);
            return result;
        }
    }

    private byte[] QueryStatus()
    {
        // Sub-command 10 of command 54, sent with the default 5000 ms timeout.
        return SendCommand(54, 10, null);
    }

    #region Test connection

    /// <summary>
    /// Runs command 1 with a 1000 ms timeout; only when the first reply byte is 18 are the fields
    /// below parsed, and that code then chooses the cancel and release commands.
    /// </summary>
    private void ReadDeviceInfo(bool force)
    {
        if (SessionKey == null || force)
        {
            SerialNumber = string.Empty;
            Connector.LogTextData("Check conn. to FU");
            byte[] data = SendCommand(1, -1, null, 0, 1000);
            SessionKey = new byte[16];
            int offset = 0;
            // The first payload byte is kept as ResponseCode whatever its value.
            ResponseCode = data[offset++] & 0xff;

            if (ResponseCode == 18) {
                // Little-endian: the bytes 0F,0A,02,01 give 0x01020A0F, shown as "01.02.0a.0f".
                FirmwareVersionCode = data[offset + 3] << 24 | data[offset + 2] << 16 | data[offset + 1] << 8 | data[offset];
                FirmwareVersion = FormatVersion(FirmwareVersionCode);
                offset += 4;
                // The 16 bytes at offsets 5 to 20 hold the product name; the session key follows
                // at 21, the option flags at 37 and the config flags at 41.
                ProductName = ReadAsciiString(data, offset, 16);
                offset += 16;
                Array.Copy(data, offset, SessionKey, 0, 16);
                offset += 16;
                OptionFlags = (uint)data[offset + 3] << 24 | (uint)data[offset + 2] << 16 | (uint)data[offset + 1] << 8 | data[offset];
                offset += 4;
                ConfigFlags = (uint)data[offset + 3] << 24 | (uint)data[offset + 2] << 16 | (uint)data[offset + 1] << 8 | data[offset];
                offset += 4;
                if (data.Length > offset) {
                    // Serial text, when present, starts at offset 45 and is capped at 16 bytes;
                    // shorter replies leave SerialNumber empty.
                    int serialLength = Math.Min(16, data.Length - offset);
                    SerialNumber = ReadAsciiString(data, offset, serialLength);
                    offset += serialLength;
                }
            }
            // Set from whatever SessionKey holds, including when the first byte was not 18 and no
            // key was copied.
            SessionKeyHex = Utils.HexToString(SessionKey);
        }
    }

    #endregion

    #region Close session
    /// <summary>
    /// CancelOperation
    /// </summary>
    public void CancelOperation()
    {
        // For codes 19, 17 and 49 the cancel is command 6 with the payload byte 1; all other codes
        // use command 54 with sub-command 11.
        if (ResponseCode == 19 || ResponseCode == 17 || ResponseCode == 49)
        {
            byte[] bytes = new byte[1];
            bytes[0] = 1;
            SendCommand(6, -1, bytes, bytes.Length, 5000);
            return;
        }
        SendCommand(54, 11, null);
    }
    /// <summary>
    /// ReleaseSession
    /// </summary>
    public void ReleaseSession()
    {
        // Errors are swallowed so that Close(true) still disconnects when the release fails.
        try
        {
            Connector.LogTextData("Sending closesession command");
            // Uses the same split as CancelOperation, but with payload byte 2 or sub-command 12.
            if (ResponseCode == 19 || ResponseCode == 17 || ResponseCode == 49)
            {
                byte[] bytes = new byte[1];
                bytes[0] = 2;
                SendCommand(6, -1, bytes, bytes.Length, 5000);
            }
            else
                SendCommand(54, 12, null);
        } catch { }
    }
    #endregion

    #region RTC
    /// <summary>
    /// GetDeviceTime
    /// </summary>
    /// <returns></returns>
    public DateTime GetDeviceTime()
    {
        byte[] data = SendCommand(54, 1, null);
        // Year is an offset from 2000; the other five bytes are month, day, hour, minute and
        // second, and values out of range make DateTime throw.
        return new DateTime(data[0] + 2000, data[1], data[2], data[3], data[4], data[5]);
    }
    /// <summary>
    /// SyncClock
    /// </summary>
    public void SyncClock()
    {
        SetDeviceTime(DateTime.Now);
    }
    /// <summary>
    /// SetDeviceTime
    /// </summary>
    /// <param name="time"></param>
    public void SetDeviceTime(DateTime time)
    {
        byte[] data = new byte[6];
        // One byte holds the year offset, so only the years 2000 to 2255 round-trip; other years
        // are truncated by the cast.
        data[0] = (byte)(time.Year - 2000);
        data[1] = (byte)time.Month;
        data[2] = (byte)time.Day;
        data[3] = (byte)time.Hour;
        data[4] = (byte)time.Minute;
        data[5] = (byte)time.Second;
        // The log shows minutes only, but seconds are sent too.
        Connector.LogTextData("Set time to " + time.ToString("yyyy-MM-dd HH:mm"));
        SendCommand(61, 8, data, data.Length, 5000);
    }

    #endregion

    #region Finance

    /// <summary>
    /// FIN_setPinPadTimeout
    /// </summary>
    /// <param name="timeout"></param>
    /// <param name="sleeptimeout"></param>
    private void FIN_setPinPadTimeout(int timeout, int sleeptimeout)
    {
        // Both values go as 16-bit little-endian, truncated to their low 16 bits, followed by the
        // fixed byte 50.
        SendCommand(54, 3, new byte[] { (byte)timeout, (byte)(timeout >> 8), (byte)sleeptimeout, (byte)(sleeptimeout >> 8), 50 });
    }
    /// <summary>
    /// FIN_setIdleMessageDimming
    /// </summary>
    /// <param name="value"></param>
    private void FIN_setIdleMessageDimming(bool value)
    {
        // Selector 1 with the flag inverted: true sends 0, false sends 1.
        SendCommand(54, 22, new byte[] { 1, (byte)(!value ? 1 : 0) });
    }
    /// <summary>
    /// FIN_setIdleMessageDimmingTimeout
    /// </summary>
    /// <param name="value"></param>
    private void FIN_setIdleMessageDimmingTimeout(int value)
    {
        // Selector 3 with a 16-bit little-endian value.
        SendCommand(54, 22, new byte[] { 3, (byte)value, (byte)(value >> 8) });
    }
    /// <summary>
    /// FIN_setIdleMessageBlinkingTimeout
    /// </summary>
    /// <param name="value"></param>
    private void FIN_setIdleMessageBlinkingTimeout(int value)
    {
        // Selector 2 with a single byte, so only the low 8 bits of value are sent.
        SendCommand(54, 22, new byte[] { 2, (byte)value });
    }
    /// <summary>
    /// FIN_setIdleMessageSlidingModeEnabled
    /// </summary>
    /// <param name="value"></param>
    private void FIN_setIdleMessageSlidingModeEnabled(bool value)
    {
        // Selector 4 with 1 for true and 0 for false.
        SendCommand(54, 22, new byte[] { 4, (byte)(value == true ? 1 : 0) });
    }

    #endregion

    #endregion

    #region Utils
    /// <summary>
    /// Pack = 1 with fixed 16-byte arrays gives a 96-byte marshalled layout with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct DeviceInfoBlock
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DeviceKey;
        public uint ProtocolFlags;
        public uint BootCounter;
        public uint RecordCount;
        public uint LastTimestamp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ModelName;
        public uint ModelRevision;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] SerialCode;
        public uint Uptime;
        public uint ErrorCount;
        public uint ResetCount;
        public uint LifetimeCount;
        public uint ChecksumValue;
        public uint StatusWord;
        public uint ReservedWord;
    }

    /// <summary>
    /// Four fixed 16-byte arrays and seventeen 32-bit words give 132 marshalled bytes with Pack =
    /// 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct StatusBlock
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] KeyPartOne;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] KeyPartTwo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] KeyPartThree;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] KeyPartFour;
        public uint Parameter01;
        public uint Parameter02;
        public uint Parameter03;
        public uint Parameter04;
        public uint Parameter05;
        public uint Parameter06;
        public uint Parameter07;
        public uint Parameter08;
        public uint Parameter09;
        public uint Parameter10;
        public uint Parameter11;
        public uint Parameter12;
        public uint Parameter13;
        public uint Parameter14;
        public uint Parameter15;
        public uint Parameter16;
        public uint Parameter17;
    }
    #endregion

    /// <summary>
    /// The device type byte of the pad's device info read.
    /// </summary>
    public enum DeviceType : byte
    {
    }
}
