/*
 * Holds the application's persisted configuration as one lazily created shared object. The first
 * read of Instance constructs it and calls Load, which deserializes the settings file and copies
 * each property onto that object. Save writes the same shared object back to the file and then
 * raises the static SettingsChanged event. OnDeviceTokenUpdated puts a new token into the static
 * or dynamic slot and then saves. The nested MarkingTemplate is stored as SelectedTemplate and
 * works out its template file name from its category and display name, and Load and Save report
 * failures through the log and an error message instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using log4net;
using static BraroLin.DraleRa.EvtaNix.Model.CommonModel;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.EvtaNix.Model
{
    public class Settings
    {
        private ILog _log;
        /// <summary>
        /// Set once by the Instance getter. Save serializes this field, not the object it is called
        /// on.
        /// </summary>
        private static Settings _instance;
        
        public static Settings Instance
        {
            get
            {
                // _instance is assigned before Load runs and whatever Load does is kept. A missing
                // or unreadable file therefore leaves an object with defaults (null strings,
                // false, 0, each enum's zero value), and Load is not tried again on later reads.
                if (_instance == null)
                {
                    _instance = new Settings();
                    _instance.Load();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A selectable marking template. Only ProductCategory and DisplayName are public
        /// read-write and stored. FileName has no setter, is marked XmlIgnore and is recomputed
        /// after loading.
        /// </summary>
        public class MarkingTemplate : IDisplayable
        {
            /// <summary>
            /// Cached format pattern into which DisplayName is placed as argument 0. It is private,
            /// so it is not stored, and it is empty until FileName is first read.
            /// </summary>
            private string _templateFileNameFormat;

            public ProductCategory ProductCategory { get; set; }
            public string DisplayName { get; set; }
            [XmlIgnore]
            public string FileName
            {
                get
                {
                    // The pattern is resolved once per object and then kept, so changing
                    // ProductCategory after the first read does not change FileName. If no branch
                    // matches the category, the field stays null, the lookup repeats on every
                    // read, and string.Format throws ArgumentNullException.
                    if (string.IsNullOrEmpty(_templateFileNameFormat))
                        SetTemplateFileNameFormat();
                    // If the pattern were "{0}.frx" and DisplayName "Standard", FileName would be
                    // "Standard.frx".
                    return string.Format(_templateFileNameFormat, DisplayName);
                }
            }

            /// <summary>
            /// The parameterless constructor lets the deserializer recreate SelectedTemplate before
            /// filling its properties from the file.
            /// </summary>
            public MarkingTemplate() { }
            /// <summary>
            /// Единый конструктор для того чтобы конструировать шаблоны из кода
            /// </summary>
            /// <param name="productCategory">Категория товара</param>
            /// <param name="displayName">Название шаблона для отображения на кнопке в списке</param>
            public MarkingTemplate(ProductCategory productCategory, string displayName)
            {
                ProductCategory = productCategory;
                DisplayName = displayName;
            }

            /// <summary>
            /// Covers ten categories through an if/else chain. A new ProductCategory needs its own
            /// branch here, otherwise FileName hits the null-pattern case above.
            /// </summary>
            private void SetTemplateFileNameFormat()
            {
                // Every category has its own format, looked up from Consts.MarkingTemplate.
                if (ProductCategory == ProductCategory.Shoes)
                    _templateFileNameFormat = Consts.MarkingTemplate.ShoesTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Clothes)
                    _templateFileNameFormat = Consts.MarkingTemplate.ClothesTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Tires)
                    _templateFileNameFormat = Consts.MarkingTemplate.TiresTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Milk)
                    _templateFileNameFormat = Consts.MarkingTemplate.MilkTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Water)
                    _templateFileNameFormat = Consts.MarkingTemplate.WaterTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Perfum)
                    _templateFileNameFormat = Consts.MarkingTemplate.PerfumTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Beer)
                    _templateFileNameFormat = Consts.MarkingTemplate.BeerTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Wheelchairs)
                    _templateFileNameFormat = Consts.MarkingTemplate.WheelchairsTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Bio)
                    _templateFileNameFormat = Consts.MarkingTemplate.BioTemplateFileNameFormat;
                else if (ProductCategory == ProductCategory.Antiseptic)
                    _templateFileNameFormat = Consts.MarkingTemplate.AntisepticTemplateFileNameFormat;
            }
        }

        public string Inn { get; set; }

        public DateTime? MarkingDate { get; set; }

        public string CompanyInfo { get; set; }

        public string ProducerInfo { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string SelectedPrinterName { get; set; }

        public ProductCategory SelectedProductCategory { get; set; }
        
        public MarkingTemplate SelectedTemplate { get; set; }
        
        public Mode WorkingMode { get; set; }
        
        /// <summary>
        /// Генерировать коды как для остатков
        /// </summary>
        public bool MarkNomenclatureAsRemains { get; set; }

        public string SelectedCryptoProvider { get; set; }
        
        public string SelectedCertificate { get; set; }
        
        public string CertificatePin { get; set; }
        
        public string AuthServer { get; set; }
        
        public string KmtServer { get; set; }

        public string EdoServer { get; set; }
        
        public string MarkingServer { get; set; }

        public string SuzServerAddress { get; set; }

        public string SuzServerPort { get; set; }

        public string SuzOmsId { get; set; }

        public string SuzStaticToken { get; set; }

        public string SuzDynamicToken { get; set; }

        public string SuzClientConnectionId { get; set; }

        public string SuzAuthServer { get; set; }

        /// <summary>
        /// Decides which of SuzDynamicToken or SuzStaticToken OnDeviceTokenUpdated overwrites. The
        /// other one is left untouched.
        /// </summary>
        public bool UseDynamicToken { get; set; }

        public int ScaleTypeId { get; set; }
        
        public string ScaleComPort { get; set; }

        public string ScanerComPort { get; set; }
        
        public string ApplicatorComPort { get; set; }
        
        public string StreamScanerComPort { get; set; }

        public string AdminPassword { get; set; }
        
        public bool UseEthernetPrinter { get; set; }
        
        public string EthernetPrinterIp { get; set; }

        /// <summary>
        /// Static, so subscribers need no reference to the instance. It is raised only after Save
        /// has written and closed the file without an exception.
        /// </summary>
        internal static event Action SettingsChanged;
        
        /// <summary>
        /// Private, so outside code obtains settings only through Instance, which also performs the
        /// single Load.
        /// </summary>
        private Settings()
        {
            _log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Overwrites the whole file in UTF-8 (append is false), so every property is written on
        /// each save. If writing, serializing or a SettingsChanged handler throws, it logs the
        /// error, shows a message and returns false.
        /// </summary>
        internal bool Save()
        {
            try
            {
                _log.Debug("Сохранение настроек");
                using (var writer = new StreamWriter(LocalPaths.Instance.SettingsFile, false, Encoding.UTF8))
                {
                    writer.Write(Utils.Serialize(_instance));
                    writer.Flush();
                    writer.Close();
                }
                // Raised after the using block has closed the writer, so a handler that rereads
                // the settings file would see the new content.
                SettingsChanged?.Invoke();
                _log.Debug("Настройки сохранены");
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении настроек", ex);
                Utils.ShowErrorMessage($"Ошибка при сохранении настроек: { ex.Message }", "Ошибка");
                return false;
            }
        }

        /// <summary>
        /// Stores the token in memory and saves at once. Save's bool is not checked, so on failure
        /// the token stays in memory only and Save has already shown the error.
        /// </summary>
        public void OnDeviceTokenUpdated(string token)
        {
            if (UseDynamicToken)
            {
                SuzDynamicToken = token;
            }
            else
            {
                SuzStaticToken = token;
            }
            Save();
        }

        /// <summary>
        /// Called only from the Instance getter. A missing file logs a warning and leaves all
        /// defaults. Otherwise the file is parsed into a separate Settings object and each property
        /// is copied over by hand. A newly added property must also be added to this list, or it
        /// will be saved but come back as its default after a restart. Exceptions are logged and
        /// shown, never rethrown.
        /// </summary>
        private void Load()
        {
            try
            {
                _log.Debug("Загрузка настроек");
                if (!File.Exists(LocalPaths.Instance.SettingsFile))
                {
                    _log.Warn($"Отсутствует файл настроек { LocalPaths.Instance.SettingsFile }");
                    return;
                }
                using (var reader = new StreamReader(LocalPaths.Instance.SettingsFile, Encoding.UTF8))
                {
                    // Parsing finishes before any copying, so a parse failure leaves every
                    // property at its default. Should Deserialize return null, the first copy
                    // throws and likewise nothing is copied.
                    var settings = Utils.Deserialize<Settings>(reader.ReadToEnd());
                    Inn = settings.Inn;
                    MarkingDate = settings.MarkingDate;
                    SelectedPrinterName = settings.SelectedPrinterName;
                    SelectedProductCategory = settings.SelectedProductCategory;
                    SelectedTemplate = settings.SelectedTemplate;
                    WorkingMode = settings.WorkingMode;
                    MarkNomenclatureAsRemains = settings.MarkNomenclatureAsRemains;
                    SelectedCryptoProvider = settings.SelectedCryptoProvider;
                    SelectedCertificate = settings.SelectedCertificate;
                    CertificatePin = settings.CertificatePin;
                    AuthServer = settings.AuthServer;
                    MarkingServer = settings.MarkingServer;
                    SuzServerAddress = settings.SuzServerAddress;
                    SuzServerPort = settings.SuzServerPort;
                    SuzOmsId = settings.SuzOmsId;
                    SuzStaticToken = settings.SuzStaticToken;
                    SuzDynamicToken = settings.SuzDynamicToken;
                    SuzClientConnectionId = settings.SuzClientConnectionId;
                    SuzAuthServer = settings.SuzAuthServer;
                    UseDynamicToken = settings.UseDynamicToken;
                    ScanerComPort = settings.ScanerComPort;
                    ScaleComPort = settings.ScaleComPort;
                    ApplicatorComPort = settings.ApplicatorComPort;
                    CompanyInfo = settings.CompanyInfo;
                    ScaleTypeId = settings.ScaleTypeId;
                    KmtServer = settings.KmtServer;
                    EdoServer = settings.EdoServer;
                    AdminPassword = settings.AdminPassword;
                    ProducerInfo = settings.ProducerInfo;
                    Email = settings.Email;
                    Phone = settings.Phone;
                    StreamScanerComPort = settings.StreamScanerComPort;
                    UseEthernetPrinter = settings.UseEthernetPrinter;
                    EthernetPrinterIp = settings.EthernetPrinterIp;
                }
                _log.Debug("Настройки загружены");
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при чтении настроек", e);
                Utils.ShowErrorMessage($"Ошибка при чтении настроек: { e.Message }", "Ошибка");
            }
        }
    }
}
