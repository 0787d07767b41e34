/*
 * Starts the on-screen keyboard executable and returns its process id as the exit code, or zero
 * when no process starts.
 */
using System;
using System.Diagnostics;

namespace Warehouse.OskHelper
{
    class Program
    {
        static int Main(string[] args)
        {
            Process process = null;
            try
            {
                process = Process.Start("osk.exe");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Zero covers both a caught exception and Process.Start returning null.
            return process == null ? 0 : process.Id;
        }
    }
}
