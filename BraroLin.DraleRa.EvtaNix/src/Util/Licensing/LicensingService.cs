/*
 * Decides whether a valid license file exists for a printer attached to this machine.
 * GetLicenseStatus tries up to three sources of a printer serial in turn: an Ethernet printer when
 * Settings enables it, a USB TSC printer, then the USB printers that PrinterInfo.GetPrintersInfo
 * lists through WMI. After each source it checks the license files in the current-user folder,
 * plus the all-users folder when it exists, against that serial. The first license that
 * LicenseVerifier accepts ends the search with true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using log4net;
using BraroLin.DraleRa.EvtaNix.Model;
using static BraroLin.DraleRa.EvtaNix.Model.CommonModel;
using BraroLin.DraleRa.EvtaNix.Util.Tsc;
using BraroLin.Licensing;

namespace BraroLin.DraleRa.EvtaNix.Util.Licensing
{
    public static class LicensingService
    {
        /// <summary>
        /// The out values report the last printer seen, so hasPrinter can be true while the method
        /// returns false: a printer was found but no license matched its serial.
        /// </summary>
        public static bool GetLicenseStatus(ILog log, out bool hasPrinter, out string serial, string printerIp)
        {
            hasPrinter = false;
            serial = string.Empty;

            if (Settings.Instance.UseEthernetPrinter)
            {
                serial = TscPrinter.GetEthernetSerialNumber(printerIp);
                // Only a serial other than "-1" is checked against licenses; "-1" also leaves
                // hasPrinter false for this step.
                if (serial != "-1")
                {
                    hasPrinter = true;

                    var licenses = Utils.ScanDirectory(LocalPaths.Instance.CurrentUserLicenses, Consts.LicenseMask).ToList();
                    if (Directory.Exists(LocalPaths.Instance.AllUsersLicenses))
                        licenses.AddRange(Utils.ScanDirectory(LocalPaths.Instance.AllUsersLicenses, Consts.LicenseMask));

                    var isValid = false;
                    foreach (var pathToLicense in licenses)
                    {
                        if (LicenseVerifier.CheckLicence(File.ReadAllBytes(pathToLicense), serial))
                        {
                            isValid = true;
                            break;
                        }
                    }

                    // A failed check does not return false here; control falls through to the USB
                    // attempt, which overwrites serial.
                    if (isValid)
                        return true;
                }
            }

            // Any exception from the USB query or from reading a license file is swallowed, so the
            // WMI scan below still runs.
            try
            {
                serial = TscPrinter.GetUsbSerialNumber();
                log.Debug($"Найден принтер TSC с серийным номером={serial}");
                if (serial != "-1")
                {
                    hasPrinter = true;
                    var licenses = Utils.ScanDirectory(LocalPaths.Instance.CurrentUserLicenses, Consts.LicenseMask).ToList();
                    if (Directory.Exists(LocalPaths.Instance.AllUsersLicenses))
                        licenses.AddRange(Utils.ScanDirectory(LocalPaths.Instance.AllUsersLicenses, Consts.LicenseMask));

                    var isValid = false;
                    foreach (var pathToLicense in licenses)
                    {
                        log.Debug($"Найдена лицензия{pathToLicense}");
                        if (LicenseVerifier.CheckLicence(File.ReadAllBytes(pathToLicense), serial))
                        {
                            log.Debug($"Используется лицензия {pathToLicense}");
                            isValid = true;
                            break;
                        }
                    }

                    if (isValid)
                        return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // This loop has no try block, so an error from WMI or from reading a license file
            // reaches the caller.
            var printers = PrinterInfo.GetPrintersInfo();
            foreach (var printerInfo in printers)
            {
                log.Debug($"Найден принтер VID={printerInfo.VID}");
                // For this VID the serial is the one parsed from the device's PNP id.
                if (printerInfo.VID.Equals("2D84"))
                {
                    hasPrinter = true;
                    serial = printerInfo.Serial;
                }

                if (printerInfo.VID.Equals("1203"))
                {
                    hasPrinter = true;
                    serial = TscPrinter.GetUsbSerialNumber();
                    log.Debug($"Найден принтер TSC с серийным номером={serial}");
                    // An unknown TSC serial is replaced by Consts.SerialNumberSubstitute, so
                    // licenses are checked against that substitute instead of being skipped.
                    if (serial == TscPrinter.UnknownSerialNumber)
                    {
                        serial = Consts.SerialNumberSubstitute;
                    }
                }

                // The license scan runs for every listed device, even when neither VID matched,
                // and in that case serial still holds the value left by the earlier steps.
                var licenses = Utils.ScanDirectory(LocalPaths.Instance.CurrentUserLicenses, Consts.LicenseMask).ToList();
                if (Directory.Exists(LocalPaths.Instance.AllUsersLicenses))
                    licenses.AddRange(Utils.ScanDirectory(LocalPaths.Instance.AllUsersLicenses, Consts.LicenseMask));

                var isValid = false;
                foreach (var pathToLicense in licenses)
                {
                    log.Debug($"Найдена лицензия{pathToLicense}");
                    if (LicenseVerifier.CheckLicence(File.ReadAllBytes(pathToLicense), serial))
                    {
                        isValid = true;
                        break;
                    }
                }

                if (isValid)
                    return true;
            }

            // Reached when no source produced a serial that some license accepts, including when
            // no printers are listed.
            return false;
        }
    }

    /// <summary>
    /// Holds the four-character VID and PID and the serial parsed from a USB device's PNP id.
    /// </summary>
    public class PrinterInfo
    {
        public string VID { get; set; }
        public string PID { get;  set; }
        public string Serial { get;  set; }

        public static List<PrinterInfo> GetPrintersInfo()
        {
            var result = new List<PrinterInfo>();
            var pnpDeviceId = string.Empty;
            //проверка подключения устройства на "сырое" подключение по USB
            var wmiuser = new ManagementObjectSearcher("select * from Win32_USBHub where Caption='Поддержка USB принтера' or Caption='USB Printing Support'");
            // The WMI query selects USB hubs whose Caption is the USB printing support device, in
            // either its Russian or its English wording, and each match adds one entry.
            foreach (ManagementObject mo in wmiuser.Get())
            {
                pnpDeviceId = mo["PNPDeviceID"].ToString().Trim();
                var indexVid = pnpDeviceId.IndexOf("VID_");
                // Four characters are taken after each of "VID_" and "PID_", and the serial is
                // everything after the first "-": "USB\VID_ABCD&PID_0012\A-77" gives VID "ABCD",
                // PID "0012" and serial "77". With no "-", IndexOf returns -1 and the serial is
                // the whole id.
                var vid = pnpDeviceId.Substring(indexVid + 4).Substring(0, 4);
                indexVid = pnpDeviceId.IndexOf("PID_");
                var pid = pnpDeviceId.Substring(indexVid + 4).Substring(0, 4);
                indexVid = pnpDeviceId.IndexOf("-");
                var serial = pnpDeviceId.Substring(indexVid + 1);
                result.Add(new PrinterInfo { VID = vid, PID = pid, Serial = serial });
            }

            return result;
        }
    }
}
