/*
 * A WPF view model runs a window that prints marking-code labels. It holds the selected category,
 * pack type, product and template, plus the parameters for each mode, and prints when a weight
 * arrives. The constructor sets mode flags from the marking mode and loads categories, products,
 * codes and templates in dependency order. It also starts scanner tasks and a TCP listener task.
 * Selection changes cascade from category or pack type to the product list, then to product
 * properties, codes and counters. Setting ScaleWeight checks free codes and the weight range, then
 * runs printing and a counter refresh through the Dispatcher.
 */
using CsvHelper.Configuration;
using DevExpress.XtraReports.UI;
using log4net;
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model.Print;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.View;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;
using TemplateInfo = BraroLin.DraleRa.EvtaNix.Model.Settings.MarkingTemplate;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    public partial class DemoMilkViewModel : DependencyObject, INotifyPropertyChanged
    {
        private ILog _log;
        private CommonModel _model;
        /// <summary>
        /// Refilled from ProductsService for the selected category on every print in
        /// OnPrepareToPrint.
        /// </summary>
        private List<CrptNomenclatureBase> _crptNomenclatures;
        /// <summary>
        /// Holds the stickers of the last print; OnPrepareToPrint forces them into a list and binds
        /// that list as the report data source.
        /// </summary>
        private IEnumerable<MarkingStickerBase> _stickers;
        /// <summary>
        /// These are public fields, not properties. The constructor creates the source and copies
        /// its token into _token, so cancelling _cancelTokenSource is what signals code holding
        /// _token.
        /// </summary>
        public System.Threading.CancellationTokenSource _cancelTokenSource;
        public System.Threading.CancellationToken _token;
        private string _scaleComPort;
        private string _scanerComPort;
        private string _streamScanerComPort;
        private string _applicatorComPort;
        private int _countToPrint;
        private float _minWeight;
        private string _autoMarkingButtonText;
        private int _freeCodesCount;
        private int _printedCodesCount;
        private int _verifiedCodesCount;
        /// <summary>
        /// The scanner tasks and their CasScale readers exist only when the matching port is
        /// configured, so these fields may be null.
        /// </summary>
        private Task _scaleTask;
        private Task _scanerTask;
        private Task _streamScanerTask;
        private Task _tcpTask;
        /// <summary>
        /// volatile makes every read and write of these flags go to memory, so a thread other than
        /// the one that set a flag sees its current value.
        /// </summary>
        private volatile bool _isAutoMarking;
        private volatile bool _isMultiprint;
        private volatile bool _isAutoMarkingMode;
        private volatile bool _isWeightProduct;
        private Util.Scale.CasScale _casScale;
        private Util.Scale.CasScale _scaner;
        private Util.Scale.CasScale _streamScaner;
        private List<MarkingCode> _markingCodes;
        private TcpListener _tcpServer;
        private double testWeight;
        private float _price;
        private DateTime _productCreatedOn;
        private DateTime _productExpireDate;
        private string _demoMarkingLog;
        /// <summary>
        /// Holds the weight already multiplied by 1000, because the ScaleWeight setter stores value
        /// * 1000d and the getter returns this field unchanged.
        /// </summary>
        private double scaleWeight;

        /// <summary>
        /// MinWeight and MaxWeight are in the same unit as the value passed to ScaleWeight and are
        /// multiplied by 1000 before comparing. MinWeight starts at 0 and MaxWeight at 6.0, so with
        /// the defaults any reading of 6.0 or more is rejected.
        /// </summary>
        private float _maxWeight = 6.0F;
        private string _shiftNumber = "";
        /// <summary>
        /// Reset from the selected product in OnChangeProduct; it keeps its last value when no
        /// product is selected.
        /// </summary>
        private volatile int _multiplier = 1;
        private string _productGost = "";
        private string _productCountry = "";
        private string _productCompanyInfo = "";
        private string _packerName = "";

        public string ScaleComPort
        {
            get { return _scaleComPort; }
            set
            {
                _scaleComPort = value;
                OnPropertyChanged("ScaleComPort");
            }
        }

        public string ScanerComPort
        {
            get { return _scanerComPort; }
            set
            {
                _scanerComPort = value;
                OnPropertyChanged("ScanerComPort");
            }
        }

        public string StreamScanerComPort
        {
            get { return _streamScanerComPort; }
            set
            {
                _streamScanerComPort = value;
                OnPropertyChanged("StreamScanerComPort");
            }
        }

        public string ApplicatorComPort
        {
            get { return _applicatorComPort; }
            set
            {
                _applicatorComPort = value;
                OnPropertyChanged("ApplicatorComPort");
            }
        }

        /// <summary>
        /// Upper limit on codes taken per print in every mode except 3. Take returns fewer when
        /// fewer free codes exist, and 0 selects no codes at all.
        /// </summary>
        public int CountToPrint
        {
            get { return _countToPrint; }
            set
            {
                _countToPrint = value;
                OnPropertyChanged("CountToPrint");
            }
        }

        public float MinWeight
        {
            get { return _minWeight; }
            set
            {
                _minWeight = value;
                OnPropertyChanged("MinWeight");
            }
        }

        public float MaxWeight
        {
            get { return _maxWeight; }
            set
            {
                _maxWeight = value;
                OnPropertyChanged("MaxWeight");
            }
        }

        public string AutoMarkingButtonText
        {
            get { return _autoMarkingButtonText; }
            set
            {
                _autoMarkingButtonText = value;
                OnPropertyChanged("AutoMarkingButtonText");
            }
        }

        public int FreeCodesCount
        {
            get { return _freeCodesCount; }
            set
            {
                _freeCodesCount = value;
                OnPropertyChanged("FreeCodesCount");
            }
        }

        public int PrintedCodesCount
        {
            get { return _printedCodesCount; }
            set
            {
                _printedCodesCount = value;
                OnPropertyChanged("PrintedCodesCount");
            }
        }

        public int VerifiedCodesCount
        {
            get { return _verifiedCodesCount; }
            set
            {
                _verifiedCodesCount = value;
                OnPropertyChanged("VerifiedCodesCount");
            }
        }

        public bool IsAutoMarking
        {
            get { return _isAutoMarking; }
            set
            {
                _isAutoMarking = value;
                OnPropertyChanged("IsAutoMarking");
            }
        }

        /// <summary>
        /// Derived only from MarkingMode, where 3 means transport marking. The setter only
        /// notifies.
        /// </summary>
        public bool IsTransportMarking
        {
            get
            {
                if (MarkingMode == 3)
                {
                    return true;
                }
                return false;
            }
            set
            {
                OnPropertyChanged("IsTransportMarking");
            }
        }

        public bool IsMultiprint
        {
            get { return _isMultiprint; }
            set
            {
                _isMultiprint = value;
                OnPropertyChanged("IsMultiprint");
            }
        }

        /// <summary>
        /// True only for category 4 when the product's nomenclature item has IsVarQuantity exactly
        /// "ДА" or "true", so other spellings or letter case count as false. The null-conditional
        /// covers a missing product, but SelectedCategory must already be set. The setter stores
        /// nothing and only raises the notification, so bindings re-read the getter.
        /// </summary>
        public bool IsVarQuantity
        {
            get
            {
                if (SelectedCategory.Id == 4)
                {
                    if (SelectedAviableProduct?.NomenclatureItem.IsVarQuantity == "ДА" || SelectedAviableProduct?.NomenclatureItem.IsVarQuantity == "true")
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            set
            {
                OnPropertyChanged("IsVarQuantity");
            }
        }

        /// <summary>
        /// Setting this copies the value into IsWeightProduct unless Settings.Instance.ScaleTypeId
        /// is 4. It also recomputes IsMultiprint.
        /// </summary>
        public bool IsAutoMarkingMode
        {
            get { return _isAutoMarkingMode; }
            set
            {
                _isAutoMarkingMode = value;
                if (Settings.Instance.ScaleTypeId != 4)
                {
                    IsWeightProduct = value;
                }
                // Reads the property back, so the field must be assigned first. IsMultiprint
                // becomes true only when auto mode is off and MarkingMode is 0.
                IsMultiprint = !IsAutoMarkingMode & MarkingMode == 0;
                OnPropertyChanged("IsAutoMarkingMode");
            }
        }

        public bool IsWeightProduct
        {
            get { return _isWeightProduct; }
            set
            {
                _isWeightProduct = value;
                OnPropertyChanged("IsWeightProduct");
            }
        }

        /// <summary>
        /// True for category ids 4, 5 and 7; the single | evaluates all three comparisons and gives
        /// the same result as ||. The setter is empty, so values assigned through bindings are
        /// discarded and nothing is notified.
        /// </summary>
        public bool IsWeightProductCategory
        {
            get
            {
                if (SelectedCategory.Id == 4 | SelectedCategory.Id == 5 | SelectedCategory.Id == 7)
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        public double TestWeight
        {
            get { return testWeight; }
            set
            {
                testWeight = value;
                OnPropertyChanged("TestWeight");
            }
        }

        public string ShiftNumber
        {
            get { return _shiftNumber; }
            set
            {
                _shiftNumber = value;
                OnPropertyChanged("ShiftNumber");
            }
        }

        public float Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        public int Multiplier
        {
            get { return _multiplier; }
            set
            {
                _multiplier = value;
                OnPropertyChanged("Multiplier");
            }
        }

        public DateTime ProductCreatedOn
        {
            get { return _productCreatedOn; }
            set
            {
                _productCreatedOn = value;
                OnPropertyChanged("ProductCreatedOn");
            }
        }

        public DateTime ProductExpireDate
        {
            get { return _productExpireDate; }
            set
            {
                _productExpireDate = value;
                OnPropertyChanged("ProductExpireDate");
            }
        }

        public string ProductGost
        {
            get { return _productGost; }
            set
            {
                _productGost = value;
                OnPropertyChanged("ProductGost");
            }
        }

        public string ProductCountry
        {
            get { return _productCountry; }
            set
            {
                _productCountry = value;
                OnPropertyChanged("ProductCountry");
            }
        }

        public string ProductCompanyInfo
        {
            get { return _productCompanyInfo; }
            set
            {
                _productCompanyInfo = value;
                OnPropertyChanged("ProductCompanyInfo");
            }
        }

        /// <summary>
        /// True for category ids 4 or 9. Like IsWeightProductCategory, it has an empty setter and
        /// raises no change notification of its own.
        /// </summary>
        public bool IsMilk
        {
            get
            {
                if (SelectedCategory.Id == 4 || SelectedCategory.Id == 9)
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        public string PackerName
        {
            get { return _packerName; }
            set
            {
                _packerName = value;
                OnPropertyChanged("PackerName");
            }
        }

        public string DemoMarkingLog
        {
            get { return _demoMarkingLog; }
            set
            {
                _demoMarkingLog = value;
                OnPropertyChanged("DemoMarkingLog");
            }
        }

        /// <summary>
        /// The getter returns the scaled value. The setter stores the value times 1000 and notifies
        /// first. It then refuses to print while FreeCodesCount is 0, showing an error and writing
        /// the same text to DemoMarkingLog.
        /// </summary>
        public double ScaleWeight
        {
            get { return scaleWeight; }
            set
            {
                scaleWeight = value * 1000d;
                OnPropertyChanged("ScaleWeight");
                if (_freeCodesCount == 0)
                {
                    Utils.ShowErrorMessage("В базе нет кодов маркировки доступных для нанесения, завершите сеанс и отправьте отчет о нанесении КМ", "Нет доступных КМ");
                    DemoMarkingLog = "В базе нет кодов маркировки доступных для нанесения, завершите сеанс и отправьте отчет о нанесении КМ";
                    return;
                }
                // Both bounds are exclusive and scaled the same way. Example: with MinWeight 0.5
                // and MaxWeight 6.0, a value of 0.75 is stored as 750 and printed. A value of 0.5
                // is stored as 500 and rejected, because 500 is not greater than 500, and 6.0
                // fails the upper bound the same way.
                if (scaleWeight > MinWeight * 1000f & scaleWeight < MaxWeight * 1000f)
                {
                    // Dispatcher.Invoke runs printing and then the counter refresh synchronously
                    // on the thread that owns this object, even when the setter is called from
                    // another thread. UpdateMcCounters runs even after a failed print, because
                    // OnPrepareToPrint reloads codes and counters only on success.
                    Dispatcher.Invoke(new Action(() => { OnPrepareToPrint(); }));
                    Dispatcher.Invoke(new Action(() => { UpdateMcCounters(); }));
                    return;
                }
                // An out-of-range reading prints nothing, and the message shows the scaled value,
                // so a reading of 0.3 appears as 300.
                Utils.ShowErrorMessage("Значение веса : " + scaleWeight.ToString() + " не соответствует заданному интервалу", "Ошибка взвешивания");
                DemoMarkingLog = "Значение веса : " + scaleWeight.ToString() + " не соответствует заданному интервалу";
            }
        }

        /// <summary>
        /// Each registration name matches its CLR wrapper's name; for example, PackTypeProperty is
        /// registered as "SelectedPackType" and CodesProperty as "MarkingCodes". XAML bindings and
        /// change notification use these names, so renaming a wrapper means changing the matching
        /// string too.
        /// </summary>
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty GroupParametersProperty =
            DependencyProperty.Register("GroupParameters", typeof(GroupMarkingParameters), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SSCCParametersProperty =
            DependencyProperty.Register("SSCCParameters", typeof(SSCCMarkingParameters), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty MKParametersProperty =
            DependencyProperty.Register("MKParameters", typeof(MKMarkingParameters), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSSCCMarkingProperty =
            DependencyProperty.Register("IsSSCCMarking", typeof(bool), typeof(DemoMilkViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsAviableAutoMarkingProperty =
            DependencyProperty.Register("IsAviableAutoMarking", typeof(bool), typeof(DemoMilkViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsGroupMarkingProperty =
            DependencyProperty.Register("IsGroupMarking", typeof(bool), typeof(DemoMilkViewModel), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to 0 until the constructor assigns the mode. IsTransportMarking, IsMultiprint,
        /// product and code loading, and printing all branch on it.
        /// </summary>
        public static readonly DependencyProperty MarkingModeProperty =
            DependencyProperty.Register("MarkingMode", typeof(int), typeof(DemoMilkViewModel), new PropertyMetadata(0));
        public static readonly DependencyProperty PackTypesProperty =
            DependencyProperty.Register("PackTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty PackTypeProperty =
            DependencyProperty.Register("SelectedPackType", typeof(MarkingParameterDto), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty DemoStatusBarValueProperty =
            DependencyProperty.Register("DemoStatusBarValue", typeof(string), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedProductPropertiesProperty =
            DependencyProperty.Register("SelectedProductProperties", typeof(ObservableCollection<ProductPropertyDto>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty AviableProductProperty =
            DependencyProperty.Register("SelectedAviableProduct", typeof(Product), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty AviableProductsProperty =
            DependencyProperty.Register("AviableProducts", typeof(ObservableCollection<Product>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CategoryProperty =
            DependencyProperty.Register("SelectedCategory", typeof(ProductCategory), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CategoriesProperty =
            DependencyProperty.Register("Categories", typeof(ObservableCollection<ProductCategory>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty TemplatesProperty =
            DependencyProperty.Register("Templates", typeof(ObservableCollection<TemplateInfo>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedTemplateProperty =
            DependencyProperty.Register("SelectedTemplate", typeof(TemplateInfo), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CodesProperty =
            DependencyProperty.Register("MarkingCodes", typeof(ObservableCollection<Code>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty AggregatedMarkingCodesProperty =
            DependencyProperty.Register("AggregatedMarkingCodes", typeof(ObservableCollection<Code>), typeof(DemoMilkViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty DemoStickersReportProperty =
            DependencyProperty.Register("DemoStickersReport", typeof(XtraReport), typeof(DemoMilkViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Null until something assigns it; callers use ?.Invoke, so an unset Close is simply
        /// skipped.
        /// </summary>
        public Action<bool> Close
        {
            get { return (Action<bool>)GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }

        public GroupMarkingParameters GroupParameters
        {
            get { return (GroupMarkingParameters)GetValue(GroupParametersProperty); }
            set { SetValue(GroupParametersProperty, value); }
        }

        public SSCCMarkingParameters SSCCParameters
        {
            get { return (SSCCMarkingParameters)GetValue(SSCCParametersProperty); }
            set { SetValue(SSCCParametersProperty, value); }
        }

        public MKMarkingParameters MKParameters
        {
            get { return (MKMarkingParameters)GetValue(MKParametersProperty); }
            set { SetValue(MKParametersProperty, value); }
        }

        public bool IsSSCCMarking
        {
            get { return (bool)GetValue(IsSSCCMarkingProperty); }
            set { SetValue(IsSSCCMarkingProperty, value); }
        }

        public bool IsAviableAutoMarking
        {
            get { return (bool)GetValue(IsAviableAutoMarkingProperty); }
            set { SetValue(IsAviableAutoMarkingProperty, value); }
        }

        public bool IsGroupMarking
        {
            get { return (bool)GetValue(IsGroupMarkingProperty); }
            set { SetValue(IsGroupMarkingProperty, value); }
        }

        public int MarkingMode
        {
            get { return (int)GetValue(MarkingModeProperty); }
            set { SetValue(MarkingModeProperty, value); }
        }

        public ObservableCollection<MarkingParameterDto> PackTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(PackTypesProperty); }
            set { SetValue(PackTypesProperty, value); }
        }

        public MarkingParameterDto SelectedPackType
        {
            get { return (MarkingParameterDto)GetValue(PackTypeProperty); }
            set { SetValue(PackTypeProperty, value); }
        }

        public string DemoStatusBarValue
        {
            get { return (string)GetValue(DemoStatusBarValueProperty); }
            set { SetValue(DemoStatusBarValueProperty, value); }
        }

        public ObservableCollection<ProductPropertyDto> SelectedProductProperties
        {
            get { return (ObservableCollection<ProductPropertyDto>)GetValue(SelectedProductPropertiesProperty); }
            set { SetValue(SelectedProductPropertiesProperty, value); }
        }

        public Product SelectedAviableProduct
        {
            get { return (Product)GetValue(AviableProductProperty); }
            set { SetValue(AviableProductProperty, value); }
        }

        public ObservableCollection<Product> AviableProducts
        {
            get { return (ObservableCollection<Product>)GetValue(AviableProductsProperty); }
            set { SetValue(AviableProductsProperty, value); }
        }

        public ProductCategory SelectedCategory
        {
            get { return (ProductCategory)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        public ObservableCollection<ProductCategory> Categories
        {
            get { return (ObservableCollection<ProductCategory>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        public ObservableCollection<TemplateInfo> Templates
        {
            get { return (ObservableCollection<TemplateInfo>)GetValue(TemplatesProperty); }
            set { SetValue(TemplatesProperty, value); }
        }

        public TemplateInfo SelectedTemplate
        {
            get { return (TemplateInfo)GetValue(SelectedTemplateProperty); }
            set { SetValue(SelectedTemplateProperty, value); }
        }

        public ObservableCollection<Code> MarkingCodes
        {
            get { return (ObservableCollection<Code>)GetValue(CodesProperty); }
            set { SetValue(CodesProperty, value); }
        }

        public ObservableCollection<Code> AggregatedMarkingCodes
        {
            get { return (ObservableCollection<Code>)GetValue(AggregatedMarkingCodesProperty); }
            set { SetValue(AggregatedMarkingCodesProperty, value); }
        }

        public XtraReport DemoStickersReport
        {
            get { return (XtraReport)GetValue(DemoStickersReportProperty); }
            set { SetValue(DemoStickersReportProperty, value); }
        }

        public DelegateCommand UpdateNomenclatureCommand { get; set; }
        public DelegateCommand WindowClosingCommand { get; set; }
        public DelegateCommand ResetMarkingCodesCommand { get; set; }
        public DelegateCommand ChangePackTypeCommand { get; set; }
        public DelegateCommand ChangeCategoryCommand { get; set; }
        public DelegateCommand ChangeProductCommand { get; set; }
        public DelegateCommand AutoMarkingCommand { get; set; }
        public DelegateCommand StopAutoMarkingCommand { get; set; }

        public DemoMilkViewModel(CommonModel model, int productCategory, int markingMode)
        {
            // Modes 1 and 3 turn on SSCC marking and mode 2 turns on group marking. Auto marking
            // is offered only in mode 0 for category 4. The single | evaluates both comparisons
            // and gives the same result as ||.
            if (markingMode == 1 | markingMode == 3)
            {
                IsSSCCMarking = true;
            }
            else
            {
                IsSSCCMarking = false;
            }

            if (markingMode == 2)
            {
                IsGroupMarking = true;
            }
            else
            {
                IsGroupMarking = false;
            }

            if (markingMode == 0 && productCategory == 4)
            {
                IsAviableAutoMarking = true;
            }
            else
            {
                IsAviableAutoMarking = false;
            }
            // MarkingMode is stored before anything reads it, because LoadGtins,
            // LoadMarkingCodesByProduct and the IsAutoMarkingMode setter below all depend on it.
            MarkingMode = markingMode;
            Multiplier = 1;


            _log = LogManager.GetLogger(GetType());
            _model = model;

            // The last pack type returned for the category is dropped from the choices, and the
            // first remaining one is preselected. Last() throws on an empty list, and
            // ElementAtOrDefault leaves SelectedPackType null when the removal empties it.
            PackTypes = MarkingParameterDto.GetAggregationPackTypes(productCategory);
            PackTypes.Remove(PackTypes.Last());
            SelectedPackType = PackTypes.ElementAtOrDefault(0);

            UpdateNomenclatureCommand = new DelegateCommand(OnUpdateNomenclature);
            WindowClosingCommand = new DelegateCommand(OnWindowClosing);

            ResetMarkingCodesCommand = new DelegateCommand(OnResetMarkingCodes);
            // Both commands run OnChangeCategory, because a pack type change alters what LoadGtins
            // returns just as a category change does.
            ChangePackTypeCommand = new DelegateCommand(OnChangeCategory);
            ChangeCategoryCommand = new DelegateCommand(OnChangeCategory);
            ChangeProductCommand = new DelegateCommand(OnChangeProduct);   

            AutoMarkingCommand = new DelegateCommand(OnAutoMarking);
            StopAutoMarkingCommand = new DelegateCommand(OnStopAutoMarking);

            // The collections are created here, before the loaders below, which clear and refill
            // them in place.
            Categories = new ObservableCollection<ProductCategory>();
            MarkingCodes = new ObservableCollection<Code>();
            AggregatedMarkingCodes = new ObservableCollection<Code>();
            AviableProducts = new ObservableCollection<Product>();
            Templates = new ObservableCollection<TemplateInfo>();
            _markingCodes = new List<MarkingCode>();

            // Goes through the setter, which sets IsWeightProduct to false unless ScaleTypeId is 4
            // and also sets IsMultiprint. The last block of the constructor overwrites
            // IsMultiprint again.
            IsAutoMarkingMode = false;

            ProductCreatedOn = DateTime.Now;
            ProductExpireDate = DateTime.Now;
            // The pattern gives 12 characters. "HH" is the 24-hour clock, so 14:05 appears as
            // "1405" and shifts twelve hours apart get different numbers.
            ShiftNumber = DateTime.Now.ToString("ddMMyyyyHHmm");
            // Default packer text, which GetMainStikerField adds as the last line of the label's
            // main text.
            PackerName = "Иванов Иван";
            CountToPrint = 1;

            ScaleComPort = Settings.Instance.ScaleComPort;
            ScanerComPort = Settings.Instance.ScanerComPort;
            StreamScanerComPort = Settings.Instance.StreamScanerComPort;
            ApplicatorComPort = Settings.Instance.ApplicatorComPort;

            // A port setting of "Не используется" ("not used") disables that device, so no reader
            // or task is created and the fields stay null. Enabled tasks start at once, before
            // categories and products are loaded.
            if (ScanerComPort != "Не используется")
            {
                _scaner = new Util.Scale.CasScale(ScanerComPort, 2);
                _scanerTask = new Task(ScanerThreadProc);
                _scanerTask.Start();
            }

            if (StreamScanerComPort != "Не используется")
            {
                _streamScaner = new Util.Scale.CasScale(StreamScanerComPort, 5);
                _streamScanerTask = new Task(StreamScanerThreadProc);
                _streamScanerTask.Start();
            }

            // Created for every local IPv4 address on port 8080. Constructing a TcpListener does
            // not accept connections until Start is called on it.
            _tcpServer = new TcpListener(IPAddress.Any, 8080);
            _tcpTask = new Task(TcpThreadProc);
            _tcpTask.Start();



            // LoadCategories runs first, then SelectedCategory is fetched from the service by id.
            // LoadGtins needs both SelectedCategory and SelectedPackType.
            LoadCategories();
            SelectedCategory = ProductsService.GetCategoryById(productCategory);

            LoadGtins();
            // When there are no products, a message is shown and Close is requested if it is set,
            // but construction continues. Later steps then work with a null
            // SelectedAviableProduct, and the try only logs failures from the message or from
            // Close.
            if (AviableProducts.Count == 0)
            {
                try
                {
                    Utils.ShowInfoMessage("Нет доступных кодов для маркировки", "Информация");
                    Close?.Invoke(true);
                }
                catch (Exception ex)
                {
                    _log.Error("Нет доступных кодов для маркировки", ex);
                }
            }

            GetTemplatesFiles();
            // First() throws InvalidOperationException when the template directory holds no .repx
            // file. GetTemplatesFiles catches its own errors, but it can still leave the list
            // empty.
            SelectedTemplate = Templates.First();

            AutoMarkingButtonText = "Начать сеанс печати";
            // Each view model gets a fresh source, and _token is taken from it, so both fields
            // refer to the same cancellation.
            _cancelTokenSource = new System.Threading.CancellationTokenSource();
            _token = _cancelTokenSource.Token;

            SelectedAviableProduct = AviableProducts.ElementAtOrDefault(0);
            if (SelectedAviableProduct != null)
            {
                Multiplier = SelectedAviableProduct.Multiplier;
            }

            // SelectedProductProperties must exist before OnChangeProduct, which clears and
            // refills it. OnChangeProduct also repeats the Multiplier assignment above and loads
            // the product's codes and counters.
            SelectedProductProperties = new ObservableCollection<ProductPropertyDto>();
            OnChangeProduct();

            // Modes above 0 get SSCC parameters, with sender, recipient, owner and producer all
            // defaulting to the first partner, or null when the list is empty. Mode 0 leaves
            // SSCCParameters null, and in OnPrepareToPrint only mode 3 reads it.
            if (MarkingMode > 0)
            {

                SSCCParameters = new SSCCMarkingParameters
                {
                    Quantity = 0,
                    Lot = "",
                    OrderId = "",
                    StartSerial = 1,
                    Count = 1,
                    Repeat = 1,
                    Senders = PartnersService.GetPartners(out var error),
                    SSCCQuantity = ""
                };
                SSCCParameters.SelectedSender = SSCCParameters.Senders.FirstOrDefault();
                SSCCParameters.SelectedRecipient = SSCCParameters.Senders.FirstOrDefault();
                SSCCParameters.SelectedOwner = SSCCParameters.Senders.FirstOrDefault();
                SSCCParameters.SelectedProducer = SSCCParameters.Senders.FirstOrDefault();

                SSCCParameters.DocNumber = "";
                SSCCParameters.DocDate = DateTime.Now;
                SSCCParameters.ArrivalDate = DateTime.Now;
                SSCCParameters.PalletQuantity = 1;

                // MKParameters gets its own partner list from a second service call, and its owner
                // and producer default to that list's first entry.
                MKParameters = new MKMarkingParameters
                {
                    Partners = PartnersService.GetPartners(out var partnersError)
                };

                MKParameters.SelectedOwner = MKParameters.Partners.FirstOrDefault();
                MKParameters.SelectedProducer = MKParameters.Partners.FirstOrDefault();
            }

            else
            {
                MKParameters = new MKMarkingParameters
                {
                    Partners = PartnersService.GetPartners(out var error)
                };

                MKParameters.SelectedOwner = MKParameters.Partners.FirstOrDefault();
                MKParameters.SelectedProducer = MKParameters.Partners.FirstOrDefault();
            }

            GroupParameters = new GroupMarkingParameters
            {
                Status = 0
            };

            // Overrides the value set through IsAutoMarkingMode above: multiprint is on in mode 0
            // and off in every other mode.
            if (MarkingMode == 0)
            {
                IsMultiprint = true;
            }
            else
            {
                IsMultiprint = false;
            }
        }

        private ActionWithPagesViewModel ActionWithPagesVm { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the plain CLR properties above. The dependency property
        /// wrappers notify through the WPF property system and do not call this.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
 

        #region Private Methods

        /// <summary>
        /// Печать этикеток выбранного товара: в режиме 0 на свободные коды товара (с весом, если
        /// товар весовой), в режимах 1 и 2 на свободные коды SSCC или групповые коды, в режиме 3 на
        /// новые транспортные коды. Напечатанные коды получают статус 1 и номера в смене, их список
        /// сохраняется в каталоге распечатанных КМ.
        /// </summary>
        private void OnPrepareToPrint()
        {
            try
            {
                string errorMessage;
                List<Code> codesToPrint;
                // Mode 3 builds new codes from the product's GTIN and dates plus the SSCC lot,
                // count and start serial, and saves them before printing. Other modes take the
                // first CountToPrint free codes in MarkingCodes order, so that list must already
                // hold the current product's codes.
                if (MarkingMode == 3)
                {
                    codesToPrint = OrdersService.GetCodesByTransportCodesOrder(new TransportCodesOrder
                    {
                        Gtin = SelectedAviableProduct.Gtin,
                        ProductionDate = ProductCreatedOn,
                        ExpireDate = ProductExpireDate,
                        BatchNumber = SSCCParameters.Lot,
                        Count = SSCCParameters.Count,
                        StartSerial = SSCCParameters.StartSerial
                    });
                    OrdersService.SaveTransportMarkingCodes(codesToPrint, out errorMessage);
                }
                else
                {
                    codesToPrint = MarkingCodes.Where(mk => mk.StatusId == 0).Take(CountToPrint).ToList();
                }

                // Вес с весов (в граммах) дописывается в код маркировки под AI 3103
                if (IsWeightProduct && MarkingMode == 0)
                {
                    foreach (Code code in codesToPrint)
                    {
                        code.MarkingCode = code.MarkingCode + "\u001d3103" + ((int)ScaleWeight).ToString().PadLeft(6, '0');
                        code.Weight = ScaleWeight;
                        OrdersService.UpdateMarkingCode(code, out errorMessage);
                    }
                }

                // The nomenclature list is reloaded on every print, and ToList forces the sticker
                // sequence now, so the report binds to a fixed list.
                _crptNomenclatures = ProductsService.GetProductsByCategory(SelectedCategory.Id).ToList();
                _stickers = (MarkingMode == 0 ? CreateStickersByCrpt(codesToPrint) : CreateSSCCStickersByCrpt(codesToPrint)).ToList();

                // The codes, one per line, go to a temp file named after the GTIN, and the next
                // print of the same product overwrites it. The file is handed to the model
                // temporarily before printing and saved permanently only after printing and the
                // status update, so an exception skips SaveFilePermanently.
                string targetFilePath = Path.Combine(Path.GetTempPath(), SelectedAviableProduct.Gtin + ".csv");
                File.WriteAllLines(targetFilePath, codesToPrint.Select(code => code.MarkingCode));
                _model.SaveFileTemparary(targetFilePath);

                // A new report is built for each print from the selected template's layout, bound
                // to the stickers, rendered with CreateDocument and sent to the printer named in
                // Settings.
                DemoStickersReport = new XtraReport();
                DemoStickersReport.LoadLayout(Path.Combine(CommonModel.LocalPaths.Instance.DxTemplatesDirectory, SelectedTemplate.FileName));
                DemoStickersReport.DataSource = _stickers;
                DemoStickersReport.CreateDocument();
                DemoStickersReport.Print(Settings.Instance.SelectedPrinterName);

                // The printed codes are stored with the shift number. A failure here is only
                // logged; the file is still saved and the codes are reloaded.
                if (!OrdersService.UpdatePrintedMarkingCodes(codesToPrint, ShiftNumber, out errorMessage))
                {
                    _log.Error("Ошибка сохранения статуса напечатанных КМ: " + errorMessage);
                }
                _model.SaveFilePermanently(targetFilePath);
                DemoMarkingLog = "Напечатано этикеток: " + codesToPrint.Count;
                LoadMarkingCodesByProduct();
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user. Steps already done, such as weight
                // suffixes written to the database or saved transport codes, stay as they are.
                _log.Error("Ошибка печати этикеток", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка печати");
            }
        }

        /// <summary>
        /// Счетчики свободных (0), нанесенных (1) и проверенных (2) кодов выбранного товара.
        /// </summary>
        private void UpdateMcCounters()
        {
            try
            {
                string errorMessage;
                // Three separate queries, one per status, each overwriting errorMessage.
                // FreeCodesCount drives the zero check in ScaleWeight, so it stays 0 until a
                // refresh runs with a product selected. With no product, the call throws and is
                // logged, and the counters keep their old values.
                FreeCodesCount = OrdersService.GetMarkingCodesByGtinAndStatus(SelectedAviableProduct.Gtin, 0, out errorMessage).Count;
                PrintedCodesCount = OrdersService.GetMarkingCodesByGtinAndStatus(SelectedAviableProduct.Gtin, 1, out errorMessage).Count;
                VerifiedCodesCount = OrdersService.GetMarkingCodesByGtinAndStatus(SelectedAviableProduct.Gtin, 2, out errorMessage).Count;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка обновления счетчиков КМ", ex);
            }
        }

        /// <summary>
        /// Товары выбранной категории, доступные для маркировки в текущем режиме и типе упаковки.
        /// </summary>
        private void LoadGtins()
        {
            try
            {
                // The list is cleared in place, so the bound collection keeps its identity. An
                // exception part way through leaves the products added so far.
                AviableProducts.Clear();
                string errorMessage;
                foreach (Product product in ProductsService.GetAviableProductsByCategoryAndPackType(SelectedCategory.Id, MarkingMode, SelectedPackType, out errorMessage))
                {
                    AviableProducts.Add(product);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка загрузки доступных GTIN", ex);
            }
        }

        /// <summary>
        /// Шаблоны этикеток (*.repx) из каталога шаблонов категории, выбранной в настройках.
        /// </summary>
        private void GetTemplatesFiles()
        {
            try
            {
                Templates.Clear();
                // Every .repx file becomes a template named by its file name without extension.
                // The template is tagged with the category from Settings, not with this window's
                // SelectedCategory.
                foreach (string file in Utils.ScanDirectory(CommonModel.LocalPaths.Instance.DxTemplatesDirectory, "*.repx"))
                {
                    Templates.Add(new TemplateInfo(Settings.Instance.SelectedProductCategory, Path.GetFileNameWithoutExtension(file)));
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка загрузки шаблонов этикеток", ex);
            }
        }

        /// <summary>
        /// Сброс всех кодов в базе в статус 0.
        /// </summary>
        private void OnResetMarkingCodes()
        {
            string errorMessage;
            // The reload runs whether or not ClearKM succeeded, so the list and counters show the
            // database state either way.
            if (!OrdersService.ClearKM(out errorMessage))
            {
                _log.Error("Ошибка сброса КМ: " + errorMessage);
                Utils.ShowErrorMessage(errorMessage, "Ошибка сброса КМ");
            }
            LoadMarkingCodesByProduct();
        }

        /// <summary>
        /// Смена категории или типа упаковки: список товаров загружается заново, выбирается первый.
        /// </summary>
        private void OnChangeCategory()
        {
            // Selection moves to the first product of the new list, or to null when the list is
            // empty. OnChangeProduct then rebuilds the properties and codes from that choice.
            LoadGtins();
            SelectedAviableProduct = AviableProducts.ElementAtOrDefault(0);
            OnChangeProduct();
        }

        /// <summary>
        /// Смена товара: множитель, свойства для этикетки и коды товара.
        /// </summary>
        private void OnChangeProduct()
        {
            // Properties are cleared first. With no product selected, the list stays empty,
            // Multiplier keeps its previous value and LoadMarkingCodesByProduct only clears the
            // codes.
            SelectedProductProperties.Clear();
            if (SelectedAviableProduct != null)
            {
                Multiplier = SelectedAviableProduct.Multiplier;
                var properties = ProductPropertyDto.GetPropertyDtoListByProduct(SelectedAviableProduct);
                // A null property list from ProductPropertyDto leaves SelectedProductProperties
                // empty.
                if (properties != null)
                {
                    foreach (var property in properties)
                    {
                        SelectedProductProperties.Add(property);
                    }
                }
            }
            LoadMarkingCodesByProduct();
        }

        /// <summary>
        /// Коды выбранного товара со статусом ниже 3 для текущего режима и типа упаковки.
        /// </summary>
        private void LoadMarkingCodesByProduct()
        {
            try
            {
                MarkingCodes.Clear();
                // Returns after clearing when no product is selected, without refreshing the
                // counters, so they keep the previous product's numbers.
                if (SelectedAviableProduct == null)
                {
                    return;
                }
                string errorMessage;
                foreach (Code code in OrdersService.GetMarkingCodesByProductAndMarkingTypeAndPackType(SelectedAviableProduct, MarkingMode, SelectedPackType, out errorMessage))
                {
                    MarkingCodes.Add(code);
                }
                // Runs only after every code has been added; an exception in the query or the loop
                // skips it.
                UpdateMcCounters();
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка загрузки КМ товара", ex);
            }
        }

        /// <summary>
        /// Основной текст этикетки: отмеченные свойства товара, ГОСТ, страна, сведения о компании
        /// и упаковщик, по одному в строке.
        /// </summary>
        private string GetMainStikerField()
        {
            // Only enabled properties contribute, in list order, followed by GOST, country,
            // company info and packer. Null or empty values are dropped, so the text has no blank
            // lines. Example: enabled values "A" and "", GOST "G" and the rest empty give "A", a
            // newline, then "G".
            var lines = SelectedProductProperties.Where(p => p.IsEnabled).Select(p => p.Value).ToList();
            lines.Add(ProductGost);
            lines.Add(ProductCountry);
            lines.Add(ProductCompanyInfo);
            lines.Add(PackerName);
            return string.Join(Environment.NewLine, lines.Where(line => !string.IsNullOrEmpty(line)));
        }

        #endregion

        #region Вспомогательные функции

        /// <summary>
        /// Sets the status text, then awaits Dispatcher.Yield at Input priority, so queued
        /// dispatcher work at that priority or higher, including rendering, runs before the caller
        /// continues. Called with no argument, it clears the text.
        /// </summary>
        private async Task SetDemoStatusBarValue(string value = "")
        {
            DemoStatusBarValue = value;
            await Dispatcher.Yield(DispatcherPriority.Input);
        }
        #endregion
    }
}
