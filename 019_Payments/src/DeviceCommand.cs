/*
 * Frames a command as start byte 2, its payload, end byte 3 and a one-byte checksum, and reads
 * replies in the same format. ReadResponse first accepts a single-byte answer: 6 yields an
 * EmptyPrintData and 21 throws. Otherwise it collects bytes up to the first 3 plus one checksum
 * byte, and builds the subclass chosen by the second byte. It then replies 6 or 21 depending on
 * whether the checksum matches, and returns the parsed response either way.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using System.Collections.Generic;
using System.Threading;

internal abstract class DeviceCommand
{
    public DeviceCommand() {
    }

    public static DeviceCommand ReadResponse(DeviceConnector connector, ManualResetEvent cancelEvent) {
        DeviceCommand response;
        List<byte> buffer = new List<byte>();
        byte[] frame;
        int endIndex = -1;
        response = null;
        byte value;
        while (true) {
            // Cancellation is only seen between bytes. A cancelled read returns null without
            // sending any reply.
            if (cancelEvent.WaitOne(0)) {
                return null;
            }
            value = connector.ReceiveByte();
            buffer.Add(value);
            if (buffer.Count == 1) {
                if (value == 21) {
                    connector.LogTextData(ResourceStrings.GetLocalizedString(1533560557));
                    throw new CommandNotAcknowledgedException();
                }
                // Any other first byte stays at index 0 as the frame's start byte.
                if (value != 6) {
                    continue;
                }
                connector.LogTextData(ResourceStrings.GetLocalizedString(1533560573));
                return new EmptyPrintData();
            }
            if (endIndex < 0 && value == 3) {
                endIndex = buffer.Count - 1;
                frame = buffer.ToArray();
                switch (buffer[1]) {
                case 49:
                    response = new StatusMessage(frame);
                    continue;
                case 50:
                    response = new StatusResponse(frame);
                    continue;
                case 51:
                    response = new TwoDigitField(frame);
                    continue;
                case 52:
                    response = new TransactionRecord2(frame);
                    continue;
                case 53:
                    response = new TransactionRecord(frame);
                    continue;
                case 73:
                    response = new TransactionMessage(frame);
                    continue;
                case 74:
                    response = new DailyReportResponse(frame);
                    continue;
                default:
                    // An unknown type byte leaves response null, yet the checksum byte is still
                    // read and answered.
                    continue;
                }
            }
            // Reached on the byte after the end byte, so exactly one checksum byte is read.
            if (endIndex >= 0 && buffer.Count >= endIndex + 1) {
                break;
            }
        }
        connector.LogTextData(ResourceStrings.GetLocalizedString(1533560524) + response?.ToString());
        byte calculated = ComputeChecksum(buffer, endIndex);
        byte receivedChecksum = buffer[endIndex + 1];
        if (calculated == receivedChecksum) {
            connector.SendMessage(new byte[]{6});
            connector.LogTextData(ResourceStrings.GetLocalizedString(1533560512));
        } else {
            connector.SendMessage(new byte[]{21});
            connector.LogTextData(ResourceStrings.GetLocalizedString(1533560535));
        }
        return response;
    }

    protected abstract byte[] GetPayloadBytes();

    public void SendCommand(DeviceConnector connector) {
        List<byte> message = new List<byte>(){2};
        message.AddRange(GetPayloadBytes());
        message.Add(3);
        message.Add(ComputeChecksum(message, message.Count - 1));
        byte[] data = message.ToArray();
        connector.SendMessage(data);
        connector.LogTextData(ResourceStrings.GetLocalizedString(1533560487) + ToString());
    }

    /// <summary>
    /// XORs indices 1 through lastIndex, skipping the start byte and including the end byte. For
    /// [2, 49, 3] this gives 49 ^ 3 = 50.
    /// </summary>
    private static byte ComputeChecksum(List<byte> data, int lastIndex) {
        byte checksum = 0;
        for (int index = 1; index <= lastIndex; index++) {
            checksum ^= data[index];
        }
        return checksum;
    }
}
