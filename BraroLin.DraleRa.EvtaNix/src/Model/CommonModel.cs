/*
 * Acts as the application's shared back-end model. On construction it builds the ISMP, SUZ and EDO
 * processors from the current Settings (crypto provider, certificate, PIN and server addresses),
 * clears leftover .tmp files, and subscribes to Settings.SettingsChanged so that ISMP and SUZ are
 * rebuilt whenever settings change. Callers reach the processors through properties that throw
 * when the matching build failed. The remaining methods write marking codes and product lists to
 * CSV, either straight into a given directory or through a save dialog, and stage printed files as
 * .tmp copies before storing timestamped copies. Nested LocalPaths resolves and creates the
 * folders used throughout.
 */
using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.CrptConnector.Cryptography;
using BraroLin.DraleRa.CrptConnector.Ismp;
using BraroLin.DraleRa.CrptConnector.Suz;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Documents;

namespace BraroLin.DraleRa.EvtaNix.Model
{
    public class CommonModel
    {
        private ILog _log;

        /// <summary>
        /// Null when the last InitializeIsmp call failed; the Ismp property turns that into an
        /// exception instead of handing null to callers.
        /// </summary>
        private IsmpProcessor _ismp;
        public IsmpProcessor Ismp
        {
            get
            {
                if (_ismp == null)
                {
                    throw new Exception("ИСМП-модель не инициализирована");
                }
                return _ismp;
            }
        }

        /// <summary>
        /// Null after a failed InitializeSuz, which makes the Suz property throw.
        /// </summary>
        private SuzProcessor _suz;
        public SuzProcessor Suz
        {
            get
            {
                if (_suz == null)
                {
                    throw new Exception("СУЗ-модель не инициализирована");
                }
                return _suz;
            }
        }

        private EdoProcessor _edo;
        public EdoProcessor Edo
        {
            get
            {
                if (_edo == null)
                {
                    throw new Exception("ЭДО-модель не инициализирована");
                }
                return _edo;
            }
        }

        public string RegistrationKey = "00000000-0000-0000-0000-000000000000";

        public OperationTimeouts _timeouts = new OperationTimeouts();

        #region Initialization
        /// <summary>
        /// The settings subscription comes last, so a SettingsChanged raised while the processors
        /// are still being built cannot reach a half-built model.
        /// </summary>
        public CommonModel()
        {
            _log = LogManager.GetLogger(GetType());

            InitializeIsmp();
            InitializeSuz();
            InitializeScale();
            InitializeEdo();

            // If LocalPaths has not been touched yet, this call creates it and its folders; a
            // failure there is caught and logged inside DeleteTempararyFiles rather than escaping
            // the constructor.
            DeleteTempararyFiles();

            // SettingsChanged is reached through the type name, so it is static, and this
            // subscription keeps the instance reachable for as long as it is not removed.
            Settings.SettingsChanged += OnSettingsChanged;
        }
     
        private void InitializeIsmp()
        {
            try
            {
                // FirstOrDefault yields null when no installed provider matches the saved image
                // path, or no certificate matches the saved thumbprint; that null is passed on to
                // the processor, and anything its constructor throws lands in the catch below.
                CryptoProvider cryptoProvider = Cryptography.GetCryptoProviders().FirstOrDefault(c => c.ImagePath == Settings.Instance.SelectedCryptoProvider);
                Certificate certificate = Cryptography.GetCertificates().FirstOrDefault(c => c.Thumbprint == Settings.Instance.SelectedCertificate);

                _ismp = new IsmpProcessor(
                    cryptoProvider, 
                    certificate,
                    Settings.Instance.CertificatePin,
                    Settings.Instance.AuthServer,
                    Settings.Instance.MarkingServer,
                    Settings.Instance.KmtServer
                );
            }
            catch (Exception ex)
            {
                // Clearing the field drops a processor from an earlier successful build, so after
                // a failed re-initialization Ismp throws rather than serving one built from old
                // settings.
                _ismp = null;
                _log.Warn("Ошибка при инициализации ИСМП-модели", ex);
            }
        }

        private void InitializeEdo()
        {
            try
            {
                // Same provider and certificate lookup as for ISMP, repeated so each processor
                // reflects the settings at the moment it is built.
                CryptoProvider cryptoProvider = Cryptography.GetCryptoProviders().FirstOrDefault(c => c.ImagePath == Settings.Instance.SelectedCryptoProvider);
                Certificate certificate = Cryptography.GetCertificates().FirstOrDefault(c => c.Thumbprint == Settings.Instance.SelectedCertificate);

                _edo = new EdoProcessor(
                    cryptoProvider,
                    certificate,
                    Settings.Instance.CertificatePin,
                    Settings.Instance.EdoServer
                );
            }
            catch (Exception ex)
            {
                _log.Warn("Ошибка при инициализации ИСМП-модели", ex);
            }
        }

        private void InitializeScale()
        {
        }

        private void InitializeSuz()
        {
            try
            {
                CryptoProvider cryptoProvider = Cryptography.GetCryptoProviders().FirstOrDefault(c => c.ImagePath == Settings.Instance.SelectedCryptoProvider);
                Certificate certificate = Cryptography.GetCertificates().FirstOrDefault(c => c.Thumbprint == Settings.Instance.SelectedCertificate);

                // The product category is converted by numeric cast, so the values of the local
                // ProductCategory enum must line up with the connector's CrptProductCategory. The
                // token argument follows UseDynamicToken: false picks SuzStaticToken, true picks
                // SuzDynamicToken, and the flag itself is passed as well.
                _suz = new SuzProcessor(
                    cryptoProvider,
                    certificate,
                    Settings.Instance.CertificatePin,
                    Settings.Instance.SuzAuthServer,
                    Settings.Instance.SuzServerAddress,
                    Settings.Instance.SuzServerPort,
                    (CrptConnector.CommonModel.CrptProductCategory)Settings.Instance.SelectedProductCategory,
                    Settings.Instance.SuzOmsId,
                    Settings.Instance.UseDynamicToken == false ? Settings.Instance.SuzStaticToken : Settings.Instance.SuzDynamicToken,
                    Settings.Instance.SuzClientConnectionId,
                    Settings.Instance.UseDynamicToken
                );
                // Routes token updates raised by the processor to the settings singleton's
                // handler.
                _suz.DeviceTokenUpdated += Settings.Instance.OnDeviceTokenUpdated;
            }
            catch (Exception ex)
            {
                // As with ISMP, a failure leaves Suz throwing until a later settings change
                // rebuilds it successfully.
                _suz = null;
                _log.Warn("Ошибка при инициализации СУЗ-модели", ex);
            }
        }
        #endregion

        #region Save files operations
        /// <summary>
        /// First step of a two-step save. It copies the file into the printed-codes directory under
        /// its own name plus .tmp, overwriting an earlier copy of the same name, so staging one
        /// file repeatedly keeps only the latest version. For example, …\labels.pdf becomes
        /// labels.pdf.tmp there. Errors are logged and shown to the user, not rethrown.
        /// </summary>
        internal void SaveFileTemparary(string targetFilePath)
        {
            try
            {
                string fileName = Path.GetFileName(targetFilePath);

                string directoryPath = LocalPaths.Instance.PrintedMarkingCodesDirectory;
                string localFilePathTemp = Path.Combine(directoryPath, fileName + ".tmp");

                File.Copy(targetFilePath, localFilePathTemp, true);

                _log.Debug("Сохранен временный файл " + localFilePathTemp);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении файла " + targetFilePath + " в каталог " + LocalPaths.Instance.PrintedMarkingCodesDirectory, ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Second step. It finds the .tmp copy that SaveFileTemparary made for the same file name
        /// and copies it to a name prefixed with a second-resolution timestamp, so labels.pdf.tmp
        /// becomes "yyyy-MM-dd__HH-mm-ss labels.pdf". It must follow SaveFileTemparary, otherwise
        /// the source is missing and the copy fails. The .tmp stays until DeleteTempararyFiles runs
        /// at the next construction.
        /// </summary>
        internal void SaveFilePermanently(string targetFilePath)
        {
            try
            {
                string fileName = Path.GetFileName(targetFilePath);

                string directoryPath = LocalPaths.Instance.PrintedMarkingCodesDirectory;
                string fileNameTemp = Path.Combine(directoryPath, fileName + ".tmp");

                string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");
                string localFilePath = Path.Combine(directoryPath, timestamp + " " + fileName);

                // No overwrite flag: if the same file name is stored twice within one second, the
                // destination exists and File.Copy throws; that error is logged and shown.
                File.Copy(fileNameTemp, localFilePath);

                _log.Debug("Сохранен распечатанный файл " + localFilePath);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при преобраховании временного файла " + targetFilePath + " в постоянный", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Writes each code's Code value on its own line, with no header and no quoting, to
        /// "&lt;description&gt; &lt;timestamp&gt;.csv" inside fileDirectory; an existing file of
        /// that name is truncated. A null array or a missing directory ends in the catch, which
        /// only logs, so the caller gets no sign of failure.
        /// </summary>
        internal void SaveMarkingCodesToFile(MarkingCode[] markingCodes, string fileDirectory, string description)
        {
            // Declared outside the try so the catch can report the path; it is still empty if the
            // failure comes before the name is built.
            var targetFilePath = string.Empty;

            try
            {
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");
                targetFilePath = Path.Combine(fileDirectory, description + " " + timestamp + ".csv");

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    foreach (var markingCode in markingCodes)
                    {
                        streamWriter.WriteLine(markingCode.Code);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
            }
        }

        /// <summary>
        /// Same output shape as SaveMarkingCodesToFile, but reads MarkingCode from each Code
        /// entity; an empty list still produces an empty file.
        /// </summary>
        internal void SaveCodesToFile(List<Code> codes, string fileDirectory, string description)
        {
            var targetFilePath = string.Empty;

            try
            {
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");
                targetFilePath = Path.Combine(fileDirectory, description + " " + timestamp + ".csv");

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    foreach (var code in codes)
                    {
                        streamWriter.WriteLine(code.MarkingCode);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
            }
        }

        /// <summary>
        /// Asks for a path through a save dialog preset to "&lt;description&gt;
        /// &lt;timestamp&gt;.csv", then writes full records through CsvHelper.
        /// CodeDto.FromModelList converts the entities, and WriteRecords emits a header row
        /// followed by one row per DTO.
        /// </summary>
        internal void SaveFullCodesToFile(List<Code> codes, string fileDirectory, string description)
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = "Сохранить КМ";
            saveFileDialog.FileName = description + " " + timestamp + ".csv";

            // Cancel returns without writing anything or reporting to the user.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            
            string targetFilePath = string.Empty;

            try
            {
                targetFilePath = saveFileDialog.FileName;

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    using (var csv = new CsvHelper.CsvWriter(streamWriter))
                    {
                        // A semicolon replaces CsvHelper's default comma, and the writer quotes
                        // any field that contains a semicolon.
                        csv.Configuration.Delimiter = ";";
                        
                        var dtos = CodeDto.FromModelList(codes);

                        csv.WriteRecords(dtos);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Dialog-driven variant of SaveCodesToFile: same one-code-per-line output, but the user
        /// picks the path and errors are also shown in a message box.
        /// </summary>
        internal void SaveCrptCodesToFile(List<Code> codes, string fileDirectory, string description)
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = "Сохранить КМ";
            saveFileDialog.FileName = description + " " + timestamp + ".csv";

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            string targetFilePath = string.Empty;

            try
            {
                targetFilePath = saveFileDialog.FileName;

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    foreach (var code in codes)
                    {
                        streamWriter.WriteLine(code.MarkingCode);
                    }

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Unlike the other exports, writes every code onto one single line after the fixed prefix
        /// "1,КИЗ", each as its own comma-separated field.
        /// </summary>
        internal void SaveEdoCodesToFile(List<Code> codes, string fileDirectory, string description)
        {
            string targetFilePath = string.Empty;

            string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = "Сохранить КМ";
            saveFileDialog.FileName = description + " " + timestamp + ".csv";

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            try
            {
                targetFilePath = saveFileDialog.FileName;

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    string data = "1,КИЗ";

                    foreach (var code in codes)
                    {
                        // Each code is wrapped in double quotes with embedded quotes doubled.
                        // Example: codes AB"1 and CD2 give 1,КИЗ,"AB""1","CD2"; an empty list
                        // gives just the prefix.
                        data += ",\"" + code.MarkingCode.Replace("\"", "\"\"") + "\"";
                    }

                    streamWriter.WriteLine(data);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// After the user picks a path, loads all products of type T in categoryId from
        /// ProductsService and writes them with CsvHelper, using ';' as the delimiter and the
        /// public properties of T as columns. The query runs inside the try, so a database error is
        /// logged and shown like a file error.
        /// </summary>
        internal void SaveNomenclatureToFile<T>(int categoryId, string fileDirectory, string description)
        {
            string targetFilePath = string.Empty;

            string timestamp = DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss");

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = "Сохранить КМ";
            saveFileDialog.FileName = description + " " + timestamp + ".csv";

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            try
            {
                targetFilePath = saveFileDialog.FileName;

                // Materialized before the StreamWriter is opened, so a failing query aborts before
                // the target file is created or truncated.
                var nomenclatures = ProductsService.GetProductsByCategory<T>(categoryId).ToList<T>();

                using (StreamWriter streamWriter = new StreamWriter(targetFilePath))
                {
                    using (var csv = new CsvHelper.CsvWriter(streamWriter))
                    {
                        csv.Configuration.Delimiter = ";";

                        csv.WriteRecords(nomenclatures);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении КМ в файл (" + targetFilePath + ")", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Removes every *.tmp file in the printed-codes directory, that is, staged copies from
        /// SaveFileTemparary still present. A missing directory is a silent no-op. Files are
        /// deleted one at a time; the first failure stops the loop, leaves the rest in place, skips
        /// the count message and is only logged.
        /// </summary>
        internal void DeleteTempararyFiles()
        {
            try
            {
                var directoryPath = LocalPaths.Instance.PrintedMarkingCodesDirectory;

                if (!Directory.Exists(directoryPath))
                {
                    return;
                }

                var files = Directory.GetFiles(LocalPaths.Instance.PrintedMarkingCodesDirectory, "*.tmp");

                files.ToList().ForEach(filePath => File.Delete(filePath));

                _log.Debug($"Удалено временных файлов: {files.Length}");
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при удалении временных файлов", ex);
            }
        }
        #endregion

        #region Events Handlers
        /// <summary>
        /// Rebuilds only ISMP and SUZ from the new settings; the EDO processor keeps the provider,
        /// certificate and server it was given in the constructor.
        /// </summary>
        private void OnSettingsChanged()
        {
            InitializeIsmp();
            InitializeSuz();
        }
        #endregion

        #region Open directories
        /// <summary>
        /// Each Open method passes a directory path to Process.Start; any exception, such as one
        /// for a folder that does not exist (Docs and Samples are never created by LocalPaths), is
        /// logged and shown to the user.
        /// </summary>
        internal void OpenPrintedMarkingCodes()
        {
            try
            {
                Process.Start(LocalPaths.Instance.PrintedMarkingCodesDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с распечатанными КМ", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        internal void OpenReceivedMarkingCodes()
        {
            try
            {
                Process.Start(LocalPaths.Instance.ReceivedMarkingCodesDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с полученными из СУЗ КМ", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        internal void OpenDocumentation()
        {
            try
            {
                Process.Start(LocalPaths.Instance.DocumentationDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с документацией", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }

        internal void OpenSamples()
        {
            try
            {
                Process.Start(LocalPaths.Instance.SamplesDirectory);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при открытии каталога с примерами", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Three public counters that all start at zero; in this file they are only created, once
        /// per CommonModel in _timeouts, and never read or changed.
        /// </summary>
        public class OperationTimeouts
        {
            public long lastPingTime = 0;
            public long lastBufferTime = 0;
            public long lastRecipietTime = 0;
        }

        /// <summary>
        /// Lazily created singleton of file-system locations. The first Instance read runs the
        /// private constructor, which computes every path and creates the writable folders, so that
        /// read can throw IO or permission errors. After that the paths are fixed, except
        /// DxTemplatesDirectory, which follows the current product category.
        /// </summary>
        public class LocalPaths
        {
            private static LocalPaths _instance;

            private string _dxShoesTemplatesDirectory;
            private string _dxClothesTemplatesDirectory;
            private string _dxTiresTemplatesDirectory;
            private string _dxMilkTemplatesDirectory;
            private string _dxWaterTemplatesDirectory;
            private string _dxPerfumTemplatesDirectory;
            private string _dxBeerTemplatesDirectory;
            private string _dxWheelchairsTemplatesDirectory;
            private string _dxBioTemplatesDirectory;
            private string _dxAntisepticTemplatesDirectory;

            public static LocalPaths Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new LocalPaths();
                    }

                    return _instance;
                }
            }

            public string ExeDirectory { get; }

            /// <summary>
            /// Recomputed on every read from Settings.Instance.SelectedProductCategory; a category
            /// with no case here returns an empty string, which callers combining paths must
            /// handle. Clothes maps to the DxTemplates\Lp folder.
            /// </summary>
            public string DxTemplatesDirectory
            {
                get
                {
                    string result = string.Empty;

                    switch (Settings.Instance.SelectedProductCategory)
                    {
                        case ProductCategory.Shoes:
                            result = _dxShoesTemplatesDirectory;
                            break;
                        case ProductCategory.Clothes:
                            result = _dxClothesTemplatesDirectory;
                            break;
                        case ProductCategory.Tires:
                            result = _dxTiresTemplatesDirectory;
                            break;
                        case ProductCategory.Milk:
                            result = _dxMilkTemplatesDirectory;
                            break;
                        case ProductCategory.Water:
                            result = _dxWaterTemplatesDirectory;
                            break;
                        case ProductCategory.Perfum:
                            result = _dxPerfumTemplatesDirectory;
                            break;
                        case ProductCategory.Beer:
                            result = _dxBeerTemplatesDirectory;
                            break;
                        case ProductCategory.Wheelchairs:
                            result = _dxWheelchairsTemplatesDirectory;
                            break;
                        case ProductCategory.Bio:
                            result = _dxBioTemplatesDirectory;
                            break;
                        case ProductCategory.Antiseptic:
                            result = _dxAntisepticTemplatesDirectory;
                            break;
                    }

                    return result;
                }
            }

            public string PrintedMarkingCodesDirectory { get; }
            public string ExportMarkingCodesDirectory { get; }

            public string EdoDocumentsDirectory { get; }

            public string EdoTemplatesDirectory { get; }

            public string ReceivedMarkingCodesDirectory { get; }

            public string DocumentationDirectory { get; }
            public string SamplesDirectory { get; }

            public string CurrentUserLicenses { get; }
            public string AllUsersLicenses { get; }

            public string LogFile { get; }

            public string SettingsFile { get; }

            private LocalPaths()
            {
                // The directory of the module holding this code is the base for the template, Docs
                // and Samples paths; Docs and Samples sit one level above it through "..".
                string path = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;

                string appdataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                ExeDirectory = Path.GetDirectoryName(path);
                _dxShoesTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Shoes");
                EdoTemplatesDirectory = Path.Combine(ExeDirectory, @"EdoTemplates");
                _dxClothesTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Lp");
                _dxTiresTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Tires");
                _dxMilkTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Milk");
                _dxWaterTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Water");
                _dxPerfumTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Perfum");
                _dxBeerTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Beer");
                _dxWheelchairsTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Wheelchairs");
                _dxBioTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Bio");
                _dxAntisepticTemplatesDirectory = Path.Combine(ExeDirectory, @"DxTemplates\Antiseptic");

                // Per-user writable data goes under the roaming ApplicationData folder; only
                // AllUsersLicenses uses the machine-wide CommonApplicationData.
                ExportMarkingCodesDirectory = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\ExportMarkingCodes");
                EdoDocumentsDirectory = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\EdoDocuments");
                PrintedMarkingCodesDirectory = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\PrintedMarkingCodes");
                ReceivedMarkingCodesDirectory = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\ReceivedMarkingCodes");
                DocumentationDirectory = Path.Combine(ExeDirectory, @"..\Docs");
                SamplesDirectory = Path.Combine(ExeDirectory, @"..\Samples");
                CurrentUserLicenses = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\Licenses");
                AllUsersLicenses = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"BRAROLIN\IXBENIA Marking\Licenses");
                LogFile = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\Logs\CsmAppLog.txt");
                SettingsFile = Path.Combine(appdataDirectory, @"BRAROLIN\IXBENIA Marking\CsmSettings.xml");

                // CreateDirectory does nothing for folders that already exist, and the template,
                // Docs and Samples folders are not created here. A failure, for example on the
                // machine-wide licence folder, propagates out of Instance before _instance is
                // assigned, so the next read retries.
                Directory.CreateDirectory(PrintedMarkingCodesDirectory);
                Directory.CreateDirectory(ExportMarkingCodesDirectory);
                Directory.CreateDirectory(EdoDocumentsDirectory);
                Directory.CreateDirectory(ReceivedMarkingCodesDirectory);
                Directory.CreateDirectory(CurrentUserLicenses);
                Directory.CreateDirectory(AllUsersLicenses);
            }
        }
        #endregion
    }
}
