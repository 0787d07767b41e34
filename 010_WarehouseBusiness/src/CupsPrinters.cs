using System.Runtime.InteropServices;

namespace Warehouse.Business
{
    /// <summary>
    /// Lectura de la lista de impresoras de CUPS en respaldos sin
    /// System.Drawing.Printing/PrinterSettings (Linux, fuera de
    /// net8.0-windows). CUPS es el servicio de impresión del escritorio
    /// Linux y de macOS: cupsGetDests devuelve las impresoras y su
    /// predeterminada.
    /// </summary>
    internal static class CupsPrinters
    {
        /// <summary>
        /// The field order and sizes must match cups_dest_t in libcups, because the array is read
        /// by pointer arithmetic from its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CupsDest
        {
            public nint Name;
            public nint Instance;
            public int IsDefault;
            public int NumOptions;
            public nint Options;
        }

        private static class LinuxCups
        {
            [DllImport("libcups.so.2", EntryPoint = "cupsGetDests")]
            public static extern int cupsGetDests(out nint dests);

            [DllImport("libcups.so.2", EntryPoint = "cupsFreeDests")]
            public static extern void cupsFreeDests(int numDests, nint dests);
        }

        private static class MacCups
        {
            [DllImport("libcups.2.dylib", EntryPoint = "cupsGetDests")]
            public static extern int cupsGetDests(out nint dests);

            [DllImport("libcups.2.dylib", EntryPoint = "cupsFreeDests")]
            public static extern void cupsFreeDests(int numDests, nint dests);
        }

        public static List<string> GetPrinters(out string? defaultPrinter)
        {
            defaultPrinter = null;
            var printers = new List<string>();
            var macos = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            nint dests;
            // The macOS and Linux libraries have different file names, so each gets its own import
            // class.
            var count = macos ? MacCups.cupsGetDests(out dests) : LinuxCups.cupsGetDests(out dests);
            try
            {
                var size = Marshal.SizeOf(typeof(CupsDest));
                for (var i = 0; i < count; i++)
                {
                    // Entries are laid out back to back, so entry i starts at i times the struct
                    // size.
                    var dest = (CupsDest)Marshal.PtrToStructure(dests + i * size, typeof(CupsDest))!;
                    var name = Marshal.PtrToStringAnsi(dest.Name);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    if (dest.IsDefault != 0)
                    {
                        defaultPrinter = name;
                    }
                    // Instance es la instancia de cola múltiple (impresora
                    // física + opciones con nombre): como un PrinterSettings
                    // por cada impresora instalada siempre hay una entrada por
                    // impresora real, las filas con instancia no son impresoras.
                    if (dest.Instance == IntPtr.Zero && !printers.Contains(name))
                    {
                        printers.Add(name);
                    }
                }
            }
            finally
            {
                // The array is freed even when reading an entry throws, using the same library
                // that allocated it.
                if (dests != IntPtr.Zero)
                {
                    if (macos)
                    {
                        MacCups.cupsFreeDests(count, dests);
                    }
                    else
                    {
                        LinuxCups.cupsFreeDests(count, dests);
                    }
                }
            }
            return printers;
        }
    }
}
