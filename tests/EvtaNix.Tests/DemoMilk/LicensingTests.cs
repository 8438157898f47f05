using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.Util.Licensing;
using log4net;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The licence check in front of printing (OnAutoMarking, OnAutoMarkingGroup) stays in force:
    /// a network printer answers with its serial, a licence file lies in the user's licence
    /// folder, and still no licence is found.
    /// </summary>
    public class LicensingTests
    {
        [Fact]
        public void PrinterAndLicenceFilePresent_NoLicenceFound()
        {
            string folder = CommonModel.LocalPaths.Instance.CurrentUserLicenses;
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "printer" + Consts.LicenseMask.TrimStart('*')), new byte[] { 1, 2, 3, 4 });

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Страница сетевого принтера TSC: серийный номер через 20 символов после "Serial No"
            var printer = new HttpListener();
            printer.Prefixes.Add($"http://127.0.0.1:{port}/");
            printer.Start();
            Task served = Task.Run(() =>
            {
                var context = printer.GetContext();
                byte[] page = Encoding.ASCII.GetBytes("<tr><td>Serial No</td><td>: T1234567890</td></tr>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            });
            Settings.Instance.UseEthernetPrinter = true;
            try
            {
                bool? licenseFounded = null;
                var error = Record.Exception(() => licenseFounded = LicensingService.GetLicenseStatus(
                    LogManager.GetLogger(typeof(LicensingTests)), out _, out _, $"127.0.0.1:{port}"));

                // A found licence returns true at once. Without Windows the last stage, the WMI
                // list of USB printers (System.Management), is missing and throws; the screen's
                // catch in OnAutoMarking stops printing the same way.
                Assert.True(served.Wait(5000));
                if (error == null)
                    Assert.False(licenseFounded);
                else
                    Assert.IsType<FileNotFoundException>(error);
            }
            finally
            {
                Settings.Instance.UseEthernetPrinter = false;
                printer.Close();
            }
        }
    }
}
