/*
 * Reads one length-prefixed reply. Two header bytes give a little-endian body length, then
 * DeviceMessage2 instances are built on the shared buffer and stored by status code. The received
 * bytes are copied into the caller's list. SerializePackets rebuilds a reply with the same
 * two-byte header from the stored messages.
 */
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal sealed class DeviceResponseReader
{
    /// <summary>
    /// A later message with the same status code replaces the earlier one.
    /// </summary>
    private readonly Dictionary<MessageField, DeviceMessage2> packets = new Dictionary<MessageField, DeviceMessage2>();

    public DeviceResponseReader(DeviceConnector connector, List<byte> received, ManualResetEvent cancelEvent) {
        List<byte> buffer = new List<byte>();
        int retries;
        int expectedLength = 0;
        byte value;
        bool lengthRead = false;
        retries = 0;
        // The retry counter resets after every successful step, so MaxReceiveRetries bounds
        // consecutive failures, not total ones.
        while (retries < connector.MaxReceiveRetries) {
            if (cancelEvent != null && cancelEvent.WaitOne(0)) {
                // Cancelling returns without throwing and without copying anything into received.
                return;
            }
            try {
                if (buffer.Count < 2) {
                    value = connector.ReceiveByte();
                    buffer.Add(value);
                } else {
                    value = 0;
                }
                retries = 0;
                if (buffer.Count == 1) {
                    // Header bytes 5 and 1 give 5 + 2 + (1 << 8) = 263 bytes in total, header
                    // included.
                    expectedLength += value + 2;
                } else if (buffer.Count == 2 && !lengthRead) {
                    expectedLength += value << 8;
                    lengthRead = true;
                } else {
                    // The same buffer list is handed to each DeviceMessage2. This constructor adds
                    // only the two header bytes to it directly.
                    DeviceMessage2 message = new DeviceMessage2(connector, buffer, cancelEvent);
                    packets[message.GetStatusCode()] = message;
                }
                // With a zero length the loop ends right after the header.
                if (lengthRead && buffer.Count >= expectedLength) {
                    break;
                }
            } catch (TimeoutException) {
                retries++;
            } catch (UnauthorizedAccessException) {
                Thread.Sleep(connector.ReceiveRetryWait);
                retries++;
            }
        }
        if (buffer.Count == 0) {
            throw new CommandNotAcknowledgedException(ResourceStrings.GetLocalizedString(1533551517));
        }
        received.AddRange(buffer);
    }

    public Dictionary<MessageField, DeviceMessage2> GetPackets() {
        return packets;
    }

    public IEnumerable<byte> SerializePackets() {
        List<byte> result = new List<byte>(){0, 0};
        int length;
        foreach (KeyValuePair<MessageField, DeviceMessage2> packet in packets) {
            result.AddRange(packet.Value.ToBytes());
        }
        // The length excludes the two header bytes and is written low byte first, so 300 body
        // bytes give 44 and 1.
        length = result.Count - 2;
        result[0] = (byte)length;
        result[1] = (byte)(length >> 8);
        return result;
    }

    public string GetPacketText(MessageField field) {
        DeviceMessage2 message;
        if (!packets.TryGetValue(field, out message)) {
            return null;
        }
        return message.GetText();
    }

    public override string ToString() {
        return ResourceStrings.GetLocalizedString(1533551479) + string.Join(ResourceStrings.GetLocalizedString(1533574285), packets.Select(PacketTextSelectorCache.ValueSelector ?? (PacketTextSelectorCache.ValueSelector = new Func<KeyValuePair<MessageField, DeviceMessage2>, string>(PacketTextSelectorCache.Instance.SelectValueText)))) + ResourceStrings.GetLocalizedString(1533554475);
    }

    [Serializable]
    private sealed class PacketTextSelectorCache
    {
        public static Func<KeyValuePair<MessageField, DeviceMessage2>, string> ValueSelector;
        public static readonly PacketTextSelectorCache Instance = new PacketTextSelectorCache();

        public PacketTextSelectorCache() {
        }

        internal string SelectValueText(KeyValuePair<MessageField, DeviceMessage2> packet) {
            return packet.Value.ToString();
        }
    }
}
