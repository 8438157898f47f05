/*
 * Queries a TSC label printer for its serial number, name and status. The USB calls go through
 * TscLibImports: each one first makes sure the native TSCLIB.dll is loaded once, then opens the
 * "USB" port, makes a single query and closes the port. The Ethernet serial number comes instead
 * from the printer's title.asp web page and is cut out of the returned HTML text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BraroLin.DraleRa.EvtaNix.Util.Tsc
{
    static class TscPrinter
    {
        /// <summary>
        /// Stays true after the first load, so later calls skip loading the native library again.
        /// </summary>
        private static bool _libraryLoaded = false;
        internal static readonly string UnknownSerialNumber = "-1";

        /// <summary>
        /// Статусы TSC принтера.
        /// </summary>
        internal enum PrinterStatus
        {
            NotFound = -1,

            Connected = 0,
            PrintHeadError = 1
        }

        /// <summary>
        /// Получает серийный номер TSC принтера.
        /// </summary>
        /// <returns>Серийный номер.</returns>
        public static string GetUsbSerialNumber()
        {
            LoadLibrary();

            TscLibImports.openport("USB");
            IntPtr serialNumberPtr = TscLibImports.usbprinterserial();
            // A null pointer becomes null; otherwise the ANSI text at that pointer is read into a
            // managed string.
            string serial_number = serialNumberPtr != IntPtr.Zero ? Marshal.PtrToStringAnsi(serialNumberPtr) : null;
            TscLibImports.closeport();
            return serial_number;
        }

        /// <summary>
        /// Получает серийный номер TSC Ethernet принтера.
        /// </summary>
        /// <returns>Серийный номер.</returns>
        public static string GetEthernetSerialNumber(string printerIp)
        {
            CrptConnector.NetworkingResponse response = new CrptConnector.NetworkingResponse();
            try
            {
                System.Net.WebResponse obj = ((System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://" + printerIp + "/title.asp")).GetResponse();
                using (StreamReader reader = new StreamReader(obj.GetResponseStream()))
                {
                    response.Body = reader.ReadToEnd();
                    response.GlobalError = new CrptConnector.Suz.ApiObjects.GlobalError("Успешный запрос", 0);
                    string response_text = response.Body;
                    // The value starts 20 characters past the start of the "Serial No" label and
                    // runs to the next '<'; for example, a label at index 100 gives the text from
                    // index 120 up to the next tag.
                    int startIndex = response_text.IndexOf("Serial No");
                    string serial_text = response_text.Substring(startIndex+20);
                    startIndex = serial_text.IndexOf("<");
                    string serial_number = serial_text.Substring(0, startIndex);
                    return serial_number;
                }
            }
            catch (Exception)
            {
                Console.WriteLine(" Ошибка подключения к сетевому принтеру");
            }
            // Reached when the request or the text cutting throws, so callers get "-1", the same
            // text as UnknownSerialNumber.
            return "-1";
        }

        /// <summary>
        /// Получает статус TSC принтера.
        /// </summary>
        /// <returns>Статус принтера.</returns>
        public static int GetUsbPrinterStatus()
        {
            LoadLibrary();

            TscLibImports.openport("USB");
            // The library's status code is returned as is, without mapping to PrinterStatus.
            int status = TscLibImports.usbportqueryprinter();
            TscLibImports.closeport();
            return status;
        }

        /// <summary>
        /// Получает наименование TSC принтера.
        /// </summary>
        /// <returns>Наименование принтера.</returns>
        public static string GetUsbPrinterName()
        {
            LoadLibrary();

            TscLibImports.openport("USB");
            IntPtr printerNamePtr = TscLibImports.usbprintername();
            string printer_name  = printerNamePtr != IntPtr.Zero ? Marshal.PtrToStringAnsi(printerNamePtr) : null;
            TscLibImports.closeport();
            return printer_name;
        }

        private static void LoadLibrary()
        {
            if (_libraryLoaded == false)
            {
                // An 8-byte pointer means a 64-bit process, so the x64 build of the DLL is chosen
                // to match it; otherwise the x86 build is loaded.
                bool _is64Bit = IntPtr.Size == 8;
                TscLibImports.LoadLibrary(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), _is64Bit ? "x64" : "x86", "TSCLIB.dll"));
                _libraryLoaded = true;
            }
        }
    }
}
