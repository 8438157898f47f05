/*
 * Lists GOST crypto providers from the local machine registry and currently valid certificates
 * from the current user's personal store, and can write either list to a UTF-8 file with a byte
 * order mark, one tab-separated record per line. The signing methods take a provider and a
 * certificate from those lists. They run csptest.exe from the provider's image directory with the
 * certificate thumbprint and PIN, let it write a base64 signature to a temp file, and return that
 * text with CRLFs removed. Null arguments or a provider name without "Crypto-Pro" return null
 * without running csptest; an empty output file raises an exception that reports the exit code.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BraroLin.DraleRa.CrptConnector.Cryptography
{
    /// <summary>
    /// Subject and thumbprint of a certificate; the thumbprint is what the signing methods pass to
    /// csptest's -my option.
    /// </summary>
    public class Certificate
    {
        public string FullName { get; set; }
        public string Thumbprint { get; set; }
    }

    /// <summary>
    /// Name is the registry subkey name, which must contain "Crypto-Pro" for signing; the directory
    /// of ImagePath is where csptest.exe is looked up.
    /// </summary>
    public class CryptoProvider
    {
        public string Name { get; set; }
        public string ImagePath { get; set; }
    }

    /// <summary>Работа с СКЗИ КриптоПРО (по ГОСТ).</summary>
    public static class Cryptography
    {
        private static readonly ILog _log = Logging.GetLogger(typeof(Cryptography));

        /// <summary>Получение списка криптопровайдеров.</summary>
        public static List<CryptoProvider> GetCryptoProviders()
        {
            List<CryptoProvider> providers = new List<CryptoProvider>();
            RegistryKey defaultsProviderKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Cryptography\Defaults\Provider");
            string[] subKeyNames = defaultsProviderKey.GetSubKeyNames();
            // Only subkeys whose names contain "GOST" are kept; the match is case-sensitive.
            foreach (string subKeyName in subKeyNames.Where(subKeyName => subKeyName.Contains("GOST")))
            {
                RegistryKey key = defaultsProviderKey.OpenSubKey(subKeyName);
                if (key != null)
                {
                    // A missing "Image Path" value becomes an empty string, so such subkeys are
                    // skipped below.
                    string imagePath = Convert.ToString(key.GetValue("Image Path"));
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        // Several subkeys can name the same image; only the first one listed is
                        // kept, so Name comes from that subkey.
                        if (!providers.Any(x => x.ImagePath == imagePath))
                            providers.Add(new CryptoProvider {Name = subKeyName, ImagePath = imagePath});
                    }
                }
            }
            return providers;
        }

        public static void GetCryptoProvidersToFile(string filePath)
        {
            List<CryptoProvider> providers = GetCryptoProviders();           
            // The target file is overwritten; each line is the name, a tab, then the image path.
            File.WriteAllLines(filePath, providers.Select(x => $"{x.Name}\t{x.ImagePath}"), new UTF8Encoding(true));
        }

        /// <summary>Получение списка сертификатов.</summary>
        public static List<Certificate> GetCertificates()
        {
            List<Certificate> certificates = new List<Certificate>();

            // Opening a store by location alone uses the current user's personal ("My") store.
            X509Store my = new X509Store(StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certificate in my.Certificates)
            {
                string certificateFullName = certificate.Subject;
                string certificateThumbprint = certificate.Thumbprint;
                // A certificate whose subject or thumbprint is already in the list is skipped.
                // Validity is checked after this test, so an expired first copy does not block a
                // later valid one with the same subject.
                if (!certificates.Any(x => x.FullName == certificateFullName) &&
                    !certificates.Any(x => x.Thumbprint == certificateThumbprint))
                {
                    // Both bounds are strict comparisons with the current local time.
                    if (certificate.NotAfter > DateTime.Now && certificate.NotBefore < DateTime.Now)
                        certificates.Add(new Certificate {FullName = certificateFullName, Thumbprint = certificateThumbprint});
                }
            }
            my.Close();

            return certificates;
        }



        public static void GetCertificatesToFile(string filePath)
        {
            List<Certificate> certificates = GetCertificates();
            File.WriteAllLines(filePath, certificates.Select(x => $"{x.FullName}\t{x.Thumbprint}"), new UTF8Encoding(true));
        }


        /// <summary>
        /// The string is saved to a temp file with File.WriteAllText, so the signature covers its
        /// UTF-8 bytes without a byte order mark. Setting detached inserts "-detached " into the
        /// arguments.
        /// </summary>
        public static string SignString(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string input, bool detached = false)
        {
            if (cryptoProvider == null || certificate == null)
            {
                _log.Debug("Криптопровайдер или сертификат не передан в метод.");
                return null;
            }
            if (!cryptoProvider.Name.Contains("Crypto-Pro"))
            {
                _log.Debug("Криптопровайдер не Крипто ПРО! Возвращаем null.");
                return null;
            }

            // GetTempFileName creates both files empty, so if csptest writes nothing, the read
            // below returns "" and the empty-result exception follows.
            string inPath = Path.GetTempFileName();
            string outPath = Path.GetTempFileName();

            File.WriteAllText(inPath, input);

            // Вызов команды csptest.
            Process process = new Process();
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(cryptoProvider.ImagePath), "csptest.exe");
            // A null PIN becomes an empty password, and quotes are backslash-escaped so the PIN
            // stays one quoted argument: ab"c gives -password "ab\"c ".
            string passwordArgument = string.Format("-password \"{0}\" ", (certificatePin ?? string.Empty).Replace("\"", "\\\""));
            // The {0} and {4} fragments carry their own trailing spaces. With detached false this
            // gives: -sfsign -sign -in "in" -out "out" -my "thumb" -password "pin" -base64 -add.
            process.StartInfo.Arguments = string.Format("-sfsign -sign {0}-in \"{1}\" -out \"{2}\" -my \"{3}\" {4}-base64 -add",
                detached ? "-detached " : string.Empty,inPath,outPath, certificate.Thumbprint.Replace("\"", "\\\""),
                passwordArgument);
            process.EnableRaisingEvents = true;
            // The password fragment is swapped for asterisks so the PIN never reaches the log.
            _log.Debug($"Вызов криптопровайдера ({process.StartInfo.FileName}) с параметрами {process.StartInfo.Arguments.Replace(passwordArgument, "-password \"***\" ")}");
            process.Start();
            // Both redirected streams are read while csptest runs, so a full pipe cannot block it.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            // No timeout is set, so this waits for as long as csptest runs.
            process.WaitForExit();

            // Removing CRLFs joins the base64 lines into one string.
            string signedResult = File.ReadAllText(outPath)?.Replace("\r\n", "");
            // The temp files hold the data and its signature; they are not needed once read.
            File.Delete(inPath);
            File.Delete(outPath);

            using (StreamReader outputStreamReader = process.StandardOutput)
            using (StreamReader errorStreamReader = process.StandardError)
            {
                // Result blocks until each stream reaches its end; the using blocks dispose the
                // readers afterwards.
                string output = outputTask.Result;
                string error = errorTask.Result;
                _log.Debug($"Результат вызова криптопровайдера:\r\nКод возврата: {process.ExitCode}.\r\nВозвращаемые данные: {signedResult}.\r\noutput:\r\n{output}\r\nerror:\r\n{error}");
            }

            // The exit code alone does not mark failure; only an empty output file does.
            if (string.IsNullOrEmpty(signedResult))
                throw new Exception(string.Format("Ошибка при формировании данных криптопровайдером. Код возврата: {0}", process.ExitCode));

            return signedResult;
        }

        /// <summary>
        /// Same flow as SignString, except the caller's file is signed as it stands instead of a
        /// temp copy.
        /// </summary>
        public static string SignFile(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string filePath, bool detached = false)
        {
            if (cryptoProvider == null || certificate == null)
            {
                _log.Debug("Криптопровайдер или сертификат не передан в метод.");
                return null;
            }
            if (!cryptoProvider.Name.Contains("Crypto-Pro"))
            {
                _log.Debug("Криптопровайдер не Крипто ПРО! Возвращаем null.");
                return null;
            }

            string inPath = filePath;
            string outPath = Path.GetTempFileName();

            // Вызов команды csptest.
            Process process = new Process();
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(cryptoProvider.ImagePath), "csptest.exe");
            string passwordArgument = string.Format("-password \"{0}\" ", (certificatePin ?? string.Empty).Replace("\"", "\\\""));
            process.StartInfo.Arguments = string.Format("-sfsign -sign {0}-in \"{1}\" -out \"{2}\" -my \"{3}\" {4}-base64 -add",
                detached ? "-detached " : string.Empty,inPath,outPath, certificate.Thumbprint.Replace("\"", "\\\""),
                passwordArgument);                                        
            process.EnableRaisingEvents = true;
            _log.Debug($"Вызов криптопровайдера ({process.StartInfo.FileName}) с параметрами {process.StartInfo.Arguments.Replace(passwordArgument, "-password \"***\" ")}");
            process.Start();
            // Both redirected streams are read while csptest runs, so a full pipe cannot block it.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            process.WaitForExit();

            string signedResult = File.ReadAllText(outPath)?.Replace("\r\n", "");
            // The input is the caller's file and stays.
            File.Delete(outPath);

            using (StreamReader outputStreamReader = process.StandardOutput)
            using (StreamReader errorStreamReader = process.StandardError)
            {
                string output = outputTask.Result;
                string error = errorTask.Result;
                _log.Debug($"Результат вызова криптопровайдера:\r\nКод возврата: {process.ExitCode}.\r\nВозвращаемые данные: {signedResult}.\r\noutput:\r\n{output}\r\nerror:\r\n{error}");
            }

            // An empty signature file is the only failure signal, as in SignString.
            if (string.IsNullOrEmpty(signedResult))
                throw new Exception($"Ошибка при формировании данных криптопровайдером. Код возврата: {process.ExitCode}");

            return signedResult;
        }
    }
}
