using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model;
using log4net;
using System.ComponentModel;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using System.Collections.ObjectModel;
using BraroLin.DraleRa.EvtaNix.Util.Scale;
using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents;
using System.Windows;
using System.Threading;
using System.Windows.Input;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents.Utilisation;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;


namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Mixes two notification styles: most bindable state lives in the dependency properties
    /// registered below and is read through GetValue/SetValue, while IsBio, IsBeer, ExpiryDate,
    /// IsExpDate72, ScanerComPort and SelectedReportIndex are plain properties that raise
    /// PropertyChanged. As a DependencyObject, an instance may only be touched from the thread that
    /// created it, which is why the scanner task routes found codes through Dispatcher.Invoke.
    /// </summary>
    class ReportsViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned near the start of the constructor, before any loader runs, so every loader's
        /// catch block can log through it.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// Each registration name below is the string WPF uses for the property, and it matches the
        /// CLR wrapper further down (here CustomInfo, not the field name), so bindings resolve
        /// either way. Reference-typed properties default to null, so every collection must be
        /// assigned in the constructor before anything adds to it.
        /// </summary>
        public static readonly DependencyProperty CustomProperty =
            DependencyProperty.Register("CustomInfo", typeof(Custom), typeof(ReportsViewModel), new PropertyMetadata(null));
        /// <summary>
        /// Release methods for the current category, filled from
        /// MarkingParameterDto.GetReleaseMethodTypesByCategoryId; the selected entry is turned into
        /// a document type by GetDocumentTypeNameByReleaseMethodType.
        /// </summary>
        public static readonly DependencyProperty ReportReleaseMethodTypesProperty =
            DependencyProperty.Register("ReportReleaseMethodTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty ReportReleaseMethodTypeProperty =
            DependencyProperty.Register("SelectedReportReleaseMethodType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));
        //true - отображать поля для группового отчета


        public static readonly DependencyProperty IsGroupPackTypeProperty =
            DependencyProperty.Register("IsGroupPackType", typeof(bool), typeof(ReportsViewModel), new PropertyMetadata(false));

        // true - отображать поля для  транспортных отчетов
        public static readonly DependencyProperty IsTransportPackTypeProperty =
            DependencyProperty.Register("IsTransportPackType", typeof(bool), typeof(ReportsViewModel), new PropertyMetadata(false));

        /// <summary>
        /// Nullable dates default to null here; the constructor sets each one to DateTime.Now, and
        /// the send handlers cast them with (DateTime), which throws InvalidOperationException if a
        /// binding has set one back to null.
        /// </summary>
        public static readonly DependencyProperty ProductionDateProperty =
            DependencyProperty.Register("ProductionDate", typeof(DateTime?), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty RemoveDateProperty =
          DependencyProperty.Register("RemoveDate", typeof(DateTime?), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty DocumentDateProperty =
          DependencyProperty.Register("DocumentDate", typeof(DateTime?), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CertificateDateProperty =
          DependencyProperty.Register("CertificateDate", typeof(DateTime?), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty LicenceDateProperty =
          DependencyProperty.Register("LicenceDate", typeof(DateTime?), typeof(ReportsViewModel), new PropertyMetadata(null));



        /// <summary>
        /// Current item of the available single-code list; OnAddCodeToReport moves it, and
        /// OnGetAggregationInfo and OnGetReceipt query the connector with it.
        /// </summary>
        public static readonly DependencyProperty SelectedAviableMarkingCodeProperty =
            DependencyProperty.Register("SelectedAviableMarkingCode", typeof(Code), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Codes of the selected product whose status is in the list for the current report index;
        /// cleared and refilled on every reload, and codes leave it when moved into
        /// SelectedReportMarkingCodes.
        /// </summary>
        public static readonly DependencyProperty AviableReportMarkingCodesProperty =
            DependencyProperty.Register("AviableReportMarkingCodes", typeof(ObservableCollection<Code>), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Current item of the available pack-code list; group aggregation uses it as the unit
        /// serial, and AddMarkingCodeByCode sets it when a pack code is scanned at report index 3.
        /// </summary>
        public static readonly DependencyProperty SelectedAviableMarkingPackCodeProperty =
           DependencyProperty.Register("SelectedAviableMarkingPackCode", typeof(Code), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Available pack-level codes; depending on the aggregation pack type they come from the
        /// pack product, or from the product's own codes filtered by TypeId (transport, SSCC and
        /// generic loaders).
        /// </summary>
        public static readonly DependencyProperty AviableReportMarkingPackCodesProperty =
            DependencyProperty.Register("AviableReportMarkingPackCodes", typeof(ObservableCollection<Code>), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Current item of the selected-code list; OnRemoveCodeFromReport and RemoveCodes refuse to
        /// run while it is null.
        /// </summary>
        public static readonly DependencyProperty SelectedReportCodeProperty =
            DependencyProperty.Register("SelectedReportMarkingCode", typeof(Code), typeof(ReportsViewModel), new PropertyMetadata(null));
        /// <summary>
        /// Codes chosen for the next report; every send handler builds its document from this list
        /// and clears it after a successful send.
        /// </summary>
        public static readonly DependencyProperty SelectedReportMarkingCodesProperty =
            DependencyProperty.Register("SelectedReportMarkingCodes", typeof(ObservableCollection<Code>), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Current selected pack code; OnChangeReportPackCode loads its children and
        /// OnSaveAggregation links the selected single codes to it.
        /// </summary>
        public static readonly DependencyProperty SelectedReportPackCodeProperty =
            DependencyProperty.Register("SelectedReportMarkingPackCode", typeof(Code), typeof(ReportsViewModel), new PropertyMetadata(null));
        /// <summary>
        /// Pack codes chosen for a group aggregation report; OnPutGroupAggregationReport sends one
        /// aggregation unit per entry.
        /// </summary>
        public static readonly DependencyProperty SelectedReportMarkingPackCodesProperty =
            DependencyProperty.Register("SelectedReportMarkingPackCodes", typeof(ObservableCollection<Code>), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Category chosen in the constructor through ProductsService.GetCategoryById; its Id
        /// selects branches throughout, from IsMilk and the status lists to the date fields of the
        /// utilisation document.
        /// </summary>
        public static readonly DependencyProperty ReportCategoryProperty =
           DependencyProperty.Register("SelectedReportCategory", typeof(ProductCategory), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty ReportCategoriesProperty =
            DependencyProperty.Register("ReportCategories", typeof(ObservableCollection<ProductCategory>), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Products of the category, loaded once in the constructor; the first one becomes
        /// SelectedReportProduct.
        /// </summary>
        public static readonly DependencyProperty ReportProductsProperty =
            DependencyProperty.Register("ReportProducts", typeof(ObservableCollection<ProductDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty ReportProductProperty =
            DependencyProperty.Register("SelectedReportProduct", typeof(ProductDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Activity places from PartnersService; only category 7 utilisation reports read
        /// SelectedPlace, for its FiasId and Kpp.
        /// </summary>
        public static readonly DependencyProperty PlacesProperty =
            DependencyProperty.Register("Places", typeof(ObservableCollection<ActivityPlace>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedPlaceProperty =
           DependencyProperty.Register("SelectedPlace", typeof(ActivityPlace), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Pack products of the category; choosing one sets SelectedReportProduct to the product
        /// whose GTIN equals the pack's TradeGtin.
        /// </summary>
        public static readonly DependencyProperty ReportProductPacksProperty =
    DependencyProperty.Register("ReportProductPacks", typeof(ObservableCollection<ProductDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty ReportProductPackProperty =
            DependencyProperty.Register("SelectedReportProductPack", typeof(ProductDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Each list of types or reasons below comes from a MarkingParameterDto factory, and its
        /// Selected partner starts at the first entry; the send handlers copy the selection's
        /// RequestName into the outgoing document.
        /// </summary>
        public static readonly DependencyProperty ProductionTypesProperty =
           DependencyProperty.Register("ProductionTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty ProductionTypeProperty =
             DependencyProperty.Register("SelectedProductionType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty RemoveReasonsProperty =
          DependencyProperty.Register("RemoveReasons", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty RemoveReasonProperty =
             DependencyProperty.Register("SelectedRemoveReason", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty DocumentTypesProperty =
           DependencyProperty.Register("DocumentTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty DocumentTypeProperty =
             DependencyProperty.Register("SelectedDocumentType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty CertificateTypesProperty =
           DependencyProperty.Register("CertificateTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CertificateTypeProperty =
             DependencyProperty.Register("SelectedCertificateType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty UsageTypesProperty =
           DependencyProperty.Register("UsageTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty UsageTypeProperty =
             DependencyProperty.Register("SelectedUsageType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty AggregationPackTypesProperty =
       DependencyProperty.Register("AggregationPackTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty AggregationPackTypeProperty =
             DependencyProperty.Register("SelectedAggregationPackType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));


        public static readonly DependencyProperty CisTypesProperty =
      DependencyProperty.Register("CisTypes", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty CisTypeProperty =
             DependencyProperty.Register("SelectedCisType", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty DropoutReasonsProperty =
      DependencyProperty.Register("DropoutReasons", typeof(ObservableCollection<MarkingParameterDto>), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty DropoutReasonProperty =
             DependencyProperty.Register("SelectedDropoutReason", typeof(MarkingParameterDto), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Document objects created once in the constructor and reused for every send; each send
        /// overwrites only the fields its own branch sets, so a field set by an earlier send stays
        /// in place unless overwritten.
        /// </summary>
        public static readonly DependencyProperty RecilculationDocumentProperty =
             DependencyProperty.Register("RecilculationDocument", typeof(PutToRecilculationDocument), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty PrintDocumentProperty =
            DependencyProperty.Register("PrintKmDocument", typeof(UtilisationReportDtoMilk), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty AggregationDocumentProperty =
           DependencyProperty.Register("AggregationKmDocument", typeof(AggregationReportDocument), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty DropoutDocumentProperty =
          DependencyProperty.Register("DropoutDocument", typeof(DropoutDocument), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty RemoveDocumentProperty =
               DependencyProperty.Register("RemoveDocument", typeof(RemoveDocument), typeof(ReportsViewModel), new PropertyMetadata(null));



        /// <summary>
        /// Typed pack id and item count for transport aggregation; OnPutAggregationReport parses
        /// the count with int.TryParse and keeps capacity 1 when parsing fails.
        /// </summary>
        public static readonly DependencyProperty AggregationPackIdProperty =
            DependencyProperty.Register("AggregationPackId", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty AggregationPackItemsCountProperty =
            DependencyProperty.Register("AggregationPackItemsCount", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// The constructor seeds participant, producer and owner INN from Settings.Instance.Inn and
        /// leaves the buyer empty; ProducerInn and OwnerInn feed the introduction document,
        /// ParticipantInn and BuyerInn the removal document.
        /// </summary>
        public static readonly DependencyProperty ParticipantInnProperty =
           DependencyProperty.Register("ParticipantInn", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty ProducerInnProperty =
           DependencyProperty.Register("ProducerInn", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty OwnerInnProperty =
           DependencyProperty.Register("OwnerInn", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));
        public static readonly DependencyProperty BuyerInnProperty =
           DependencyProperty.Register("BuyerInn", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));
        /// <summary>
        /// Certificate or declaration number, refilled from the product's ProductInfo JSON whenever
        /// the product or the certificate type changes; CheckPutRecilculationParams rejects an
        /// empty value.
        /// </summary>
        public static readonly DependencyProperty CertificateIdProperty =
           DependencyProperty.Register("CertificateId", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty LicenceIdProperty =
         DependencyProperty.Register("LicenceId", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        public static readonly DependencyProperty VsdCertificateIdProperty =
           DependencyProperty.Register("VsdCertificateId", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Removal document fields (this number, and the name, quantity and cost below) that
        /// OnRemoveFromRecilculation copies as typed.
        /// </summary>
        public static readonly DependencyProperty DocumentNumberProperty =
           DependencyProperty.Register("DocumentNumber", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// The default must be boxed as exactly the registered type, 0 for int here and 0f for
        /// float below, because DependencyProperty.Register throws ArgumentException when the
        /// default value's type does not match.
        /// </summary>
        public static readonly DependencyProperty GtinQuantityProperty =
          DependencyProperty.Register("GtinQuantity", typeof(int), typeof(ReportsViewModel), new PropertyMetadata(0));

        public static readonly DependencyProperty ProductCostProperty =
         DependencyProperty.Register("ProductCost", typeof(float), typeof(ReportsViewModel), new PropertyMetadata(0f));

        public static readonly DependencyProperty DocumentNameProperty =
        DependencyProperty.Register("DocumentName", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Copied as typed into PrintKmDocument.Capacity when a utilisation report is sent.
        /// </summary>
        public static readonly DependencyProperty CapacityProperty =
       DependencyProperty.Register("Capacity", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Ten-character commodity code read from the product's ProductInfo (TnVedCode10);
        /// CheckPutRecilculationParams refuses any other length, and every introduction product
        /// item carries it.
        /// </summary>
        public static readonly DependencyProperty TnVedProperty =
      DependencyProperty.Register("TnVed", typeof(string), typeof(ReportsViewModel), new PropertyMetadata(null));

        /// <summary>
        /// Plain property set once in the constructor: true only when the category passed in is 9.
        /// </summary>
        public bool IsBio
        {
            get { return _isBio; }
            set
            {
                _isBio = value;
                OnPropertyChanged("IsBio");
            }
        }
        /// <summary>
        /// Plain property set once in the constructor: true only when the category passed in is 7.
        /// </summary>
        public bool IsBeer
        {
            get { return _isBeer; }
            set
            {
                _isBeer = value;
                OnPropertyChanged("IsBeer");
            }
        }
        /// <summary>
        /// Expiry date of the utilisation report: written as yyMMdd (six digits), or as yyMMddHHmm
        /// (ten digits) when IsExpDate72 is true, and also as dd.MM.yyyy for categories 5, 7 and 9.
        /// For milk categories a value earlier than now is refused.
        /// </summary>
        public DateTime ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                _expiryDate = value;
                OnPropertyChanged("ExpiryDate");
            }
        }
        /// <summary>
        /// Computed from SelectedReportCategory on each read: true for category Id 4 or 9, so
        /// reading it throws NullReferenceException while no category is selected.
        /// </summary>
        public bool IsMilk
        {
            get { 
                if (SelectedReportCategory.Id == 4 || SelectedReportCategory.Id == 9)
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Chooses which expiry field of the utilisation document is filled; the other one is set
        /// to null.
        /// </summary>
        public bool IsExpDate72
        {
            get { return _isExpDate72; }
            set
            {
                _isExpDate72 = value;
                OnPropertyChanged("IsExpDate72");
            }
        }

        /// <summary>
        /// True for category Id 4, 5, 7 or anything above 7, so 1, 2, 3, 6 and non-positive Ids
        /// give false; like IsMilk it reads SelectedReportCategory on every access.
        /// </summary>
        public bool IsUtilisationReportCategory
        {
            get {
                if (SelectedReportCategory.Id == 4 ||
                    SelectedReportCategory.Id == 5 ||
                    SelectedReportCategory.Id == 7 ||
                    SelectedReportCategory.Id > 7)
                    {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Port name copied from Settings in the constructor and handed to CasScale once; changing
        /// it afterwards does not reopen the device.
        /// </summary>
        public string ScanerComPort
        {
            get { return _scanerComPort; }
            set
            {
                _scanerComPort = value;
                OnPropertyChanged("ScanerComPort");
            }
        }

        /// <summary>
        /// Changing the report index changes which statuses count as available, so the setter
        /// reloads the available code list and drops any selected codes.
        /// </summary>
        public int SelectedReportIndex
        {
            get { return selectedReportIndex; }
            set
            {
                // The field is written first because LoadMarkingCodesByProductAndStatusList reads
                // SelectedReportIndex to choose its SSCC and TRANSPORT branches.
                selectedReportIndex = value;
                OnPropertyChanged("SelectedReportIndex");
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(selectedReportIndex));
                // For index 3 with packs loaded, the product is replaced by the one whose GTIN is
                // the selected pack's TradeGtin; the lookup's out error text is not examined.
                if ((selectedReportIndex == 3)&&(ReportProductPacks.Count > 0))
                {
                    string error;
                    SelectedReportProduct = ProductDto.FromModel(ProductsService.GetProductByGtin(SelectedReportProductPack.TradeGtin, out error));
                }
                // Selected codes were picked under the previous index's statuses, so they are
                // dropped rather than carried over.
                SelectedReportMarkingCodes.Clear();
                // This second load runs after the possible product change above, so the available
                // list ends up matching the final SelectedReportProduct.
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
            }
        }

        public Custom CustomInfo
        {
            get { return (Custom)GetValue(CustomProperty); }
            set { SetValue(CustomProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> ReportReleaseMethodTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(ReportReleaseMethodTypesProperty); }
            set { SetValue(ReportReleaseMethodTypesProperty, value); }
        }
        public MarkingParameterDto SelectedReportReleaseMethodType
        {
            get { return (MarkingParameterDto)GetValue(ReportReleaseMethodTypeProperty); }
            set { SetValue(ReportReleaseMethodTypeProperty, value); }
        }
        public bool IsGroupPackType
        {
            get { return (bool)GetValue(IsGroupPackTypeProperty); }
            set { SetValue(IsGroupPackTypeProperty, value); }
        }
        public bool IsTransportPackType
        {
            get { return (bool)GetValue(IsTransportPackTypeProperty); }
            set { SetValue(IsTransportPackTypeProperty, value); }
        }
        public DateTime? ProductionDate
        {
            get { return (DateTime?)GetValue(ProductionDateProperty); }
            set { SetValue(ProductionDateProperty, value); }
        }
        public DateTime? RemoveDate
        {
            get { return (DateTime?)GetValue(RemoveDateProperty); }
            set { SetValue(RemoveDateProperty, value); }
        }
        public DateTime? DocumentDate
        {
            get { return (DateTime?)GetValue(DocumentDateProperty); }
            set { SetValue(DocumentDateProperty, value); }
        }
        public DateTime? CertificateDate
        {
            get { return (DateTime?)GetValue(CertificateDateProperty); }
            set { SetValue(CertificateDateProperty, value); }
        }
        public DateTime? LicenceDate
        {
            get { return (DateTime?)GetValue(LicenceDateProperty); }
            set { SetValue(LicenceDateProperty, value); }
        }
        public Code SelectedAviableMarkingCode
        {
            get { return (Code)GetValue(SelectedAviableMarkingCodeProperty); }
            set { SetValue(SelectedAviableMarkingCodeProperty, value); }
        }
        public ObservableCollection<Code> AviableReportMarkingCodes
        {
            get { return (ObservableCollection<Code>)GetValue(AviableReportMarkingCodesProperty); }
            set { SetValue(AviableReportMarkingCodesProperty, value); }
        }
        public Code SelectedAviableMarkingPackCode
        {
            get { return (Code)GetValue(SelectedAviableMarkingPackCodeProperty); }
            set { SetValue(SelectedAviableMarkingPackCodeProperty, value); }
        }
        public ObservableCollection<Code> AviableReportMarkingPackCodes
        {
            get { return (ObservableCollection<Code>)GetValue(AviableReportMarkingPackCodesProperty); }
            set { SetValue(AviableReportMarkingPackCodesProperty, value); }
        }
        public Code SelectedReportMarkingCode
        {
            get { return (Code)GetValue(SelectedReportCodeProperty); }
            set { SetValue(SelectedReportCodeProperty, value); }
        }
        public ObservableCollection<Code> SelectedReportMarkingCodes
        {
            get { return (ObservableCollection<Code>)GetValue(SelectedReportMarkingCodesProperty); }
            set { SetValue(SelectedReportMarkingCodesProperty, value); }
        }
        public Code SelectedReportMarkingPackCode
        {
            get { return (Code)GetValue(SelectedReportPackCodeProperty); }
            set { SetValue(SelectedReportPackCodeProperty, value); }
        }
        public ObservableCollection<Code> SelectedReportMarkingPackCodes
        {
            get { return (ObservableCollection<Code>)GetValue(SelectedReportMarkingPackCodesProperty); }
            set { SetValue(SelectedReportMarkingPackCodesProperty, value); }
        }
        public ProductCategory SelectedReportCategory
        {
            get { return (ProductCategory)GetValue(ReportCategoryProperty); }
            set { SetValue(ReportCategoryProperty, value); }
        }
        public ObservableCollection<ProductCategory> ReportCategories
        {
            get { return (ObservableCollection<ProductCategory>)GetValue(ReportCategoriesProperty); }
            set { SetValue(ReportCategoriesProperty, value); }
        }
        public ObservableCollection<ProductDto> ReportProducts
        {
            get { return (ObservableCollection<ProductDto>)GetValue(ReportProductsProperty); }
            set { SetValue(ReportProductsProperty, value); }
        }
        /// <summary>
        /// Most loaders read this; OnChangeProductPack and LoadProductPacksByCategoryId overwrite
        /// it from a pack's TradeGtin, and SetSelectedReportProduct sets it and reloads.
        /// </summary>
        public ProductDto SelectedReportProduct
        {
            get { return (ProductDto)GetValue(ReportProductProperty); }
            set { SetValue(ReportProductProperty, value); }
        }
        public ObservableCollection<ActivityPlace> Places
        {
            get { return (ObservableCollection<ActivityPlace>)GetValue(PlacesProperty); }
            set { SetValue(PlacesProperty, value); }
        }
        public ActivityPlace SelectedPlace
        {
            get { return (ActivityPlace)GetValue(SelectedPlaceProperty); }
            set { SetValue(SelectedPlaceProperty, value); }
        }
        public ObservableCollection<ProductDto> ReportProductPacks
        {
            get { return (ObservableCollection<ProductDto>)GetValue(ReportProductPacksProperty); }
            set { SetValue(ReportProductPacksProperty, value); }
        }
        public ProductDto SelectedReportProductPack
        {
            get { return (ProductDto)GetValue(ReportProductPackProperty); }
            set { SetValue(ReportProductPackProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> ProductionTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(ProductionTypesProperty); }
            set { SetValue(ProductionTypesProperty, value); }
        }
        public MarkingParameterDto SelectedProductionType
        {
            get { return (MarkingParameterDto)GetValue(ProductionTypeProperty); }
            set { SetValue(ProductionTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> RemoveReasons
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(RemoveReasonsProperty); }
            set { SetValue(RemoveReasonsProperty, value); }
        }
        public MarkingParameterDto SelectedRemoveReason
        {
            get { return (MarkingParameterDto)GetValue(RemoveReasonProperty); }
            set { SetValue(RemoveReasonProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> DocumentTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(DocumentTypesProperty); }
            set { SetValue(DocumentTypesProperty, value); }
        }
        public MarkingParameterDto SelectedDocumentType
        {
            get { return (MarkingParameterDto)GetValue(DocumentTypeProperty); }
            set { SetValue(DocumentTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> CertificateTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(CertificateTypesProperty); }
            set { SetValue(CertificateTypesProperty, value); }
        }
        public MarkingParameterDto SelectedCertificateType
        {
            get { return (MarkingParameterDto)GetValue(CertificateTypeProperty); }
            set { SetValue(CertificateTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> UsageTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(UsageTypesProperty); }
            set { SetValue(UsageTypesProperty, value); }
        }
        public MarkingParameterDto SelectedUsageType
        {
            get { return (MarkingParameterDto)GetValue(UsageTypeProperty); }
            set { SetValue(UsageTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> AggregationPackTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(AggregationPackTypesProperty); }
            set { SetValue(AggregationPackTypesProperty, value); }
        }
        public MarkingParameterDto SelectedAggregationPackType
        {
            get { return (MarkingParameterDto)GetValue(AggregationPackTypeProperty); }
            set { SetValue(AggregationPackTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> CisTypes
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(CisTypesProperty); }
            set { SetValue(CisTypesProperty, value); }
        }
        public MarkingParameterDto SelectedCisType
        {
            get { return (MarkingParameterDto)GetValue(CisTypeProperty); }
            set { SetValue(CisTypeProperty, value); }
        }
        public ObservableCollection<MarkingParameterDto> DropoutReasons
        {
            get { return (ObservableCollection<MarkingParameterDto>)GetValue(DropoutReasonsProperty); }
            set { SetValue(DropoutReasonsProperty, value); }
        }
        public MarkingParameterDto SelectedDropoutReason
        {
            get { return (MarkingParameterDto)GetValue(DropoutReasonProperty); }
            set { SetValue(DropoutReasonProperty, value); }
        }
        public PutToRecilculationDocument RecilculationDocument
        {
            get { return (PutToRecilculationDocument)GetValue(RecilculationDocumentProperty); }
            set { SetValue(RecilculationDocumentProperty, value); }
        }
        public UtilisationReportDtoMilk PrintKmDocument
        {
            get { return (UtilisationReportDtoMilk)GetValue(PrintDocumentProperty); }
            set { SetValue(PrintDocumentProperty, value); }
        }
        public AggregationReportDocument AggregationKmDocument
        {
            get { return (AggregationReportDocument)GetValue(AggregationDocumentProperty); }
            set { SetValue(AggregationDocumentProperty, value); }
        }
        public DropoutDocument DropoutDocument
        {
            get { return (DropoutDocument)GetValue(DropoutDocumentProperty); }
            set { SetValue(DropoutDocumentProperty, value); }
        }
        public RemoveDocument RemoveDocument
        {
            get { return (RemoveDocument)GetValue(RemoveDocumentProperty); }
            set { SetValue(RemoveDocumentProperty, value); }
        }
        public string AggregationPackId
        {
            get { return (string)GetValue(AggregationPackIdProperty); }
            set { SetValue(AggregationPackIdProperty, value); }
        }
        public string AggregationPackItemsCount
        {
            get { return (string)GetValue(AggregationPackItemsCountProperty); }
            set { SetValue(AggregationPackItemsCountProperty, value); }
        }
        public string ParticipantInn
        {
            get { return (string)GetValue(ParticipantInnProperty); }
            set { SetValue(ParticipantInnProperty, value); }
        }
        public string ProducerInn
        {
            get { return (string)GetValue(ProducerInnProperty); }
            set { SetValue(ProducerInnProperty, value); }
        }
        public string OwnerInn
        {
            get { return (string)GetValue(OwnerInnProperty); }
            set { SetValue(OwnerInnProperty, value); }
        }
        public string BuyerInn
        {
            get { return (string)GetValue(BuyerInnProperty); }
            set { SetValue(BuyerInnProperty, value); }
        }
        public string CertificateId
        {
            get { return (string)GetValue(CertificateIdProperty); }
            set { SetValue(CertificateIdProperty, value); }
        }
        public string LicenceId
        {
            get { return (string)GetValue(LicenceIdProperty); }
            set { SetValue(LicenceIdProperty, value); }
        }
        public string VsdCertificateId
        {
            get { return (string)GetValue(VsdCertificateIdProperty); }
            set { SetValue(VsdCertificateIdProperty, value); }
        }
        public string DocumentNumber
        {
            get { return (string)GetValue(DocumentNumberProperty); }
            set { SetValue(DocumentNumberProperty, value); }
        }
        public int GtinQuantity
        {
            get { return (int)GetValue(GtinQuantityProperty); }
            set { SetValue(GtinQuantityProperty, value); }
        }
        public float ProductCost
        {
            get { return (float)GetValue(ProductCostProperty); }
            set { SetValue(ProductCostProperty, value); }
        }
        public string DocumentName
        {
            get { return (string)GetValue(DocumentNameProperty); }
            set { SetValue(DocumentNameProperty, value); }
        }
        public string Capacity
        {
            get { return (string)GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }
        public string TnVed
        {
            get { return (string)GetValue(TnVedProperty); }
            set { SetValue(TnVedProperty, value); }
        }



        private bool _isBio;
        private bool _isBeer;
        private DateTime _expiryDate;
        private volatile bool _isMilk = false;
        private volatile bool _isExpDate72 = false;
        private string _scanerComPort;
        /// <summary>
        /// Holds the connectors (Suz, Ismp) and the shared _timeouts value that throttles
        /// OnUpdateCodeStatuses.
        /// </summary>
        private readonly CommonModel _model;
        /// <summary>
        /// Camel-case settings used for every JSON body sent to a connector, so C# property names
        /// go out with a lower-case first letter.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Cancelled by OnWindowClosing; ScanerThreadProc checks _token on every pass and returns
        /// once cancellation is requested.
        /// </summary>
        public CancellationTokenSource _cancelTokenSource;
        public CancellationToken _token;
        /// <summary>
        /// Background task running ScanerThreadProc, started at the end of the constructor.
        /// </summary>
        private Task _scanerTask;
        /// <summary>
        /// Scanner device; the task polls its _isNewValue flag, reads _stringValue, and clears the
        /// flag after handling the value.
        /// </summary>
        CasScale _scaner;
        /// <summary>
        /// Backing field for SelectedReportIndex; the constructor writes it directly so the
        /// setter's reloads do not run before the code collections exist.
        /// </summary>
        int selectedReportIndex;
        /// <summary>
        /// Builds the whole initial state in one try block, in an order the later steps depend on:
        /// collections are created before their loaders, parameter selections before the status
        /// lists that read them, and the product before TnVed and the certificate fields. Any
        /// exception jumps to the catch, which shows a generic message and leaves the remaining
        /// steps undone, for instance commands unassigned and the scanner task not started.
        /// </summary>
        public ReportsViewModel(CommonModel model, int productCategory)
        {
            try
            {
                selectedReportIndex = GetDefaultReportIndexByCategory(productCategory);
                _log = log4net.LogManager.GetLogger(GetType());
                _model = model;
                // Category 7 sets IsBeer and category 9 sets IsBio; every other category leaves
                // both false.
                if (productCategory == 7)
                {
                    IsBeer = true;
                }
                else
                {
                    IsBeer = false;
                }
                if (productCategory == 9)
                {
                    IsBio = true;
                }
                else
                {
                    IsBio = false;
                }

                // Created before LoadCategories adds to it; the selected category below is fetched
                // by id from ProductsService, not picked from this list.
                ReportCategories = new ObservableCollection<ProductCategory>();
                LoadCategories();
                SelectedReportCategory = ProductsService.GetCategoryById(productCategory);
                
                ReportProducts = new ObservableCollection<ProductDto>();
                ReportProductPacks = new ObservableCollection<ProductDto>();
                // Places are loaded and the first becomes SelectedPlace, so category 7 utilisation
                // reports have a FiasId and Kpp to read.
                Places = new ObservableCollection<ActivityPlace>();
                LoadPlaces();
                if (Places.Count > 0) {
                    SelectedPlace = Places.FirstOrDefault();
                }
                // Loading packs also sets SelectedReportProductPack and derives
                // SelectedReportProduct from its TradeGtin; the assignment after the parameter
                // lists then replaces that product with the first product of the category.
                LoadProductsByCategoryId(productCategory);
                LoadProductPacksByCategoryId(productCategory);

                // Each list's first entry becomes the default; ElementAtOrDefault yields null for
                // an empty list, and later reads of RequestName on a null selection throw.
                ProductionTypes = MarkingParameterDto.GetProductionTypes();
                SelectedProductionType = ProductionTypes.ElementAtOrDefault(0);

                DocumentTypes = MarkingParameterDto.GetDocumentTypes();
                SelectedDocumentType = DocumentTypes.ElementAtOrDefault(0);

                RemoveReasons = MarkingParameterDto.GetRemoveReasons();
                SelectedRemoveReason = RemoveReasons.ElementAtOrDefault(0);

                CertificateTypes = MarkingParameterDto.GetCertificateTypes();
                SelectedCertificateType = CertificateTypes.ElementAtOrDefault(0);

                UsageTypes = MarkingParameterDto.GetUsageTypes();
                SelectedUsageType = UsageTypes.ElementAtOrDefault(0);

                // Aggregation pack types depend on the category, unlike the other parameter lists.
                AggregationPackTypes = MarkingParameterDto.GetAggregationPackTypes(productCategory);
                SelectedAggregationPackType = AggregationPackTypes.ElementAtOrDefault(0);

                CisTypes = MarkingParameterDto.GetCisTypes();
                SelectedCisType = CisTypes.ElementAtOrDefault(0);

                DropoutReasons = MarkingParameterDto.GetDropoutReasons();
                SelectedDropoutReason = DropoutReasons.ElementAtOrDefault(0);

                // The category's first product wins over the pack-derived one; with no products it
                // is null, and the ProductInfo read on the next line throws, ending initialization
                // in the catch.
                SelectedReportProduct = ReportProducts.ElementAtOrDefault(0);
                // ProductInfo is a JSON string deserialized as CrptNomenclatureMilk; only its
                // TnVedCode10 is kept here.
                TnVed = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).TnVedCode10;
                // The four code lists are created only now; the index setter and the loaders clear
                // and fill them, so none of those may run before this point.
                AviableReportMarkingCodes = new ObservableCollection<Code>();
                AviableReportMarkingPackCodes = new ObservableCollection<Code>();
                SelectedReportMarkingPackCodes = new ObservableCollection<Code>();
                SelectedReportMarkingCodes = new ObservableCollection<Code>();
                // Available codes start from the index-0 status list whatever the default index
                // is; the SSCC and TRANSPORT branches inside the loader still check
                // SelectedReportIndex.
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(0));

                // Pack codes of the selected pack product start from the index-3 status list,
                // statuses 1, 2, 6, 12 and 14.
                LoadMarkingPackCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(3));

                // Applies the first aggregation pack type: sets IsGroupPackType and
                // IsTransportPackType and reloads the lists that type uses, after which the first
                // available pack code is preselected.
                OnChangeAggregationPackType();
                SelectedAviableMarkingPackCode = AviableReportMarkingPackCodes.FirstOrDefault();
                // Release methods are filtered by the selected category's Id.
                ReportReleaseMethodTypes = MarkingParameterDto.GetReleaseMethodTypesByCategoryId(SelectedReportCategory.Id);
                SelectedReportReleaseMethodType = ReportReleaseMethodTypes.ElementAtOrDefault(0);

                // Commands are created after every list their handlers touch exists; each wraps
                // one of the private or public handlers further down.
                PutPrintReportCommand = new DelegateCommand(OnPutPrintReport, null);
                PutDropoutReportCommand = new DelegateCommand(OnPutDropoutReport, null);
                PutAggregationReportCommand = new DelegateCommand(OnPutAggregationReport, null);
                PutGroupAggregationReportCommand = new DelegateCommand(OnPutGroupAggregationReport, null);
                ChangeProductCommand = new DelegateCommand(OnChangeProduct, null);
                ChangeProductPackCommand = new DelegateCommand(OnChangeProductPack, null);
                PutToRecilculationCommand = new DelegateCommand(OnPutToRecilculation, null);
                RemoveFromRecilculationCommand = new DelegateCommand(OnRemoveFromRecilculation, null);
                ChangeAggregationPackTypeCommand = new DelegateCommand(OnChangeAggregationPackType, null);
                AddCodeToReportCommand = new DelegateCommand(OnAddCodeToReport, null);
                AddAllCodesToReportCommand = new DelegateCommand(OnAddAllCodesToReport, null);
                UpdateCodeStatuses = new DelegateCommand(OnUpdateCodeStatuses, null);
                RemoveCodeFromReportCommand = new DelegateCommand(OnRemoveCodeFromReport, null);
                RemoveAllCodesFromReportCommand = new DelegateCommand(OnRemoveAllCodesFromReport, null);
                AddPackCodeToReportCommand = new DelegateCommand(OnAddPackCodeToReport, null);
                AddAllPackCodesToReportCommand = new DelegateCommand(OnAddAllPackCodesToReport, null);
                RemovePackCodeFromReportCommand = new DelegateCommand(OnRemovePackCodeFromReport, null);
                RemoveAllPackCodesFromReportCommand = new DelegateCommand(OnRemoveAllPackCodesFromReport, null);
                ChangeCertificateTypeCommand = new DelegateCommand(OnChangeCertificateType, null);
                WindowClosingCommand = new DelegateCommand(OnWindowClosing, null);
                ChangeUsageTypeCommand = new DelegateCommand(OnChangeUsageType, null);
                GetAggregationInfoCommand = new DelegateCommand(OnGetAggregationInfo, null);
                GetReceiptCommand = new DelegateCommand(OnGetReceipt, null);
                ChangeReportPackCodeCommand = new DelegateCommand(OnChangeReportPackCode, null);
                SaveAggregationCommand = new DelegateCommand(OnSaveAggregation, null);



                // Fresh document objects that every later send reuses and partly overwrites.
                RecilculationDocument = new PutToRecilculationDocument();
                PrintKmDocument = new UtilisationReportDtoMilk();
                AggregationKmDocument = new AggregationReportDocument();
                DropoutDocument = new DropoutDocument();
                RemoveDocument = new RemoveDocument();
                // Three INN fields start with the configured INN; the send handlers also read
                // Settings.Instance.Inn directly for their participant fields.
                ParticipantInn = Settings.Instance.Inn;
                ProducerInn = Settings.Instance.Inn;
                OwnerInn = Settings.Instance.Inn;
                BuyerInn = "";
                _serializerSettings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                // Starting customs values, read by the LP_GOODS_IMPORT branch of
                // OnPutToRecilculation.
                CustomInfo = new Custom
                {
                    DeclarationDate = DateTime.Now,
                    DecisionCode = 10,
                    DeclarationNumber = "0000001",
                    CustomCode = "10129000"
                };
                // Every date field starts at the current moment, so the nullable casts in the send
                // handlers have a value to convert.
                ProductionDate = DateTime.Now;
                CertificateDate = DateTime.Now;
                DocumentDate = DateTime.Now;
                RemoveDate = DateTime.Now;
                LicenceDate = DateTime.Now;
                ExpiryDate = DateTime.Now;
                DocumentName = "";
                DocumentNumber = "";
                GtinQuantity = 0;
                ProductCost = 0;
                VsdCertificateId = "";
                CertificateId = "";
                // CONFORMITY_CERTIFICATE takes the certificate number and date from ProductInfo;
                // any other type takes the declaration number and date. The JSON is deserialized
                // again for each field read.
                if (SelectedCertificateType.RequestName.Equals("CONFORMITY_CERTIFICATE"))
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateDate;

                }
                else
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationDate;
                }

                // A null or default(DateTime) certificate date is replaced with now, so the
                // documents never carry the DateTime minimum and the date check in
                // CheckPutRecilculationParams has a real value.
                if ((CertificateDate == null) || CertificateDate == new DateTime())
                {
                    CertificateDate = DateTime.Now;
                }
                LicenceId = "";
                Capacity = "";
                // Source and token are created before the task starts because ScanerThreadProc
                // reads _token from its first pass.
                _cancelTokenSource = new CancellationTokenSource();
                _token = _cancelTokenSource.Token;
                ScanerComPort = Settings.Instance.ScanerComPort;
                // Opened once with the configured port; OnWindowClosing closes it.
                _scaner = new CasScale(ScanerComPort, 2);
                // A plain Task runs the endless polling loop on a thread-pool thread until
                // cancellation or an exception ends it.
                _scanerTask = new Task(ScanerThreadProc);
                _scanerTask.Start();
            }
            catch (Exception err)
            {

                // The caught exception is neither logged nor rethrown; the object stays partly
                // initialised.
                Utils.ShowErrorMessage("Проверьте загрузку справочников и настройки периферии", "Ошибка инициализации");
            }
        }

        private int getCategoryIdByProductCategory(ProductCategory productCategory) {
            switch (productCategory.Id)
            {
                case 1:
                    {
                        return 1;
                    }
                case 2:
                    {
                        return 2;
                    }
                case 6:
                    {
                        return 4;
                    }
                case 4:
                    {
                        return 8;
                    }
                case 5:
                    {
                        return 13;
                    }
                case 3:
                    {
                        return 5;
                    }
                case 7:
                    {
                        return 15;
                    }
                default:
                    {
                        return 8;
                    }
            }
        }
        /// <summary>
        /// Maps a category number to the initial report index: 4, 5, 7, 8, 9 and 10 give 0, every
        /// other value gives 1; for example 7 gives 0 and 6 gives 1.
        /// </summary>
        private int GetDefaultReportIndexByCategory(int productCategory)
        {
            if ((productCategory == 4) ||
                (productCategory == 5) ||
                (productCategory == 7) ||
                (productCategory == 8) ||
                (productCategory == 9) ||
                (productCategory == 10))
            {
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Validates an introduction report in a fixed order and stops at the first failure with a
        /// message box: TnVed must be exactly 10 characters, CertificateId non-empty, neither
        /// CertificateDate nor ProductionDate later than now, and at least one code selected. A
        /// null date compares false against DateTime.Now under lifted comparison, so it passes the
        /// date checks.
        /// </summary>
        private bool CheckPutRecilculationParams()
        {
            if (TnVed.Length != 10)
            {
                Utils.ShowErrorMessage(Consts.IncorrectVedNumber, "Ошибка");
                return false;
            }
            if (CertificateId == "")
            {
                Utils.ShowErrorMessage(Consts.NoCertificate, "Ошибка");
                return false;
            }
            if (CertificateDate > DateTime.Now)
            {
                Utils.ShowErrorMessage(Consts.IncorrectCertificateDate, "Ошибка");
                return false;
            }
            if (ProductionDate > DateTime.Now)
            {
                Utils.ShowErrorMessage(Consts.IncorrectProducedDate, "Ошибка");
                return false;
            }
            // Checked last, so with no codes selected a bad TnVed or date is still the message the
            // user sees.
            if (SelectedReportMarkingCodes.Count == 0)
            {
                Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Utilisation-report checks: for milk categories (4 and 9) the expiry date must not lie in
        /// the past, and at least one code must be selected.
        /// </summary>
        private bool CheckPutPrintReportParams()
        {
            if ((IsMilk) && (ExpiryDate < DateTime.Now))
            {
                Utils.ShowErrorMessage(Consts.IncorrectExpireDate, "Ошибка");
                return false;
            }
            
            if (SelectedReportMarkingCodes.Count == 0)
            {
                Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the code statuses that count as available for a report index. Index 0: 1 if the
        /// usage type is PRINTED, 2 if VERIFIED, then 3 and 7, so PRINTED gives [1, 3, 7]. Index 1:
        /// 1 and 2 first except for categories 4, 5, 8, 9 and 10, then 6, 4, 8, 13, so category 1
        /// gives [1, 2, 6, 4, 8, 13] and category 4 gives [6, 4, 8, 13]. Index 2 gives [1, 2, 9],
        /// index 3 gives [1, 2, 6, 12, 14].
        /// </summary>
        private List<int> GetNeedKmStatusListByReportIndex(int reportIndexId, int codeType = 0)
        {
            // A new list is built on every call, so loaders that append to the returned list do
            // not affect later calls.
            var statuses = new List<int>();
            switch (reportIndexId)
            {
                case 0:
                    // Reads SelectedUsageType.RequestName, so index 0 needs a usage type to be
                    // selected.
                    if (SelectedUsageType.RequestName.Equals("PRINTED"))
                    {
                        statuses.Add(1);
                    }
                    if (SelectedUsageType.RequestName.Equals("VERIFIED"))
                    {
                        statuses.Add(2);
                    }
                    statuses.Add(3);
                    statuses.Add(7);
                    return statuses;
                case 1:
                    if ((SelectedReportCategory.Id != 4) &&
                        (SelectedReportCategory.Id != 5) &&
                        (SelectedReportCategory.Id != 8) &&
                        (SelectedReportCategory.Id != 9) &&
                        (SelectedReportCategory.Id != 10))
                    {
                        statuses.Add(1);
                        statuses.Add(2);
                    }
                    statuses.Add(6);
                    statuses.Add(4);
                    statuses.Add(8);
                    statuses.Add(13);
                    return statuses;
                case 2:
                    statuses.Add(1);
                    statuses.Add(2);
                    statuses.Add(9);
                    return statuses;
                case 3:
                    statuses.Add(1);
                    statuses.Add(2);
                    statuses.Add(6);
                    statuses.Add(12);
                    statuses.Add(14);
                    return statuses;
            }
            // An index outside 0 to 3 falls through to an empty list, which the loaders pass on as
            // it is.
            return statuses;

        }

        /// <summary>
        /// Refills the available list with all codes of the selected product, without any status
        /// filter; the service's error text is not examined, and exceptions are logged and shown.
        /// </summary>
        private void LoadMarkingCodesByProduct()
        {
            try
            {
                AviableReportMarkingCodes.Clear();
                string error;
                foreach (var markingCode in OrdersService.GetMarkingCodesByProductDto(SelectedReportProduct, out error))
                {
                    AviableReportMarkingCodes.Add(markingCode);
                }

            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }

        /// <summary>
        /// Refills the available single-code list for the selected product and the given statuses.
        /// Only at report index 1 does the aggregation pack type matter: SSCC passes 1 and
        /// TRANSPORT passes 2 as the service's third argument, while every other case passes 0.
        /// Exceptions are logged and shown, leaving the list as far as it was filled.
        /// </summary>
        private void LoadMarkingCodesByProductAndStatusList(List<int> statuses)
        {
            try
            {
                AviableReportMarkingCodes.Clear();
                // The single & evaluates both operands, so SelectedAggregationPackType is
                // dereferenced even when the index is not 1; a null selection throws into the
                // catch.
                if ((SelectedAggregationPackType.RequestName == "SSCC")&(SelectedReportIndex ==1))
                {
                    string error;
                    foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatusList(SelectedReportProduct, statuses, 1 , out error))
                    {
                        AviableReportMarkingCodes.Add(markingCode);
                    }
                    return;
                }
                if ((SelectedAggregationPackType.RequestName == "TRANSPORT") & (SelectedReportIndex == 1))
                {
                    string error;
                    foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatusList(SelectedReportProduct, statuses, 2 , out error))
                    {
                        AviableReportMarkingCodes.Add(markingCode);
                    }
                    return;
                }
                string error1;
                foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatusList(SelectedReportProduct, statuses , 0, out error1))
                {
                    AviableReportMarkingCodes.Add(markingCode);
                }

            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }
        /// <summary>
        /// Fills the available pack-code list from the selected pack product
        /// (SelectedReportProductPack), not from SelectedReportProduct, with third argument 0.
        /// </summary>
        private void LoadMarkingPackCodesByProductAndStatusList(List<int> statuses)
        {
            try
            {
                AviableReportMarkingPackCodes.Clear();
                string error;
                foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatusList(SelectedReportProductPack, statuses,0, out error))
                {
                    AviableReportMarkingPackCodes.Add(markingCode);
                }

            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }
        /// <summary>
        /// Fills the available pack-code list with transport codes: appends statuses 1 and 2 to the
        /// list it is given, queries the selected product with third argument 2 and keeps codes
        /// with TypeId 2. The caller's list is modified; callers pass a fresh list from
        /// GetNeedKmStatusListByReportIndex, so index 2 turns [1, 2, 9] into [1, 2, 9, 1, 2].
        /// </summary>
        private void LoadTransportCodesByProductAndStatusList(List<int> statuses)
        {
            try
            {
                AviableReportMarkingPackCodes.Clear();
                statuses.Add(1);
                statuses.Add(2);
                string error;
                foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatusList(SelectedReportProduct, statuses, 2 ,out error).Where(mk=>mk.TypeId == 2 ).ToList())
                {
                    AviableReportMarkingPackCodes.Add(markingCode);
                }

            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }
        /// <summary>
        /// Fills the available pack-code list with SSCC codes: appends statuses 1 and 2, then
        /// queries one status at a time with third argument 1 and keeps codes with TypeId 1. Each
        /// entry of the list, repeats included, runs its own query and appends its results.
        /// </summary>
        private void LoadSSCCCodesByProductAndStatusList(List<int> statuses)
        {
            // These appends run before the try, directly on the list passed in.
            statuses.Add(1);
            statuses.Add(2);
            try
            {
                AviableReportMarkingPackCodes.Clear();
                
                foreach (var status in statuses)
                {
                    string error;
                    foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatus(SelectedReportProduct, status, 1 , out error).Where(mk => mk.TypeId == 1).ToList())
                    {
                        AviableReportMarkingPackCodes.Add(markingCode);
                    }
                }

            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }
        /// <summary>
        /// Same per-status query as the SSCC loader, but with no statuses appended and keeping only
        /// codes whose TypeId equals type; OnChangeAggregationPackType calls it with type 1.
        /// </summary>
        private void LoadPackCodesByProductTypeAndStatusList(List<int> statuses, int type)
        {
            try
            {
                AviableReportMarkingPackCodes.Clear();
                foreach (var status in statuses)
                {
                    string error;
                    foreach (var markingCode in OrdersService.GetMarkingCodesByProductDtoAndStatus(SelectedReportProduct, status, 1 , out error).Where(mk => mk.TypeId == type).ToList())
                    {
                        AviableReportMarkingPackCodes.Add(markingCode);
                    }
                }
            }
            catch (Exception err)
            {
                _log.Error("Произошла ошибка при обновлении кодов маркировки", err);
                Utils.ShowErrorMessage(err.Message, "Произошла ошибка при обновлении кодов маркировки");
            }
        }
        /// <summary>
        /// Appends the category's products without clearing, so it expects an empty ReportProducts,
        /// as created in the constructor.
        /// </summary>
        private void LoadProductsByCategoryId(int categoryId)
        {
            try
            {
                foreach (var product in ProductsService.GetProductsDtoByCategory(categoryId))
                {
                    ReportProducts.Add(product);
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки номенклатуры", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки номенклатуры");
            }
        }
        /// <summary>
        /// Appends the category's pack products and, when there is at least one, selects the first
        /// pack and sets SelectedReportProduct to the product carrying the pack's TradeGtin.
        /// Failures are only logged, with no message box.
        /// </summary>
        private void LoadProductPacksByCategoryId(int categoryId)
        {
            try
            {
                foreach (var product in ProductsService.GetProductPacksDtoByCategory(categoryId))
                {
                    ReportProductPacks.Add(product);
                }
                if (ReportProductPacks.Count > 0) {
                    SelectedReportProductPack = ReportProductPacks.FirstOrDefault();
                    string error;
                    SelectedReportProduct = ProductDto.FromModel(ProductsService.GetProductByGtin(SelectedReportProductPack.TradeGtin, out error));
                }
                
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки упаковок", err);
            }
        }
        /// <summary>
        /// Appends the categories returned by OrdersService; the out error text is not examined.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                string error;

                foreach (var category in OrdersService.GetProductCategories(out error))
                {
                    ReportCategories.Add(category);
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки категорий", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки категорий");
            }
        }

        /// <summary>
        /// Appends the activity places returned by PartnersService; the out error text is not
        /// examined.
        /// </summary>
        private void LoadPlaces()
        {
            try
            {
                string error;

                foreach (var plc in PartnersService.GetActivityPlaces(out error))
                {
                    Places.Add(plc);
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки МОД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки МОД");
            }
        }

        /// <summary>
        /// Places one scanned code, and the first matching rule wins: already selected gives an
        /// error; an exact match among available codes is moved to the selection; an exact match
        /// among available pack codes at report index 3 is added as a pack code and its children
        /// loaded; an available code equal to GS1.Parse2String of the scanned text is moved;
        /// otherwise an invalid-status error. Each test asks for exactly one match, so a code
        /// listed twice matches no rule.
        /// </summary>
        internal void AddMarkingCodeByCode(Code scanerCode)
        {
            if (SelectedReportMarkingCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).Count() == 1)
            {
                Utils.ShowErrorMessage($"Код {scanerCode.MarkingCode} добавлен ранее", "Ошибка");
                return;
            }
            if (AviableReportMarkingCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).Count() == 1 )
            {
                // The scanned Code object is what enters the selection, and it may be a different
                // instance from the listed one, so the available entry is removed by matching
                // MarkingCode.
                SelectedReportMarkingCodes.Add(scanerCode);
                AviableReportMarkingCodes.Remove(AviableReportMarkingCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).FirstOrDefault());
                return;
            }
            if (AviableReportMarkingPackCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).Count() == 1 && selectedReportIndex == 3)
            {
                // It also becomes the current available pack code, and SetNewProductPack then
                // replaces the selected single codes with the pack's children.
                SelectedAviableMarkingPackCode = scanerCode;
                SelectedReportMarkingPackCodes.Add(scanerCode);
                AviableReportMarkingPackCodes.Remove(AviableReportMarkingPackCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).FirstOrDefault());
                SetNewProductPack(scanerCode);
                return;
            }

            // Compares against the scanned code after GS1.Parse2String, so an available entry
            // stored in that converted form still matches a scan in raw form; the raw scanned
            // object is what gets added.
            if (AviableReportMarkingCodes.Where(mk => mk.MarkingCode == GS1.Parse2String(scanerCode.MarkingCode)).Count() == 1)
            {
                SelectedReportMarkingCodes.Add(scanerCode);
                AviableReportMarkingCodes.Remove(AviableReportMarkingCodes.Where(mk => mk.MarkingCode == GS1.Parse2String(scanerCode.MarkingCode)).FirstOrDefault());
                return;
            }
            if (AviableReportMarkingPackCodes.Where(mk => mk.MarkingCode == scanerCode.MarkingCode).Count() == 1 && selectedReportIndex == 3)
            {
                SelectedAviableMarkingPackCode = scanerCode;
                SelectedReportMarkingPackCodes.Add(scanerCode);
                AviableReportMarkingPackCodes.Remove(AviableReportMarkingPackCodes.Where(mk => mk.MarkingCode == GS1.Parse2String(scanerCode.MarkingCode)).FirstOrDefault());
                SetNewProductPack(scanerCode);
                return;
            }

            // Reached when the database knows the code but it sits in neither list, for example
            // because its status is not in the current index's status list.
            Utils.ShowErrorMessage($"Код {scanerCode.MarkingCode} недопустимый статус", "Ошибка");

        }
        /// <summary>
        /// Replaces the selected single codes with the children of a pack code, looked up by its
        /// MarkingCodeId. Any exception is swallowed, leaving the list cleared or only partly
        /// filled.
        /// </summary>
        private void SetNewProductPack(Code packCode) {
            try{
                SelectedReportMarkingCodes.Clear();
                string error;
                foreach (var markingCode in OrdersService.GetMarkingCodesByParentId(packCode.MarkingCodeId, out error))
                {
                    SelectedReportMarkingCodes.Add(markingCode);
                }
            }catch{ }
    }
        /// <summary>
        /// Background loop: polls the scanner flag without pausing, looks each new value up in the
        /// database, and passes found codes to AddMarkingCodeByCode on the UI thread. It returns
        /// when _token is cancelled; any exception ends the loop for good after a message box and a
        /// log entry.
        /// </summary>
        public void ScanerThreadProc()
        {
            try
            {
                while (true)
                {
                    if (_token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (_scaner._isNewValue)
                    {
                        string error;
                        Code scanerCode = OrdersService.GetMarkingCodeByMk(_scaner._stringValue, out error);
                        if (scanerCode != null)
                        {
                            // Dispatcher.Invoke is needed because AddMarkingCodeByCode changes
                            // dependency properties and bound collections owned by the UI thread;
                            // it blocks until that work finishes, so the flag below is cleared
                            // only afterwards.
                            Dispatcher.Invoke(
                              new Action(
                                () =>
                                {
                                    AddMarkingCodeByCode(scanerCode);
                                }));
                        }
                        else
                        {
                            // Shown from the worker thread, not through the dispatcher; the
                            // scanned text is appended directly after the message text.
                            Utils.ShowErrorMessage("Код не найден" + _scaner._stringValue, "Ошибка");
                        }
                        // Clearing the flag marks the value handled; the loop reads no other value
                        // until this happens.
                        _scaner._isNewValue = false;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("Не удается прочитать данные!");
                _log.Error("Ошибка в потоке прослушивания сканера", err);
            }
            Thread.Sleep(100);

        }


        /// <summary>
        /// Maps a release method's RequestName to the document type OnPutToRecilculation sends:
        /// REMAINS to LP_INTRODUCE_OST, PRODUCTION to LP_INTRODUCE_GOODS, COMISSION to
        /// LK_INDI_COMMISSIONING, IMPORT to LP_GOODS_IMPORT, CROSSBORDER to a crossborder type,
        /// CONTRACT_COMMISSIONING to LK_CONTRACT_COMMISSIONING. OnPutToRecilculation builds
        /// documents only for goods, stock, contract and import types; the others reach its
        /// unsupported-method message.
        /// </summary>
        public string GetDocumentTypeNameByReleaseMethodType(MarkingParameterDto releaseMethodType)
        {

            if (releaseMethodType.RequestName == "REMAINS")
            {
                return "LP_INTRODUCE_OST";
            }
            else if (releaseMethodType.RequestName == "PRODUCTION")
            {
                return "LP_INTRODUCE_GOODS";
            }
            else if (releaseMethodType.RequestName == "COMISSION")
            {
                return "LK_INDI_COMMISSIONING";
            }
            else if (releaseMethodType.RequestName == "IMPORT")
            {
                return "LP_GOODS_IMPORT";
            }
            else if (releaseMethodType.RequestName == "CROSSBORDER")
            {
                return "СROSSBORDER";
            }
            else if (releaseMethodType.RequestName == "CONTRACT_COMMISSIONING")
            {
                return "LK_CONTRACT_COMMISSIONING";
            }
            // Any other RequestName is treated like PRODUCTION.
            return "LP_INTRODUCE_GOODS";
        }
        /// <summary>
        /// Lets other code switch the product and get the same reload that ChangeProductCommand
        /// performs.
        /// </summary>
        internal void SetSelectedReportProduct(ProductDto reportProduct)
        {
            SelectedReportProduct = reportProduct;
            OnChangeProduct();
        }
        /// <summary>
        /// Commands bound by the view; the constructor assigns them to the handlers below.
        /// </summary>
        public DelegateCommand ChangeProductPackCommand { get; set; }
        public DelegateCommand ChangeProductCommand { get; set; }
        public DelegateCommand ChangeAggregationPackTypeCommand { get; set; }
        public DelegateCommand RemoveFromRecilculationCommand { get; set; }
        public DelegateCommand PutToRecilculationCommand { get; set; }
        public DelegateCommand PutPrintReportCommand { get; set; }
        public DelegateCommand PutDropoutReportCommand { get; set; }
        public DelegateCommand PutAggregationReportCommand { get; set; }
        public DelegateCommand PutGroupAggregationReportCommand { get; set; }
        public DelegateCommand AddCodeToReportCommand { get; set; }
        public DelegateCommand AddCodeToReportTestCommand { get; set; }
        public DelegateCommand AddAllCodesToReportCommand { get; set; }
        public DelegateCommand RemoveCodeFromReportCommand { get; set; }
        public DelegateCommand RemoveAllCodesFromReportCommand { get; set; }
        public DelegateCommand UpdateCodeStatuses { get; set; }
        public DelegateCommand WindowClosingCommand { get; set; }
        public DelegateCommand ChangeUsageTypeCommand { get; set; }
        public DelegateCommand GetAggregationInfoCommand { get; set; }
        public DelegateCommand GetReceiptCommand { get; set; }
        public DelegateCommand ChangeReportPackCodeCommand { get; set; }
        public DelegateCommand SaveAggregationCommand { get; set; }
        public DelegateCommand AddPackCodeToReportCommand { get; set; }
        public DelegateCommand AddAllPackCodesToReportCommand { get; set; }
        public DelegateCommand RemovePackCodeFromReportCommand { get; set; }
        public DelegateCommand RemoveAllPackCodesFromReportCommand { get; set; }
        public DelegateCommand ChangeCertificateTypeCommand { get; set; }


        /// <summary>
        /// A new DelegateCommand<object> is built on every read. The parameter must be a
        /// Collection&lt;object&gt; holding Code items, for example a grid's selected items.
        /// Anything else throws inside the handler's try and is ignored without a message.
        /// </summary>
        public ICommand AddCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o => AddCodes((System.Collections.ObjectModel.Collection<object>)o));
            }
        }

        /// <summary>
        /// Same parameter contract as AddCodesCommand, routing the passed items to RemoveCodes.
        /// </summary>
        public ICommand RemoveCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o => RemoveCodes((System.Collections.ObjectModel.Collection<object>)o));
            }
        }
        /// <summary>
        /// Same parameter contract as AddCodesCommand, routing the passed items to AddPackCodes.
        /// </summary>
        public ICommand AddPackCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o => AddPackCodes((System.Collections.ObjectModel.Collection<object>)o));
            }
        }

        /// <summary>
        /// Same parameter contract as AddCodesCommand, routing the passed items to RemovePackCodes.
        /// </summary>
        public ICommand RemovePackCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o => RemovePackCodes((System.Collections.ObjectModel.Collection<object>)o));
            }
        }


        /// <summary>
        /// Moves the passed codes from the selected list back to the available list, then makes the
        /// first remaining selected code current. The guard checks SelectedReportMarkingCode, the
        /// current item, rather than the passed collection.
        /// </summary>
        private void RemoveCodes(System.Collections.ObjectModel.Collection<Object> o)
        {
            try
            {

                // ToList copies the items first; if the collection is a grid's live selection it
                // can change as codes leave the bound list, so the loop works on the copy.
                List<Code> items = o.Cast<Code>().ToList();
                if (SelectedReportMarkingCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }

                foreach (Code code in items)
                {
                    // Remove relies on Code's equality to find the entry; adding to the available
                    // list first keeps the code listed somewhere throughout.
                    AviableReportMarkingCodes.Add(code);
                    SelectedReportMarkingCodes.Remove(code);
                }

                if (SelectedReportMarkingCodes.Count > 0)
                {
                    SelectedReportMarkingCode = SelectedReportMarkingCodes.FirstOrDefault();
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves the passed codes into the selection, skipping any whose MarkingCode is already
        /// selected; skipped ones stay in the available list. After each item the first available
        /// code becomes current again.
        /// </summary>
        private void AddCodes(System.Collections.ObjectModel.Collection<Object> o)
        {
            try
            {

                List<Code> items = o.Cast<Code>().ToList();
                if (items.Count == 0)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }
                foreach (Code code in items)
                {
                    if (SelectedReportMarkingCodes.Where(c => c.MarkingCode == code.MarkingCode).Count() == 0)
                    {
                        SelectedReportMarkingCodes.Add(code);
                        AviableReportMarkingCodes.Remove(code);
                    }
                    if (AviableReportMarkingCodes.Count > 0)
                    {

                        SelectedAviableMarkingCode = AviableReportMarkingCodes.FirstOrDefault();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Pack-code counterpart of RemoveCodes, guarded by SelectedReportMarkingPackCode instead.
        /// </summary>
        private void RemovePackCodes(System.Collections.ObjectModel.Collection<Object> o)
        {
            try
            {

                List<Code> items = o.Cast<Code>().ToList();
                if (SelectedReportMarkingPackCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }

                foreach (Code code in items)
                {
                    AviableReportMarkingPackCodes.Add(code);
                    SelectedReportMarkingPackCodes.Remove(code);
                }

                if (SelectedReportMarkingPackCodes.Count > 0)
                {
                    SelectedReportMarkingPackCode = SelectedReportMarkingPackCodes.FirstOrDefault();
                }
            }
            catch { }
        }

        /// <summary>
        /// Pack-code counterpart of AddCodes, also keeping the first available pack code current
        /// while any remain.
        /// </summary>
        private void AddPackCodes(System.Collections.ObjectModel.Collection<Object> o)
        {
            try
            {

                List<Code> items = o.Cast<Code>().ToList();
                if (items.Count == 0)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }
                foreach (Code code in items)
                {
                    if (SelectedReportMarkingPackCodes.Where(c => c.MarkingCode == code.MarkingCode).Count() == 0)
                    {
                        SelectedReportMarkingPackCodes.Add(code);
                        AviableReportMarkingPackCodes.Remove(code);
                    }
                    // The first selected pack code becomes current after each item, so
                    // OnSaveAggregation and OnChangeReportPackCode have a pack to work on.
                    SelectedReportMarkingPackCode = SelectedReportMarkingPackCodes.FirstOrDefault();
                    if (AviableReportMarkingPackCodes.Count > 0)
                    {
                        SelectedAviableMarkingPackCode = AviableReportMarkingPackCodes.FirstOrDefault();
                    }
                }
            }
            catch { }
        }



        /// <summary>
        /// Reloads everything that depends on the selected product: pack codes for the SSCC or
        /// TRANSPORT pack types, the available single codes, TnVed and the certificate or
        /// declaration fields, then clears the selected codes. The loads run before the null check,
        /// so with no product they query with null, and the check then stops before the ProductInfo
        /// reads.
        /// </summary>
        public void OnChangeProduct()
        {
            try
            {

                // The pack list is reloaded here only for SSCC and TRANSPORT; for GROUP and other
                // types OnChangeAggregationPackType fills it itself.
                if (SelectedAggregationPackType.RequestName == "SSCC")
                {
                    LoadSSCCCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                }
                if (SelectedAggregationPackType.RequestName == "TRANSPORT")
                {
                    LoadTransportCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                }
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                if (SelectedReportProduct == null)
                {
                    return;
                }
                TnVed = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).TnVedCode10;
                // The VSD certificate field does not come from ProductInfo, so it is reset for the
                // new product.
                VsdCertificateId = "";
                if (SelectedCertificateType.RequestName.Equals("CONFORMITY_CERTIFICATE"))
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateDate;

                }
                else
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationDate;
                }

                if ((CertificateDate == null) || CertificateDate == new DateTime())
                {
                    CertificateDate = DateTime.Now;
                }
                // Selected codes belonged to the previous product, so they are dropped last, once
                // all reloads succeeded; an exception earlier leaves them in place.
                SelectedReportMarkingCodes.Clear();
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ из БД");
            }
        }
        /// <summary>
        /// Refills CertificateId and CertificateDate from the product's ProductInfo for the newly
        /// chosen type, by the same rule as the constructor: CONFORMITY_CERTIFICATE reads the
        /// certificate fields, anything else the declaration fields, and a missing date becomes
        /// now.
        /// </summary>
        public void OnChangeCertificateType()
        {
            try
            {
                if (SelectedReportProduct == null)
                {
                    return;
                }
                if (SelectedCertificateType.RequestName.Equals("CONFORMITY_CERTIFICATE"))
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).CertificateDate;
                }
                else
                {
                    CertificateId = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationNumber;
                    CertificateDate = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).DeclarationDate;
                }
                if ((CertificateDate == null) || CertificateDate == new DateTime())
                {
                    CertificateDate = DateTime.Now;
                }
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки документации", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки документации");
            }
        }
        /// <summary>
        /// The usage type feeds the index-0 status list (PRINTED adds 1, VERIFIED adds 2), so the
        /// available codes are reloaded; TnVed is read again and the VSD field cleared.
        /// </summary>
        public void OnChangeUsageType()
        {
            try
            {
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                TnVed = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(SelectedReportProduct.ProductInfo).TnVedCode10;
                VsdCertificateId = "";
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ из БД");
            }
        }
        /// <summary>
        /// Asks the connector which codes are aggregated under the current available code, sent in
        /// its GS1.Parse2String form, and lists each returned entry on its own line. A null
        /// aggregationUnit means failure, and the connector's error text is shown instead.
        /// </summary>
        public void OnGetAggregationInfo()
        {
            try
            {
                string error;
                var aggregationInfo = _model.Suz.GetAggregationInfo(out error, GS1.Parse2String(SelectedAviableMarkingCode.MarkingCode));
                if (aggregationInfo.aggregationUnit == null)
                {
                    Utils.ShowErrorMessage(error, "Ошибка");
                    return;
                }
                string status = "";
                foreach (var ki in aggregationInfo.aggregationUnit.sntins)
                {
                    status = status + $"Агрегат: {ki}" + "\n";
                }
                Utils.ShowInfoMessage(status, "КИ:" + SelectedAviableMarkingCode.MarkingCode);
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ из БД");
            }
        }

        /// <summary>
        /// Stores in the database that the selected single codes belong to the current pack code,
        /// identified by its MarkingCodeId. The service's error text is not examined, so the
        /// success message appears unless an exception is thrown, for example when no pack code is
        /// current.
        /// </summary>
        public void OnSaveAggregation()
        {
            try
            {
                string error;
                OrdersService.SaveAggregation(SelectedReportMarkingCodes.ToList(),
                    SelectedReportMarkingPackCode.MarkingCodeId, out error);
                Utils.ShowInfoMessage("Агрегация успешно сохранена", "Информация");
            }
            catch (Exception err)
            {
                Utils.ShowErrorMessage("Агрегация не сохранена", "Ошибка");
            }
        }
        /// <summary>
        /// Dropping the selection first means a null pack code leaves the selected list empty;
        /// otherwise it is refilled with that pack's children.
        /// </summary>
        public void OnChangeReportPackCode()
        {
            SelectedReportMarkingCodes.Clear();
            if (SelectedReportMarkingPackCode != null) {
                SetNewProductPack(SelectedReportMarkingPackCode);
            }
        }
        /// <summary>
        /// Fetches receipts for the order of the current available code and shows one numbered line
        /// per receipt with its state, so two receipts give lines numbered 1 and 2. A null Receipts
        /// collection shows the connector's error text instead.
        /// </summary>
        public void OnGetReceipt()
        {
            try
            {
                string error;
                var receipts = _model.Suz.GetReceipts(out error, SelectedAviableMarkingCode.OrderId);
                if (receipts.Receipts == null)
                {
                    Utils.ShowErrorMessage(error, "Ошибка");
                    return;
                }
                string status = "";
                int number = 1;
                foreach (var rec in receipts.Receipts)
                {
                    status = status + $"Квитанция №{number} {rec.State}" + "\n";
                    number++;
                }
                Utils.ShowInfoMessage(status, "КИ:" + SelectedAviableMarkingCode.MarkingCode);


            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ из БД");
            }
        }
        /// <summary>
        /// Switching packs drops the selected pack codes, resolves the pack's TradeGtin to the
        /// single-unit product, reloads the pack and single code lists for the current index and
        /// preselects the first available pack code. With no pack selected it stops right after
        /// clearing.
        /// </summary>
        public void OnChangeProductPack()
        {
            try
            {
                SelectedReportMarkingPackCodes.Clear();
                if (SelectedReportProductPack == null)
                {
                    return;
                }
                string error;
                SelectedReportProduct = ProductDto.FromModel(ProductsService.GetProductByGtin(SelectedReportProductPack.TradeGtin, out error));
                LoadMarkingPackCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                if (AviableReportMarkingPackCodes.Count > 0) {
                    SelectedAviableMarkingPackCode = AviableReportMarkingPackCodes.FirstOrDefault();
                }
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ упаковок из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ упаковок  из БД");
            }
        }
        /// <summary>
        /// Sets the two visibility flags from the pack type and reloads lists for it. TRANSPORT
        /// shows only transport fields and reloads the product, which loads TypeId 2 codes into the
        /// pack list. GROUP shows only group fields, reloads the pack, then refills the pack list
        /// from the index-3 status list. Any other type, such as SSCC, sets both flags, reloads the
        /// product, then refills the pack list with TypeId 1 codes for the current index.
        /// </summary>
        public void OnChangeAggregationPackType()
        {
            try
            {
                if (SelectedAggregationPackType.RequestName == "TRANSPORT")
                {
                    // The flags also choose OnPutAggregationReport's branch: group only takes the
                    // pack product's Multiplier as capacity, transport only takes the typed pack
                    // id, and both together take the current available pack code with the typed
                    // count.
                    IsGroupPackType = false;
                    IsTransportPackType = true;
                    OnChangeProduct();
                }
                else if (SelectedAggregationPackType.RequestName == "GROUP")
                {
                    IsGroupPackType = true;
                    IsTransportPackType = false;
                    OnChangeProductPack();
                    LoadMarkingPackCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(3));
                }
                else
                {
                    IsGroupPackType = true;
                    IsTransportPackType = true;
                    OnChangeProduct();
                    LoadPackCodesByProductTypeAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex), 1);
                }
            }
            catch (Exception err)
            {
                _log.Error("Ошибка загрузки КМ из БД", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка загрузки КМ из БД");
            }
        }
        /// <summary>
        /// Sends the utilisation report for the selected codes in chunks of up to 1000, recording
        /// each chunk as a document of type 1 and giving its codes status 3. Checks run in this
        /// order: the weight check for category 4, the user's confirmation, then
        /// CheckPutPrintReportParams.
        /// </summary>
        private void OnPutPrintReport()
        {
            // For category 4 products with variable quantity (IsVarQuantity "ДА" or "true") and
            // Multiplier 1, every code must carry a weight; GS1.Parse2Weight returning 0 for any
            // code cancels the whole send before the confirmation prompt.
            if (SelectedReportCategory.Id == 4) {
                if (((SelectedReportProduct.NomenclatureItem.IsVarQuantity == "ДА")||(SelectedReportProduct.NomenclatureItem.IsVarQuantity == "true")) && SelectedReportProduct.Multiplier == 1) {
                    foreach (Code mk in SelectedReportMarkingCodes) {
                        if (GS1.Parse2Weight(mk.MarkingCode) == 0) {
                            Utils.ShowInfoMessage("В коде марикровки отсутствуют данные о весе, отправка отчета отменена", "Информация");
                            return;
                        }
                    }
                }
            }

            if (Utils.ShowQuestionMessage("Отправить отчет о нанесении?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета о нанесении отменена", "Информация");
                return;
            }
            if (!CheckPutPrintReportParams())
            {
                return;
            }

            try
            {
                PrintKmDocument.Capacity = Capacity;
                PrintKmDocument.CisType = ProductsService.GetCisTypeByProduct(SelectedReportProduct);
                // Exactly one expiry field is filled, yyMMdd by default and yyMMddHHmm when
                // IsExpDate72; the other is set to null so a value from an earlier send on the
                // reused document does not linger.
                if (!IsExpDate72) {
                    PrintKmDocument.ExpDate = ExpiryDate.ToString("yyMMdd");
                    PrintKmDocument.ExpDate72 = null;
                } else{
                    PrintKmDocument.ExpDate72 = ExpiryDate.ToString("yyMMddHHmm");
                    PrintKmDocument.ExpDate = null;
                }
                
                PrintKmDocument.UsageType = SelectedUsageType.RequestName;
                PrintKmDocument.UsedInProduction = 0;
                PrintKmDocument.ParticipantId = Settings.Instance.Inn;
                // Category 7 adds place data from SelectedPlace, and categories 5, 7 and 9 carry
                // production and expiration dates as dd.MM.yyyy.
                if (SelectedReportCategory.Id == 7)
                {
                    PrintKmDocument.FiasId = SelectedPlace.FiasId;
                    PrintKmDocument.Kpp = SelectedPlace.Kpp;
                    PrintKmDocument.ProductionDate = ((DateTime)ProductionDate).ToString("dd.MM.yyyy HH:MM:sszz");
                    PrintKmDocument.ProductionDate = ((DateTime)ProductionDate).ToString("dd.MM.yyyy");
                    PrintKmDocument.ExpirationDate = ExpiryDate.ToString("dd.MM.yyyy");
                }
                if (SelectedReportCategory.Id == 9)
                {
                    PrintKmDocument.ProductionDate = ((DateTime)ProductionDate).ToString("dd.MM.yyyy");
                    PrintKmDocument.ExpirationDate = ExpiryDate.ToString("dd.MM.yyyy");
                }
                if (SelectedReportCategory.Id == 5)
                {
                    PrintKmDocument.ProductionDate = ((DateTime)ProductionDate).ToString("dd.MM.yyyy");
                    PrintKmDocument.ExpirationDate = ExpiryDate.ToString("dd.MM.yyyy");
                }
                int markingCodesCounter = 0;
                string[] ids;
                
                // The counter is still 0, so this sizes the first array: 1000 entries when at
                // least 1000 codes are selected, otherwise Count % 1000, which equals Count (300
                // codes give an array of 300).
                if ((SelectedReportMarkingCodes.Count - markingCodesCounter) >= 1000)
                {
                    PrintKmDocument.Sntins = new string[1000];
                    ids = new string[1000];
                }
                else
                {
                    PrintKmDocument.Sntins = new string[SelectedReportMarkingCodes.Count % 1000];
                    ids = new string[SelectedReportMarkingCodes.Count % 1000];
                }
                foreach (var code in SelectedReportMarkingCodes)
                {
                    PrintKmDocument.Sntins[markingCodesCounter % 1000] = code.MarkingCode;
                    ids[markingCodesCounter % 1000] = code.MarkingCodeId;
                    // A chunk is posted after every 1000th code, at counter 999, 1999 and so on.
                    // For 2500 codes the posts happen at 999 and 1999. Then 2500 - 1999 - 1 = 500
                    // codes remain, below 1000, so the last array is 2500 % 1000 = 500 long and is
                    // posted after the loop. For 2000 codes the refill after 1999 gives 2000 % 1000
                    // = 0, an empty array.
                    if ((markingCodesCounter + 1) % 1000 == 0 & markingCodesCounter > 0)
                    {
                        string error;
                        string documentId;
                        if (_model.Suz.PostUtilization(out error, out documentId, JsonConvert.SerializeObject(PrintKmDocument, _serializerSettings)))
                        {
                            string error1;
                            // On success the codes of this chunk, by id, get status 3 linked to
                            // the returned documentId before the next chunk starts.
                            OrdersService.SetMarkingCodeListStatusAndReportIdNew(ids, 3, documentId, 1, out error1);
                            string error2;
                            DocumentsService.CreateDocument(new DocumentDto { DocumentId = documentId, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = 1, CategoryId = SelectedReportCategory.Id }, out error2);
                            // Sizes the next array from the codes not yet placed, which number
                            // Count - counter - 1.
                            if ((SelectedReportMarkingCodes.Count - markingCodesCounter - 1) >= 1000)
                            {
                                PrintKmDocument.Sntins = new string[1000];
                                ids = new string[1000];
                            }
                            else
                            {
                                PrintKmDocument.Sntins = new string[SelectedReportMarkingCodes.Count % 1000];
                                ids = new string[SelectedReportMarkingCodes.Count % 1000];
                            }
                        }
                        else
                        {
                            // A failed chunk stops the send; chunks already posted stay posted and
                            // recorded, and the selected list is kept.
                            _log.Error("Ошибка отправки отчета о нанесении");
                            Utils.ShowErrorMessage("Ошибка  отправки отчета о нанесении", "Ошибка");
                           
                            return;
                        }
                    }
                    markingCodesCounter += 1;
                }
                // An empty array means every code went out in full chunks, as with exactly 1000
                // codes, so only the lists are refreshed.
                if (PrintKmDocument.Sntins.Length == 0)
                {
                    AviableReportMarkingCodes.Clear();
                    LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    SelectedReportMarkingCodes.Clear();
                    return;
                }
                else
                {
                    string error;
                    string documentId;
                    if (_model.Suz.PostUtilization(out error, out documentId, JsonConvert.SerializeObject(PrintKmDocument, _serializerSettings)))
                    {
                        string error1;
                        OrdersService.SetMarkingCodeListStatusAndReportIdNew(ids, 3, documentId, 1, out error1);
                        string error2;
                        DocumentsService.CreateDocument(new DocumentDto { DocumentId = documentId, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = 1, CategoryId = SelectedReportCategory.Id }, out error2);
                        AviableReportMarkingCodes.Clear();
                        LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                        SelectedReportMarkingCodes.Clear();
                    }
                    else
                    {
                        _log.Error("Ошибка отправки отчета о нанесении");
                        // Here the connector's error text is shown, unlike the in-loop failure,
                        // which shows a fixed message.
                        Utils.ShowErrorMessage(error, "Ошибка  отправки отчета о нанесении");
                    }
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка обновления КМ после отправки отчета о нанесении", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка обновления КМ после отправки отчета о нанесении");
            }
        }
        /// <summary>
        /// Sends one aggregation unit holding all selected codes. Each code is reduced to its GS1
        /// elements 01 (GTIN) and 21 (serial number), joined as "01" + GTIN + "21" + serial; a code
        /// lacking either throws into the catch. Capacity and unit serial depend on the pack-type
        /// flags, and the send is refused when more codes are selected than the capacity allows.
        /// </summary>
        private void OnPutAggregationReport()
        {
            if (Utils.ShowQuestionMessage("Отправить отчет об агрегации?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета об агрегации отменена", "Информация");
                return;
            }
            try
            {

                AggregationKmDocument.ParticipantId = Settings.Instance.Inn;
                AggregationKmDocument.AggregationUnits = new AggregationUnit[1];
                AggregationKmDocument.AggregationUnits[0] = new AggregationUnit
                {
                    AggregationType = "AGGREGATION",
                    AggrigationUnitCapacity = 1,
                    AggregatedItemsCount = 1,
                    Sntins = new string[SelectedReportMarkingCodes.Count]
                };
                int numberCodes = 0;
                foreach (var code in SelectedReportMarkingCodes)
                {
                    AggregationKmDocument.AggregationUnits[0].Sntins[numberCodes] = "01" + GS1.Parse(code.MarkingCode).Where(e => e.AICode == "01").FirstOrDefault().Value + "21" + GS1.Parse(code.MarkingCode).Where(e => e.AICode == "21").FirstOrDefault().Value;
                    numberCodes++;
                }

                // Group flag set: the unit is the current available pack code. Group only:
                // capacity is the pack product's Multiplier. Group and transport together:
                // capacity is the typed count when it parses.
                if (IsGroupPackType)
                {
                    AggregationKmDocument.AggregationUnits[0].UnitSerialNumber = SelectedAviableMarkingPackCode.MarkingCode;
                    if (!IsTransportPackType)
                    {
                        AggregationKmDocument.AggregationUnits[0].AggrigationUnitCapacity = SelectedReportProductPack.Multiplier;
                    }
                    else
                    {
                        int capacity;
                        if (int.TryParse(AggregationPackItemsCount, out capacity))
                        {
                            AggregationKmDocument.AggregationUnits[0].AggrigationUnitCapacity = capacity;
                        }
                    }
                }
                else
                {
                    // Transport only: the unit serial is the typed AggregationPackId and capacity
                    // the typed count when it parses.
                    AggregationKmDocument.AggregationUnits[0].UnitSerialNumber = AggregationPackId;
                    int capacity;
                    if (int.TryParse(AggregationPackItemsCount, out capacity))
                    {
                        AggregationKmDocument.AggregationUnits[0].AggrigationUnitCapacity = capacity;
                    }
                }
                AggregationKmDocument.AggregationUnits[0].AggregatedItemsCount = numberCodes;
                // Example: 3 codes with a count that does not parse keep capacity 1 from the
                // initializer; 3 > 1, so the report is refused.
                if (AggregationKmDocument.AggregationUnits[0].AggregatedItemsCount > AggregationKmDocument.AggregationUnits[0].AggrigationUnitCapacity)
                {
                    Utils.ShowErrorMessage("Число агрегатов превышает заявленную вместимость упаковки", "Ошибка");
                    return;
                }

                string error;
                string documentId;
                if (_model.Suz.PostAggregation(out error, out documentId, JsonConvert.SerializeObject(AggregationKmDocument, _serializerSettings)))
                {
                    string error2;
                    DocumentsService.CreateDocument(new DocumentDto { DocumentId = documentId, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = 2, CategoryId = SelectedReportCategory.Id }, out error2);
                    // On success the connector's out text is shown as information.
                    Utils.ShowInfoMessage(error, "Информация");

                    // Each aggregated code, and the pack code itself when the group flag is set,
                    // gets status 12 linked to the new document, with 3 as the last value.
                    foreach (Code mk in SelectedReportMarkingCodes)
                    {
                        string error1;
                        OrdersService.SetMarkingCodeStatusAndReportId(mk.MarkingCode, 12, documentId, 3, out error1);
                    }
                    if (IsGroupPackType)
                    {
                        string error1;
                        OrdersService.SetMarkingCodeStatusAndReportId(SelectedAviableMarkingPackCode.MarkingCode, 12, documentId, 3, out error1);
                    }
                    try
                    {
                        AviableReportMarkingCodes.Clear();
                        AviableReportMarkingPackCodes.Clear();
                    }
                    catch
                    {

                    }
                    // Both lists are reloaded for the current index so the aggregated codes drop
                    // out of them.
                    LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    LoadMarkingPackCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    SelectedReportMarkingCodes.Clear();
                }
                else
                {
                    _log.Error("Ошибка отправки отчета об агрегации");
                    Utils.ShowErrorMessage("Ошибка  отправки отчета об агрегации", "Ошибка");
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка обновления КМ после отправки отчета о нанесении", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка обновления КМ после отправки отчета о нанесении");
            }
        }

        /// <summary>
        /// Sends one aggregation unit per selected pack code, each holding that pack's children as
        /// read from the database, with capacity and item count both equal to the number of
        /// children (a pack with 12 children gives 12 and 12). Success records a type-2 document
        /// and gives the pack codes status 12.
        /// </summary>
        private void OnPutGroupAggregationReport()
        {
            if (Utils.ShowQuestionMessage("Отправить отчет об агрегации?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета об агрегации отменена", "Информация");
                return;
            }
            try
            {
                AggregationKmDocument.ParticipantId = Settings.Instance.Inn;
                AggregationKmDocument.AggregationUnits = new AggregationUnit[SelectedReportMarkingPackCodes.Count];
                int numberCodes = 0;
                foreach (var packCode in SelectedReportMarkingPackCodes)
                {
                    string markingCode = packCode.MarkingCode;
                    if (SelectedAggregationPackType.RequestName == "GROUP")
                    {
                        markingCode = GS1.Parse2String(markingCode);
                    }
                    
                    string[] sntins = OrdersService.GetSntinsByGroupCode(packCode);
                    AggregationKmDocument.AggregationUnits[numberCodes] = new AggregationUnit
                    {
                        AggregationType = "AGGREGATION",
                        Sntins = sntins,
                        AggrigationUnitCapacity = sntins.Length,
                        AggregatedItemsCount = sntins.Length,
                        UnitSerialNumber = markingCode.Replace("\u001d",""),
                    };
                    numberCodes++;
                }
                string error;
                string documentId;
                if (_model.Suz.PostAggregation(out error, out documentId, JsonConvert.SerializeObject(AggregationKmDocument, _serializerSettings)))
                {
                    string error2;
                    DocumentsService.CreateDocument(new DocumentDto { DocumentId = documentId, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = 2, CategoryId = SelectedReportCategory.Id }, out error2);

                    Utils.ShowInfoMessage(error, "Информация");
                    string error1;
                    OrdersService.SetMarkingCodeListStatusAndAggregationReportIdNew(SelectedReportMarkingPackCodes.ToList(), 12, documentId, out error1);
                    try
                    {
                        SelectedReportMarkingPackCodes.Clear();
                        SelectedReportMarkingCodes.Clear();
                    }
                    catch
                    {

                    }
                    LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    LoadMarkingPackCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    SelectedReportMarkingCodes.Clear();
                }
                else
                {
                    _log.Error("Ошибка отправки отчета об агрегации");
                    Utils.ShowErrorMessage("Ошибка  отправки отчета об агрегации", "Ошибка");
                }

            }
            catch (Exception err)
            {
                _log.Error("Ошибка обновления КМ после отправки отчета о нанесении", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка обновления КМ после отправки отчета о нанесении");
            }
        }
        /// <summary>
        /// Sends a dropout report for the selected codes with the chosen reason, the codes going
        /// out as stored. Success records a type-3 document and gives the codes, matched by
        /// MarkingCode text, status 9 with last value 2.
        /// </summary>
        private void OnPutDropoutReport()
        {
            if (Utils.ShowQuestionMessage("Отправить отчет об отбраковке?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета об отбраковке отменена", "Информация");
                return;
            }
            try
            {
                DropoutDocument.DropoutReason = SelectedDropoutReason.RequestName;
                int numberCodes = 0;
                DropoutDocument.Sntins = new string[SelectedReportMarkingCodes.Count];
                foreach (var code in SelectedReportMarkingCodes)
                {
                    DropoutDocument.Sntins[numberCodes] = code.MarkingCode;
                    numberCodes++;
                }

                string error;
                string documentId;
                if (_model.Suz.PostDropuot(out error, out documentId, JsonConvert.SerializeObject(DropoutDocument, _serializerSettings)))
                {
                    Utils.ShowInfoMessage(error, "Информация");
                    string error2;
                    DocumentsService.CreateDocument(new DocumentDto { DocumentId = documentId, DocumentStatus = 1, CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = 3, CategoryId = SelectedReportCategory.Id }, out error2);
                    string error1;
                    OrdersService.SetMarkingCodeListStatusAndReportId(SelectedReportMarkingCodes.Select(mk => mk.MarkingCode).ToArray(), 9, documentId, 2, out error1);
                    AviableReportMarkingCodes.Clear();
                    LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                    SelectedReportMarkingCodes.Clear();
                }
                else
                {
                    _log.Error("Ошибка отправки отчета об отбраковке");
                    Utils.ShowErrorMessage("Ошибка  отправки отчета об отбраковке", "Ошибка");
                }
            }
            catch (Exception err)
            {
                _log.Error("Ошибка обновления КМ после отправки отчета о нанесении", err);
                Utils.ShowErrorMessage(err.Message, "Ошибка обновления КМ после отправки отчета о нанесении");
            }
        }
        /// <summary>
        /// Builds and sends a removal document of fixed type LK_GTIN_RECEIPT for the selected
        /// product: one product line with its GTIN, GtinQuantity and ProductCost, plus the typed
        /// INNs, dates, reason and document fields. Marking codes are not part of it.
        /// </summary>
        private void OnRemoveFromRecilculation()
        {

            if (Utils.ShowQuestionMessage("Отправить отчет о выводе из оборота?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета о выводе в оборота отменена", "Информация");
                return;
            }
            string docType = "LK_GTIN_RECEIPT";

            RemoveDocument.Inn = ParticipantInn;
            RemoveDocument.BuyerInn = BuyerInn;
            // Dates go out as yyyy-MM-dd, and the casts need DocumentDate and RemoveDate to be
            // non-null.
            RemoveDocument.DocumentDate = ((DateTime)DocumentDate).ToString("yyyy-MM-dd");
            RemoveDocument.RemoveDate = ((DateTime)RemoveDate).ToString("yyyy-MM-dd");
            RemoveDocument.RemoveReason = SelectedRemoveReason.RequestName;
            RemoveDocument.DocumentName = DocumentName;
            RemoveDocument.DocumentNumber = DocumentNumber;
            RemoveDocument.WithdrawalTypeOther = "";
            RemoveDocument.DocumentType = SelectedDocumentType.RequestName;
            var productList = new List<RemoveFromRecilculationProductItem>();
            productList.Add(new RemoveFromRecilculationProductItem
            {
                Gtin = SelectedReportProduct.Gtin,
                GtinQuantity = GtinQuantity,
                ProductCost = ProductCost
            });
            RemoveDocument.Products = productList.ToArray();





            var result = _model.Ismp.PutDocument(JsonConvert.SerializeObject(RemoveDocument, _serializerSettings), SelectedReportCategory.Id, docType).Body;

        }
        /// <summary>
        /// Sends an introduction report for the selected codes. After confirmation and
        /// CheckPutRecilculationParams, the release method's document type picks one of four
        /// builders; each sends JSON through _model.Ismp.PutDocument, and the response body then
        /// serves as the document id for the local record (type 4) and for setting the codes to
        /// status 4.
        /// </summary>
        private void OnPutToRecilculation()
        {
            

            if (Utils.ShowQuestionMessage("Отправить отчет о вводе в оборот?", "Отправка отчета", true) != MessageBoxResult.Yes)
            {
                Utils.ShowInfoMessage("Отправка отчета о вводе в оборот отменена", "Информация");
                return;
            }
            if (!CheckPutRecilculationParams())
            {
                return;
            }

            string docType = GetDocumentTypeNameByReleaseMethodType(SelectedReportReleaseMethodType);

            try
            {
                string result = "";
                int numberCodes = 0;
                // Goods introduction: one product item per selected code. The first selected
                // code's TypeId decides the code field for the whole batch: above 0 it goes into
                // UituCode with group separators removed, otherwise into UitCode in
                // GS1.Parse2String form.
                if (docType == "LP_INTRODUCE_GOODS")
                {
                    RecilculationDocument.ParticipantInn = Settings.Instance.Inn;
                    RecilculationDocument.ProducerInn = ProducerInn;
                    RecilculationDocument.OwnerInn = OwnerInn;
                    RecilculationDocument.TradeParticipantInn = Settings.Instance.Inn;
                    RecilculationDocument.ProductionDate = ((DateTime)ProductionDate).ToString("yyyy-MM-dd");
                    RecilculationDocument.ProductionType = SelectedProductionType.RequestName;
                    RecilculationDocument.Products = new PutToRecilculationProductItem[SelectedReportMarkingCodes.Count];
                    // One certificate array shared by all items, built from the certificate type,
                    // number and date.
                    CertificateInfo[] cert = new CertificateInfo[1];
                    cert[0] = new CertificateInfo();
                    cert[0].CertificateDate = ((DateTime)CertificateDate).ToString("yyyy-MM-dd");
                    cert[0].CertificateType = SelectedCertificateType.RequestName;
                    cert[0].CertificateNumber = CertificateId;
                    if (SelectedReportMarkingCodes.Count > 0)
                    {
                        if (SelectedReportMarkingCodes.FirstOrDefault().TypeId >0)
                        {
                            // Category 5 with a licence number: items carry the licence, number
                            // and date, instead of the certificate.
                            if ((SelectedReportCategory.Id == 5) && (!string.IsNullOrEmpty(LicenceId)))
                            {
                                foreach (Code mk in SelectedReportMarkingCodes)
                                {

                                    RecilculationDocument.Products[numberCodes] = new PutToRecilculationProductItem
                                    {
                                        VsdNumber = VsdCertificateId,
                                        ProductionDate = RecilculationDocument.ProductionDate,
                                        UituCode = mk.MarkingCode.Replace("\u001d", ""),
                                        TnvedCode = TnVed,
                                        Licences = new LicenceInfo[]
                                        {
                                            new LicenceInfo
                                            {
                                                LicenceDate = ((DateTime)LicenceDate).ToString("yyyy-MM-dd"),
                                                LicenceNumber = LicenceId
                                            }
                                        }
                                    };
                                    numberCodes++;
                                }
                            }
                            else
                            {
                                foreach (Code mk in SelectedReportMarkingCodes)
                                {
                                    RecilculationDocument.Products[numberCodes] = new PutToRecilculationProductItem
                                    {
                                        VsdNumber = VsdCertificateId,
                                        ProductionDate = RecilculationDocument.ProductionDate,
                                        UituCode = mk.MarkingCode.Replace("\u001d", ""),
                                        TnvedCode = TnVed,
                                        Certificates = cert
                                        };
                                    numberCodes++;
                                }

                            }
                        }
                        else
                        {
                            if ((SelectedReportCategory.Id == 5) && (!string.IsNullOrEmpty(LicenceId)))
                            {
                                foreach (Code mk in SelectedReportMarkingCodes)
                                {

                                    RecilculationDocument.Products[numberCodes] = new PutToRecilculationProductItem
                                    {
                                        VsdNumber = VsdCertificateId,
                                        ProductionDate = RecilculationDocument.ProductionDate,
                                        Licences = new LicenceInfo[]
                                        {
                                            new LicenceInfo
                                            {
                                                LicenceDate = ((DateTime)LicenceDate).ToString("yyyy-MM-dd"),
                                                LicenceNumber = LicenceId
                                            }
                                        },
                                        UitCode = GS1.Parse2String(mk.MarkingCode),
                                        TnvedCode = TnVed,
                                    };
                                    // Here the certificate is added only when the product's
                                    // Multiplier is 1, on top of the licence.
                                    if (SelectedReportProduct.Multiplier == 1) {
                                        RecilculationDocument.Products[numberCodes].Certificates = cert;
                                    }
                                    numberCodes++;
                                }

                            }
                            else
                            {
                                foreach (Code mk in SelectedReportMarkingCodes)
                                {
                                    RecilculationDocument.Products[numberCodes] = new PutToRecilculationProductItem
                                    {
                                        VsdNumber = VsdCertificateId,
                                        ProductionDate = RecilculationDocument.ProductionDate,
                                        UitCode = GS1.Parse2String(mk.MarkingCode),
                                        TnvedCode = TnVed
                                     
                                    };
                                    // Without a licence, the certificate is added unless the
                                    // product is category 5 with a Multiplier other than 1;
                                    // category 5 with Multiplier 6 gets none, category 4 with
                                    // Multiplier 6 gets one.
                                    if (SelectedReportProduct.Multiplier == 1 || SelectedReportCategory.Id != 5)
                                    {
                                        RecilculationDocument.Products[numberCodes].Certificates = cert;
                                    }
                                    numberCodes++;
                                }
                            }
                        }
                    }
                    // The JSON is logged at debug level, then serialized again for sending.
                    _log.Debug("Отчет о вводе в оборот:");
                    _log.Debug(JsonConvert.SerializeObject(RecilculationDocument, _serializerSettings));
                    result = _model.Ismp.PutDocument(JsonConvert.SerializeObject(RecilculationDocument, _serializerSettings), SelectedReportCategory.Id, docType).Body;
                }
                else if (docType == "LP_INTRODUCE_OST")
                {
                    // Stock introduction: a separate document type with one entry per code, each
                    // carrying the certificate type, number and date and the code in
                    // GS1.Parse2String form.
                    PutToRecilculationStockDocument stockDocument = new PutToRecilculationStockDocument
                    {
                        TradeParticipantInn = Settings.Instance.Inn
                    };
                    stockDocument.ProductList = new PutToRecilculationStockProductItem[SelectedReportMarkingCodes.Count];
                    foreach (var mk in SelectedReportMarkingCodes)
                    {

                        stockDocument.ProductList[numberCodes] = new PutToRecilculationStockProductItem
                        {
                            CertificateType = SelectedCertificateType.RequestName,
                            CertificateNumber = CertificateId,
                            CertificateDate = ((DateTime)CertificateDate).ToString("yyyy-MM-dd"),
                            Ki = GS1.Parse2String(mk.MarkingCode),
                        };
                        numberCodes++;
                    }
                    result = _model.Ismp.PutDocument(JsonConvert.SerializeObject(stockDocument, _serializerSettings), SelectedReportCategory.Id, docType).Body;
                }
                else if (docType == "LK_CONTRACT_COMMISSIONING")
                {
                    // Contract commissioning reuses RecilculationDocument but fills ProductList
                    // rather than Products, with ProductionOrder fixed to CONTRACT_PRODUCTION and
                    // the code in the Uit field.
                    CertificateInfo[] cert = new CertificateInfo[1];
                    cert[0] = new CertificateInfo();
                    cert[0].CertificateDate = ((DateTime)CertificateDate).ToString("yyyy-MM-dd");
                    cert[0].CertificateType = SelectedCertificateType.RequestName;
                    cert[0].CertificateNumber = CertificateId;
                    RecilculationDocument.ParticipantInn = Settings.Instance.Inn;
                    RecilculationDocument.ProducerInn = ProducerInn;
                    RecilculationDocument.OwnerInn = OwnerInn;
                    RecilculationDocument.TradeParticipantInn = Settings.Instance.Inn;
                    RecilculationDocument.ProductionDate = ((DateTime)ProductionDate).ToString("yyyy-MM-dd");
                    RecilculationDocument.ProductionOrder = "CONTRACT_PRODUCTION";
                    RecilculationDocument.ProductList = new PutToRecilculationProductItem[SelectedReportMarkingCodes.Count];
                    foreach (Code mk in SelectedReportMarkingCodes)
                    {

                        RecilculationDocument.ProductList[numberCodes] = new PutToRecilculationProductItem
                        {
                            VsdNumber = VsdCertificateId,
                            ProductionDate = RecilculationDocument.ProductionDate,
                            Uit = GS1.Parse2String(mk.MarkingCode),
                            Certificates = cert,
                            TnvedCode = TnVed
                        };
                        numberCodes++;
                    }
                    _log.Debug("Отчет о нанесении:");
                    _log.Debug(JsonConvert.SerializeObject(RecilculationDocument, _serializerSettings));
                    result = _model.Ismp.PutDocument(JsonConvert.SerializeObject(RecilculationDocument, _serializerSettings), SelectedReportCategory.Id, docType).Body;
                }
                else if (docType == "LP_GOODS_IMPORT")
                {

                    // Import: items carry only the converted code and TnVed, with no certificate.
                    RecilculationDocument.ParticipantInn = Settings.Instance.Inn;
                    RecilculationDocument.CustomCode = CustomInfo.CustomCode;
                    RecilculationDocument.DecisionCode = CustomInfo.DecisionCode;
                    // The customs code, decision code, declaration date and declaration number come
                    // from CustomInfo.
                    RecilculationDocument.DeclarationDate = ((DateTime)CustomInfo.DeclarationDate).ToString("yyyy-MM-dd");
                    RecilculationDocument.DeclarationNumber = CustomInfo.DeclarationNumber;
                    RecilculationDocument.Products = new PutToRecilculationProductItem[SelectedReportMarkingCodes.Count];
                    foreach (Code mk in SelectedReportMarkingCodes)
                    {

                        RecilculationDocument.Products[numberCodes] = new PutToRecilculationProductItem
                        {
                            UitCode = GS1.Parse2String(mk.MarkingCode),
              
                            TnvedCode = TnVed
                        };
                        numberCodes++;
                    }
                    result = _model.Ismp.PutDocument(JsonConvert.SerializeObject(RecilculationDocument, _serializerSettings), SelectedReportCategory.Id, docType).Body;
                }
                else
                {
                    // No document of this type is built here, so nothing is sent or recorded.
                    Utils.ShowErrorMessage($"Способ выпуска {SelectedReportReleaseMethodType.Name} не поддерживается", "Ошибка");
                    return;
                }
                // Recorded with the raw response body as its id; the same value links the codes in
                // the status update below.
                DocumentDto doc = new DocumentDto {
                    DocumentId = result,
                    DocumentStatus = 1,
                    CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "),
                    DocumentTypeId = 4,
                    CategoryId = SelectedReportCategory.Id
                };
                string error;
                DocumentsService.CreateDocument( doc, out error);
                Utils.ShowInfoMessage("Запрос на ввод в оборот отправлен", "Информация");
                string error1;
                OrdersService.SetMarkingCodeListStatusAndPutReportIdNew(SelectedReportMarkingCodes.ToList(), 4, result, out error1);
                // The available list is cleared and reloaded so codes now at status 4 drop out
                // unless the current index's list includes that status.
                AviableReportMarkingCodes.Clear();
                LoadMarkingCodesByProductAndStatusList(GetNeedKmStatusListByReportIndex(SelectedReportIndex));
                SelectedReportMarkingCodes.Clear();
            }
            catch (Exception err)
            {
                // Shown as information with the exception logged; a failure after sending, for
                // example in the local record, also ends here.
                _log.Error("<<<Ошибка при отправке отчета о вводе в оборот", err);
                Utils.ShowInfoMessage("Ошибка при отправке отчета о вводе в оборот", "Информация");
            }
        }


        /// <summary>
        /// Moves every selected code back to the available list, then empties the selection; the
        /// loop only reads SelectedReportMarkingCodes, which is cleared after it.
        /// </summary>
        private void OnRemoveAllCodesFromReport()
        {
            try
            {

                foreach (Code code in SelectedReportMarkingCodes)
                {
                    AviableReportMarkingCodes.Add(code);
                }
                SelectedReportMarkingCodes.Clear();
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка группового удаления КМ из отчета", err);
                Utils.ShowInfoMessage("Ошибка группового удаления КМ из отчета", "Информация");
            }
        }
        /// <summary>
        /// Moves the current selected code back to the available list and makes the first remaining
        /// selected code current.
        /// </summary>
        private void OnRemoveCodeFromReport()
        {
            if (SelectedReportMarkingCode == null)
            {
                Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                return;
            }
            try
            {
                AviableReportMarkingCodes.Add(SelectedReportMarkingCode);
                SelectedReportMarkingCodes.Remove(SelectedReportMarkingCode);
                if (SelectedReportMarkingCodes.Count > 0)
                {
                    SelectedReportMarkingCode = SelectedReportMarkingCodes.FirstOrDefault();
                }
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка удаления КМ из отчета", err);
                Utils.ShowInfoMessage("Ошибка удаления КМ из отчета", "Информация");
            }
        }

        /// <summary>
        /// Refreshes code statuses for the selected product's GTIN by asking the connectors about
        /// every report recorded for it, then reloads the lists. Four passes run: report kinds 1, 2
        /// and 3 through _model.Suz, then introduction reports through _model.Ismp. A report that
        /// throws, for example because it has no receipts, is skipped with continue.
        /// </summary>
        public void OnUpdateCodeStatuses()
        {

            // Saved here and restored at the end, because the OnChangeProduct call during the
            // reload overwrites them from ProductInfo.
            var certDate = CertificateDate;
            var certId = CertificateId;
            // Throttle shared through _model: ticks are 100 ns, so 120000000 ticks are 12 seconds,
            // and a refresh within 12 s of the last completed one is refused. A zero timestamp, as
            // before the first refresh, skips the check.
            if (_model._timeouts.lastRecipietTime != 0) {
                if ((DateTime.Now.Ticks - _model._timeouts.lastRecipietTime) < 120000000L) {
                    Utils.ShowInfoMessage(" Операция отклонена, дождитесь окончания таймаута, осталось "+ (180-((DateTime.Now.Ticks - _model._timeouts.lastRecipietTime)/10000000)).ToString() + " сек.", "Информация");
                    return;
                }
            }
            string result="";
            try
            {

                string error;
                foreach (string utilisationReport in  OrdersService.GetReportsListByGtin(SelectedReportProduct.Gtin, 1, out error))
                {
                    try
                    {
                        string error1;
                        result = _model.Suz.GetReportStatus(out error1, utilisationReport);
                        // For PROCESSED, SENT or SUCCESS the first receipt decides: SUCCESS sets
                        // status 5 for category 7 and 6 otherwise, then truncates the report's
                        // codes with kind 1, while FAILED sets 7.
                        if ((result == "PROCESSED") | (result == "SENT") | (result == "SUCCESS")) {
                            string error2;
                            var receipt = _model.Suz.GetReceipts(out error2, utilisationReport);
                            var status = receipt.Receipts.FirstOrDefault();
                            if (status.State == "SUCCESS")
                            {
                                string error3;
                                if (SelectedReportCategory.Id == 7)
                                {
                                    OrdersService.UpdateMarkingCodesStatusByReportId(utilisationReport, 5, out error3);
                                }
                                else
                                {
                                    OrdersService.UpdateMarkingCodesStatusByReportId(utilisationReport, 6, out error3);
                                }

                                string error4;
                                OrdersService.TruncateMarkingCodesByReportId(utilisationReport, 1 , out error4);

                            }
                            if (status.State == "FAILED")
                            {
                                string error3;
                                OrdersService.UpdateMarkingCodesStatusByReportId(utilisationReport, 7, out error3);
                            }
                        }
                        // A report-level FAILED, PARTIALLY, CHECKED_NOT_OK or REJECTED sets 7
                        // without looking at receipts.
                        if ((result == "FAILED") | (result == "PARTIALLY") | (result == "CHECKED_NOT_OK") | (result == "REJECTED"))
                        {
                            string error2;
                            OrdersService.UpdateMarkingCodesStatusByReportId(utilisationReport, 7, out error2);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // Kind 2 reports follow the same pattern, with 10 for a successful receipt and 11
                // for any failure.
                foreach (string aggregationReport in OrdersService.GetReportsListByGtin(SelectedReportProduct.Gtin, 2, out error))
                {
                    try
                    {
                        string error1;
                        result = _model.Suz.GetReportStatus(out error1, aggregationReport);
                        if ((result == "PROCESSED") | (result == "SENT") | (result == "SUCCESS"))
                        {
                            string error2;
                            var receipt = _model.Suz.GetReceipts(out error2, aggregationReport);
                            var status = receipt.Receipts.FirstOrDefault();
                            if (status.State == "SUCCESS")
                            {
                                string error3;
                                OrdersService.UpdateMarkingCodesStatusByReportId(aggregationReport, 10, out error3);
                            }
                            if (status.State == "FAILED")
                            {
                                string error3;
                                OrdersService.UpdateMarkingCodesStatusByReportId(aggregationReport, 11, out error3);
                            }
                        }
                        if ((result == "FAILED") | (result == "PARTIALLY") | (result == "CHECKED_NOT_OK") | (result == "REJECTED"))
                        {
                            string error2;
                            OrdersService.UpdateMarkingCodesStatusByReportId(aggregationReport, 11, out error2);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                // Kind 3 reports: receipt outcomes go through the aggregation-report-id update (13
                // on success, 14 on failure), while a report-level failure uses the plain
                // report-id update with 14.
                foreach (string aggregationReport in OrdersService.GetReportsListByGtin(SelectedReportProduct.Gtin, 3, out error))
                {
                    try
                    {
                        string error1;
                        result = _model.Suz.GetReportStatus(out error1, aggregationReport);
                        if ((result == "PROCESSED") | (result == "SENT") | (result == "SUCCESS"))
                        {
                            string error2;
                            var receipt = _model.Suz.GetReceipts(out error2, aggregationReport);
                            var status = receipt.Receipts.FirstOrDefault();
                            if (status.State == "SUCCESS")
                            {
                                string error3;
                                OrdersService.UpdateMarkingCodesStatusByAggregationReportIdNew(aggregationReport, 13, out error3);

                            }
                            if (status.State == "FAILED")
                            {
                                string error3;
                                OrdersService.UpdateMarkingCodesStatusByAggregationReportIdNew(aggregationReport, 14, out error3);
                            }
                        }
                        if ((result == "FAILED") | (result == "PARTIALLY") | (result == "CHECKED_NOT_OK") | (result == "REJECTED"))
                        {
                            string error2;
                            OrdersService.UpdateMarkingCodesStatusByReportId(aggregationReport, 14, out error2);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }

                // Introduction reports: the first result's Status is read from the document;
                // CHECKED_OK sets 5 and truncates with kind 2, CHECKED_NOT_OK sets 8, and any
                // other status changes nothing.
                foreach (string putReport in OrdersService.GetPutReportsListByGtin(SelectedReportProduct.Gtin, out error))
                {
                    try
                    {
                        result = JsonConvert.DeserializeObject<PutRecilculationResponse>(_model.Ismp.GetDocument(SelectedReportCategory.Id ,putReport).Body).Result.FirstOrDefault().Status;
                        if (result == "CHECKED_OK")
                        {
                            string error2;
                            OrdersService.UpdateMarkingCodesStatusByPutReportIdNew(putReport, 5, out error2);

                            string error4;
                            OrdersService.TruncateMarkingCodesByReportId(putReport, 2 , out error4);
                        }
                        if (result == "CHECKED_NOT_OK")
                        {
                            string error2;
                            OrdersService.UpdateMarkingCodesStatusByPutReportIdNew(putReport, 8, out error2);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                Console.WriteLine("before change");

                // OnChangeProductPack replaces SelectedReportProduct with the pack's product, so
                // the product is saved here, restored, and then reloaded with OnChangeProduct.
                var product = SelectedReportProduct;

                OnChangeProductPack();
                SelectedReportProduct = product;
                OnChangeProduct();
                Console.WriteLine("after change");
                // The throttle timestamp is set only after a full run; an exception before this
                // point leaves it unchanged, so the next attempt is not delayed.
                _model._timeouts.lastRecipietTime = DateTime.Now.Ticks;
                CertificateDate = certDate;
                CertificateId = certId;
                Utils.ShowInfoMessage(" Статусы КМ обновлены ", "Информация");

            }
            catch (Exception err)
            {
                // Outer failures are only logged, with no message to the user.
                _log.Error("Ошибка при обновлении статусов кодов маркировки", err);
            }
        }

        /// <summary>
        /// Moves every available code not already selected into the selection, then empties the
        /// available list. Except uses Code's default equality and yields each element once, and
        /// available codes equal to a selected one are dropped by the clear.
        /// </summary>
        private void OnAddAllCodesToReport()
        {
            try
            {
                foreach (Code code in AviableReportMarkingCodes.Except(SelectedReportMarkingCodes))
                {
                    SelectedReportMarkingCodes.Add(code);
                    
                }
                AviableReportMarkingCodes.Clear();
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка группового добавления КМ в отчет", err);
                Utils.ShowInfoMessage("Ошибка группового добавления КМ в отчет", "Информация");
            }
        }

        /// <summary>
        /// Moves the current available code into the selection unless one with the same MarkingCode
        /// is there, then makes the first available code current. DublicateMkMessage is shown
        /// whenever the available list is empty afterwards, which includes right after its last
        /// code was moved.
        /// </summary>
        private void OnAddCodeToReport()
        {
            try
            {
                if (SelectedAviableMarkingCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }
                if (SelectedReportMarkingCodes.Where(c => c.MarkingCode == SelectedAviableMarkingCode.MarkingCode).Count() == 0)
                {
                    SelectedReportMarkingCodes.Add(SelectedAviableMarkingCode);
                    AviableReportMarkingCodes.Remove(SelectedAviableMarkingCode);
                }
                if (AviableReportMarkingCodes.Count > 0)
                {
                    
                    SelectedAviableMarkingCode = AviableReportMarkingCodes.FirstOrDefault();
                }
                else
                {
                    Utils.ShowErrorMessage(Consts.DublicateMkMessage, "Ошибка");
                }
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка  добавления КМ в отчет", err);
                Utils.ShowInfoMessage("Ошибка  добавления КМ в отчет", "Информация");
            }
        }
        /// <summary>
        /// Moves every available pack code not yet selected into the selection, empties the
        /// available list, and makes the first selected pack code current.
        /// </summary>
        private void OnAddAllPackCodesToReport()
        {
            try
            {
                foreach (Code code in AviableReportMarkingPackCodes.Except(SelectedReportMarkingPackCodes))
                {
                    SelectedReportMarkingPackCodes.Add(code);

                }
                AviableReportMarkingPackCodes.Clear();
                SelectedReportMarkingPackCode = SelectedReportMarkingPackCodes.FirstOrDefault();
                if (AviableReportMarkingPackCodes.Count > 0 ) {
                    SelectedAviableMarkingPackCode = AviableReportMarkingPackCodes.FirstOrDefault();
                }
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка группового добавления КМ в отчет", err);
                Utils.ShowInfoMessage("Ошибка группового добавления КМ в отчет", "Информация");
            }
        }
        /// <summary>
        /// Moves the current available pack code into the selection and makes it the current
        /// selected pack code; a pack code with the same MarkingCode already selected gives
        /// DublicateMkMessage instead.
        /// </summary>
        private void OnAddPackCodeToReport()
        {
            try
            {
                if (SelectedAviableMarkingPackCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }
                if (SelectedReportMarkingPackCodes.Where(c => c.MarkingCode == SelectedAviableMarkingPackCode.MarkingCode).Count() == 0)
                {
                    SelectedReportMarkingPackCodes.Add(SelectedAviableMarkingPackCode);
                    SelectedReportMarkingPackCode = SelectedReportMarkingPackCodes.Where(c => c.MarkingCode == SelectedAviableMarkingPackCode.MarkingCode).FirstOrDefault();
                    AviableReportMarkingPackCodes.Remove(SelectedAviableMarkingPackCode);
                }
                else
                {
                    Utils.ShowErrorMessage(Consts.DublicateMkMessage, "Ошибка");
                }
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка  добавления КМ в отчет", err);
                Utils.ShowInfoMessage("Ошибка  добавления КМ в отчет", "Информация");
            }
        }
        /// <summary>
        /// Returns all selected pack codes to the available list and empties the selection.
        /// </summary>
        private void OnRemoveAllPackCodesFromReport()
        {
            try
            {
                foreach (Code code in SelectedReportMarkingPackCodes)
                {
                    AviableReportMarkingPackCodes.Add(code);
                }
                SelectedReportMarkingPackCodes.Clear();
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка группового удаления КМ из отчета", err);
                Utils.ShowInfoMessage("Ошибка группового удаления КМ из отчета", "Информация");
            }
        }
        /// <summary>
        /// Returns the current selected pack code to the available list; no new current item is
        /// chosen.
        /// </summary>
        private void OnRemovePackCodeFromReport()
        {
            if (SelectedReportMarkingPackCode == null)
            {
                Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                return;
            }
            try
            {
                AviableReportMarkingPackCodes.Add(SelectedReportMarkingPackCode);
                SelectedReportMarkingPackCodes.Remove(SelectedReportMarkingPackCode);
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка удаления КМ из отчета", err);
                Utils.ShowInfoMessage("Ошибка удаления КМ из отчета", "Информация");
            }
        }

        /// <summary>
        /// Stops scanning when the window closes: cancelling first lets the polling loop return on
        /// its next check, then the port is closed.
        /// </summary>
        private void OnWindowClosing()
        {
            _cancelTokenSource.Cancel();
            _scaner.ClosePort();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the plain properties, while the dependency properties notify
        /// through the WPF property system; with no subscriber it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
