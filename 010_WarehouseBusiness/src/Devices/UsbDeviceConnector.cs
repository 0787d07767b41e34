using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Unix.Native;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A device plugged in over USB, found by its vendor and product ids (and product name, when
    /// one is set) among the system's raw HID and serial device nodes.
    /// </summary>
    public class UsbDeviceConnector : DeviceConnector
    {
        private static readonly string [] deviceClasses = { "/sys/class/hidraw", "/sys/class/tty" };
        private int vendorId;
        private int [] productIds = new int [0];
        private string productName;
        private FileStream stream;
        private readonly Queue<byte> received = new Queue<byte> ();

        public void SetVendorId (int id)
        {
            vendorId = id;
        }

        public void SetProductId (int id)
        {
            productIds = new [] { id };
        }

        public void SetProductId (int [] ids)
        {
            productIds = ids;
        }

        public void SetProductName (string name)
        {
            productName = name;
        }

        public override bool IsConnected => stream != null;

        public override int BytesToRead => received.Count;

        public override void Connect ()
        {
            string node = FindDeviceNode ();
            if (node == null)
                throw new IOException (string.Format ("No USB device {0:x4}:{1} is plugged in.", vendorId,
                    string.Join ("/", productIds.Select (id => id.ToString ("x4")))));

            // No buffer of the stream's own: a raw HID node gives a whole report to each read.
            stream = new FileStream (node, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            received.Clear ();
            base.Connect ();
        }

        /// <summary>
        /// The /dev node of the first device whose USB ids match: the ids are read from the USB
        /// device that the node's sysfs entry hangs under, a few levels up.
        /// </summary>
        private string FindDeviceNode ()
        {
            foreach (string entry in deviceClasses.Where (Directory.Exists).SelectMany (Directory.GetDirectories)) {
                string dir = Path.Combine (entry, "device");
                for (int level = 0; level < 6 && Directory.Exists (dir); level++, dir = Path.Combine (dir, "..")) {
                    string vendorFile = Path.Combine (dir, "idVendor");
                    if (!File.Exists (vendorFile))
                        continue;

                    if (ReadHex (vendorFile) == vendorId && productIds.Contains (ReadHex (Path.Combine (dir, "idProduct"))) &&
                        (productName == null || ReadText (Path.Combine (dir, "product")) == productName))
                        return Path.Combine ("/dev", Path.GetFileName (entry));
                    break;
                }
            }
            return null;
        }

        private static int ReadHex (string file)
        {
            return Convert.ToInt32 (ReadText (file), 16);
        }

        private static string ReadText (string file)
        {
            return File.Exists (file) ? File.ReadAllText (file).Trim () : null;
        }

        public override void Disconnect ()
        {
            stream?.Dispose ();
            stream = null;
        }

        protected override void Write (byte [] message)
        {
            stream.Write (message, 0, message.Length);
            stream.Flush ();
        }

        /// <summary>
        /// Waits at most ReadTimeout for the device to send something; what one read brings is
        /// handed out a byte at a time.
        /// </summary>
        protected override byte Read ()
        {
            if (received.Count == 0) {
                var poll = new [] { new Pollfd { fd = (int) stream.SafeFileHandle.DangerousGetHandle (), events = PollEvents.POLLIN } };
                if (Syscall.poll (poll, ReadTimeout) <= 0)
                    throw new TimeoutException ();

                var buffer = new byte [256];
                int count = stream.Read (buffer, 0, buffer.Length);
                if (count <= 0)
                    throw new IOException ("The USB device was unplugged.");
                for (int i = 0; i < count; i++)
                    received.Enqueue (buffer [i]);
            }
            return received.Dequeue ();
        }
    }
}
