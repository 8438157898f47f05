/*
 * Declares P/Invoke entry points into the native TSCLIB.dll label printer library, plus
 * LoadLibrary from kernel32.dll. ExactSpelling means the runtime binds to each export name exactly
 * as written.
 */
using System.Runtime.InteropServices;

namespace BraroLin.DraleRa.EvtaNix.Util.Tsc
{
    static class TscLibImports
    {
        /// <summary>
        /// The port name is passed to native code as an ANSI string.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "openport", ExactSpelling = true)]
        internal static extern void openport([MarshalAs(UnmanagedType.LPStr)][In] string name);

        [DllImport("TSCLIB.dll", EntryPoint = "closeport", ExactSpelling = true)]
        internal static extern void closeport();

        [DllImport("TSCLIB.dll", EntryPoint = "usbportqueryprinter", ExactSpelling = true)]
        internal static extern int usbportqueryprinter();

        /// <summary>
        /// Returns a pointer to native memory, not a managed string. The caller has to marshal it
        /// into a string.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "usbprintername", ExactSpelling = true)]
        internal static extern System.IntPtr usbprintername();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprinterserial", ExactSpelling = true)]
        internal static extern System.IntPtr usbprinterserial();


        /// <summary>
        /// With CharSet.Auto, the runtime resolves this to the ANSI or Unicode variant of
        /// LoadLibrary.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto)]
        internal static extern System.IntPtr LoadLibrary(string lpLibFileName);
    }
}
