/*
 * Takes a one-time snapshot of this machine's hardware records through the ROOT.CIMV2 wrapper
 * classes: the computer system product, the processors, the disk drives, and the network adapters
 * that pass a filter. The constructor fills the cached fields, and the array properties project
 * single fields from them in the same order. GetEncodedText writes a readable description of the
 * same records as UTF-8 text into a Deflate stream and returns the compressed bytes as line-broken
 * Base64.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.IO.Compression;
using System.IO;

namespace ResPOS.Licensing
{
    class HardwareInformation
    {
        public HardwareInformation()
        {
            // FirstOrDefault leaves System null when no instance is returned, so SMBIOS_UUID and
            // GetEncodedText check for null before using it.
            this.System = ROOT.CIMV2.ComputerSystemProduct.GetInstances().OfType<ROOT.CIMV2.ComputerSystemProduct>().FirstOrDefault();
            this.Processors = ROOT.CIMV2.Processor.GetInstances().OfType<ROOT.CIMV2.Processor>().ToArray();
            this.DiskDrives = ROOT.CIMV2.DiskDrive.GetInstances().OfType<ROOT.CIMV2.DiskDrive>().ToArray();
            // Keeps only adapters whose AdapterTypeId is 0 and whose NetConnectionID is non-empty.
            this.NetworkAdapters = ROOT.CIMV2.NetworkAdapter.GetInstances().OfType<ROOT.CIMV2.NetworkAdapter>().Where(n => n.AdapterTypeId == 0 && !string.IsNullOrEmpty(n.NetConnectionID)).ToArray();
        }

        ROOT.CIMV2.ComputerSystemProduct system;
        public ROOT.CIMV2.ComputerSystemProduct System { get { return system; } private set { system = value; } }

        public Guid? SMBIOS_UUID
        {
            get
            {
                // Returns null when there is no system record or when its UUID text does not parse
                // as a GUID.
                if (System == null) return null;
                Guid guid;
                if (Guid.TryParse(System.UUID, out guid))
                    return guid;
                else
                    return null;
            }
        }

        /// <summary>
        /// Builds a new array on each read, with one entry per cached processor in the same order.
        /// </summary>
        public string[] Processor_ID { get { return Array.ConvertAll(Processors, p => p.ProcessorId); } }

        ROOT.CIMV2.Processor[] processors;
        public ROOT.CIMV2.Processor[] Processors { get { return processors; } private set { processors = value; } }
        /// <summary>
        /// Index i of HddSerial and HddSignature refers to the same drive as DiskDrives[i].
        /// </summary>
        public string[] HddSerial { get { return Array.ConvertAll(DiskDrives, d => d.SerialNumber); } }
        public uint[] HddSignature { get { return Array.ConvertAll(DiskDrives, d => d.Signature); } }

        ROOT.CIMV2.DiskDrive[] diskDrives;
        public ROOT.CIMV2.DiskDrive[] DiskDrives { get { return diskDrives; } private set { diskDrives = value; } }
        ROOT.CIMV2.NetworkAdapter[] networkAdapters;
        public ROOT.CIMV2.NetworkAdapter[] NetworkAdapters { get { return networkAdapters; } private set { networkAdapters = value; } }
        public string[] MACAddresses { get { return Array.ConvertAll(NetworkAdapters, na => na.MACAddress); } }

        public string GetEncodedText()
        {
            MemoryStream ms = new MemoryStream();
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress))
            {
                StreamWriter sw = new StreamWriter(ds, Encoding.UTF8);
                if (System != null)
                {
                    sw.WriteLine("SysVendor: {0}", System.Vendor);
                    sw.WriteLine("SysName: {0}", System.Name);
                    sw.WriteLine("SysUUID: {0}", System.UUID);
                }
                // Each hardware group has its own try, so an exception while reading one group
                // drops only the rest of that group's lines and the other groups are still
                // written.
                try
                {
                    // The format places ProcessorId ({1}) before Name ({0}) in the output line.
                    foreach (var p in Processors)
                        sw.WriteLine("CPU: Id='{1}', Name='{0}'", p.Name, p.ProcessorId);
                }
                catch { }
                try
                {
                    // Writes the literal text "null" when the drive reports no signature.
                    foreach (var d in DiskDrives)
                        sw.WriteLine("HDD: '{0}', s/n='{1}', Signature={2}", d.Caption, d.SerialNumber, d.IsSignatureNull ? "null" : d.Signature.ToString());
                }
                catch { }
                try
                {
                    foreach (var n in NetworkAdapters)
                        sw.WriteLine("NetworkAdapter: MAC={0}, Hardware='{1}', Name='{2}'", n.MACAddress, n.Description, n.NetConnectionID);
                }
                catch { }
                // The StreamWriter buffers text, so it must be flushed into the Deflate stream
                // before that stream is disposed; otherwise the buffered lines are lost.
                sw.Flush();
            }
            // Read only after the using block, because disposing the DeflateStream writes the
            // final compressed block. MemoryStream.ToArray still works after the stream is closed.
            var bytes = ms.ToArray();
            // InsertLineBreaks splits the Base64 output into lines of 76 characters.
            string base64 = Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
            return base64;
        }
    }
}
