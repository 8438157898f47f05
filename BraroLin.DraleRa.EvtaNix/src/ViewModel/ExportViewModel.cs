/*
 * Backs a WPF export screen that writes either marking codes or a product nomenclature reference
 * to files in the export directory. The constructor builds a default codes filter and fills the
 * selection lists: code types, shift numbers, categories, export types, products and code
 * statuses. The view then sets the selections and invokes the commands. ChangeExportTypeCommand
 * sets IsNomenclatureExport, and OnExportKm reads that flag to choose between the two export
 * paths. ExportModel.CodesFilter is state shared by several methods: OnChangeExportProduct and
 * ExportMarkingCodes write into it, and LoadAviableShiftNumbers queries with whatever it holds at
 * that moment. Every outcome, success or failure, is shown to the user as a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Mixes two notification styles. The selections and lists are DependencyProperties and notify
    /// through the WPF property system. The flags and dates are plain fields that raise
    /// PropertyChanged themselves through OnPropertyChanged.
    /// </summary>
    internal class ExportViewModel : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs a CodeStatus with a display name so the view can list the statuses. It also
        /// supplies the integer status id that ExportMarkingCodes writes into the codes filter.
        /// </summary>
        public class CodeStatusWrapper : IDisplayable
        {
            public CodeStatusWrapper(CodeStatus codeStatus)
            {
                CodeStatus = codeStatus;
            }
            public string DisplayName => CodeStatus.Description();
            public CodeStatus CodeStatus { get; private set; }

            /// <summary>
            /// The id comes from the switch below, matched by enum member name, and not from the
            /// enum's underlying value. For example, printed gives 1 and failedaggregationreport
            /// gives 14. Any member not listed gives -1. The setter discards what is assigned, so
            /// the id always follows CodeStatus.
            /// </summary>
            public int CodeStatusId
            {
                get
                {
                    {
                        switch (CodeStatus)
                        {
                            case CodeStatus.recieved:
                                return 0;

                            case CodeStatus.printed:
                                return 1;

                            case CodeStatus.validated:
                                return 2;

                            case CodeStatus.sendprintreport:
                                return 3;

                            case CodeStatus.sendputreport:
                                return 4;

                            case CodeStatus.putinrecilculation:
                                return 5;

                            case CodeStatus.successprintreport:
                                return 6;

                            case CodeStatus.failedprintreport:
                                return 7;

                            case CodeStatus.failedputreport:
                                return 8;

                            case CodeStatus.sentdropoutreport:
                                return 9;

                            case CodeStatus.successdropoutreport:
                                return 10;

                            case CodeStatus.faileddropoutreport:
                                return 11;

                            case CodeStatus.sentaggregationreport:
                                return 12;

                            case CodeStatus.successaggregationreport:
                                return 13;

                            case CodeStatus.failedaggregationreport:
                                return 14;

                            default:
                                return -1;
                        }
                    }
                }
                set{}
            }
        }
        /// <summary>
        /// Pairs an ImportType with its description for the export type list. The constructor
        /// builds one wrapper for each of the four import types it allows.
        /// </summary>
        public class ExportTypeWrapper : IDisplayable
        {
            public ExportTypeWrapper(ImportType importType)
            {
                ImportType = importType;
            }
            public string DisplayName
            {
                get { return ImportType.Description(); } 
            }
            public ImportType ImportType { get; private set; }
        }

        private readonly ILog _log;

        /// <summary>
        /// Shared application model that does the file writing for both export paths. It is
        /// supplied by the constructor's caller.
        /// </summary>
        private readonly CommonModel _model;

        public List<ExportTypeWrapper> ExportTypes { get; set; }
        public List<CodeStatusWrapper> CodeStatuses { get; set; }

        /// <summary>
        /// Copied into CodesFilter.CheckDate only when ExportMarkingCodes runs. Changing it does
        /// not refresh the shift number list.
        /// </summary>
        private volatile bool _isCheckDate;
        public bool IsCheckDate
        {
            get
            {
                return _isCheckDate;
            }
            set
            {
                _isCheckDate = value;
                OnPropertyChanged("IsCheckDate");
            }
        }

        /// <summary>
        /// Chooses the export path in OnExportKm: true runs ExportNomenclature, false runs
        /// ExportMarkingCodes. Only OnChangeExportType sets it to true.
        /// </summary>
        private bool _isNomenclatureExport;
        public bool IsNomenclatureExport
        {
            get { return _isNomenclatureExport; }
            set
            {
                _isNomenclatureExport = value;
                OnPropertyChanged("IsNomenclatureExport");
            }
        }


        /// <summary>
        /// Together with EndPrintedDate, this is copied into the codes filter only at export time.
        /// Both dates start at the moment of construction.
        /// </summary>
        private DateTime _beginPrintedDate;
        public DateTime BeginPrintedDate
        {
            get { return _beginPrintedDate; }
            set
            {
                _beginPrintedDate = value;
                OnPropertyChanged("BeginPrintedDate");
            }
        }

        private DateTime _endPrintedDate;
        public DateTime EndPrintedDate
        {
            get { return _endPrintedDate; }
            set
            {
                _endPrintedDate = value;
                OnPropertyChanged("EndPrintedDate");
            }
        }




        /// <summary>
        /// ProductExpireDate is not read by any export path in this class.
        /// </summary>
        private DateTime _productExpireDate;
        public DateTime ProductExpireDate
        {
            get
            {
                return _productExpireDate;
            }
            set
            {
                _productExpireDate = value;
                OnPropertyChanged("ProductExpireDate");
            }
        }

       
        #region DependecyProperties

        /// <summary>
        /// Holds the codes filter, the code type list and the shift number list. The constructor
        /// replaces the null default with a new model before any loader runs.
        /// </summary>
        public static readonly DependencyProperty ExportModelProperty =
            DependencyProperty.Register("ExportModel", typeof(CreateExportModel), typeof(ExportViewModel), new PropertyMetadata(null));

        public CreateExportModel ExportModel
        {
            get { return (CreateExportModel)GetValue(ExportModelProperty); }
            set { SetValue(ExportModelProperty, value); }
        }


        public static readonly DependencyProperty SelectedExportTypeProperty =
            DependencyProperty.Register("SelectedExportType", typeof(ExportTypeWrapper), typeof(ExportViewModel),
                new PropertyMetadata(null));

        public ExportTypeWrapper SelectedExportType
        {
            get { return (ExportTypeWrapper)GetValue(SelectedExportTypeProperty); }
            set { SetValue(SelectedExportTypeProperty, value);}
        }
         
        /// <summary>
        /// SelectedShiftNumber is not read in this class. ExportMarkingCodes takes the shift from
        /// ExportModel.ShiftNumber instead.
        /// </summary>
        public static readonly DependencyProperty SelectedShiftNumberProperty =
           DependencyProperty.Register("SelectedShiftNumber", typeof(ShiftNumberWrapper), typeof(ExportViewModel),
               new PropertyMetadata(null));

        public ShiftNumberWrapper SelectedShiftNumber
        {
            get { return (ShiftNumberWrapper)GetValue(SelectedShiftNumberProperty); }
            set { SetValue(SelectedShiftNumberProperty, value); }
        }

        public static readonly DependencyProperty SelectedExportCodeStatusProperty = DependencyProperty.Register(
            "SelectedExportCodeStatus", typeof(CodeStatusWrapper), typeof(ExportViewModel), new PropertyMetadata(null));

        public CodeStatusWrapper SelectedExportCodeStatus
        {
            get { return (CodeStatusWrapper) GetValue(SelectedExportCodeStatusProperty); }
            set { SetValue(SelectedExportCodeStatusProperty, value); }
        }

        /// <summary>
        /// The constructor never sets this property. It stays null until the view selects an entry,
        /// and both ExportMarkingCodes and OnChangeExportProduct read its Gtin.
        /// </summary>
        public static readonly DependencyProperty SelectedExportProductProperty =
            DependencyProperty.Register("SelectedExportProduct", typeof(ProductDto), typeof(ExportViewModel), new PropertyMetadata(null));

        public ProductDto SelectedExportProduct
        {
            get { return (ProductDto) GetValue(SelectedExportProductProperty); }
            set { SetValue(SelectedExportProductProperty, value); }
        }

        public static readonly DependencyProperty ExportProductsProperty =
            DependencyProperty.Register("ExportProducts", typeof(ObservableCollection<ProductDto>), typeof(ExportViewModel),
                new PropertyMetadata(null));

        public ObservableCollection<ProductDto> ExportProducts
        {
            get { return (ObservableCollection<ProductDto>) GetValue(ExportProductsProperty); }
            set { SetValue(ExportProductsProperty, value); }
        }

        /// <summary>
        /// Set in the constructor from the categoryId argument. Its Id drives both LoadGtins and
        /// the switch in ExportNomenclature.
        /// </summary>
        public static readonly DependencyProperty SelectedExportCategoryProperty =
            DependencyProperty.Register("SelectedExportCategory", typeof(ProductCategory), typeof(ExportViewModel), new PropertyMetadata(null));

        public ProductCategory SelectedExportCategory
        {
            get { return (ProductCategory) GetValue(SelectedExportCategoryProperty); }
            set { SetValue(SelectedExportCategoryProperty, value); }
        }

        public static readonly DependencyProperty ExportCategoriesProperty = DependencyProperty.Register(
            "ExportCategories", typeof(ObservableCollection<ProductCategory>), typeof(ExportViewModel), new PropertyMetadata(null));

        public ObservableCollection<ProductCategory> ExportCategories
        {
            get { return (ObservableCollection<ProductCategory>) GetValue(ExportCategoriesProperty); }
            set { SetValue(ExportCategoriesProperty, value); }
        }
        #endregion 

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The filter initializer must run before LoadAviableShiftNumbers, because that method
        /// queries with CodesFilter and adds to ExportModel.ShiftNumbers. The load helpers catch
        /// and log their own errors. A failure anywhere else in the try block skips every later
        /// step, which can leave the commands and lists unassigned.
        /// </summary>
        public ExportViewModel(CommonModel model, int categoryId)
        {
            _log = LogManager.GetLogger(GetType());

            _model = model;

            BeginPrintedDate = DateTime.Now;
            EndPrintedDate = DateTime.Now;

            ExportModel = new CreateExportModel
            {
                CodesFilter = new MarkingCodeFilter
                {
                    TypeId = 0,
                    StatusId = 0,
                    Gtin = "",
                    CheckDate = false,
                    BeginPrintedDate = DateTime.Now,
                    EndPrintedDate = DateTime.Now,
                    ShiftNumber = ""
                }
            };
            
            try
            {
                IsCheckDate = false;

                ExportCategories = new ObservableCollection<ProductCategory>();

                // The first code type is preselected. ElementAtOrDefault returns the default value
                // instead of throwing when the list is empty.
                ExportModel.CodeTypes = MarkingParameterDto.GetCodeTypes();
                ExportModel.SelectedCodeType = ExportModel.CodeTypes.ElementAtOrDefault(0);

                ExportModel.ShiftNumbers = new ObservableCollection<ShiftNumberWrapper>();             
                // Runs with the initializer's filter values, so the first shift list is based on
                // the starting Gtin and dates.
                LoadAviableShiftNumbers();

                // The categories must be loaded and SelectedExportCategory set before LoadGtins,
                // which reads SelectedExportCategory.Id.
                LoadCategories();
                SelectedExportCategory = ProductsService.GetCategoryById(categoryId);

                // Only four import types are offered, kept in Enum.GetValues order, which sorts by
                // underlying value. The first one is preselected, but IsNomenclatureExport stays
                // false until ChangeExportTypeCommand runs, even if that first type is
                // Nomenclature.
                ExportTypes = Enum.GetValues(typeof(ImportType)).Cast<ImportType>().Where(it =>
                    it.Equals(ImportType.AlneViaCodes) 
                    || it.Equals(ImportType.Nomenclature) 
                    || it.Equals(ImportType.MarkingCodes) 
                    || it.Equals(ImportType.UpdCodes)).Select(itw => new ExportTypeWrapper(itw)).ToList();

                SelectedExportType = ExportTypes.FirstOrDefault();

                ExportKmCommand = new DelegateCommand(OnExportKm);
                ChangeExportTypeCommand = new DelegateCommand(OnChangeExportType);
                ChangeExportProductCommand = new DelegateCommand(OnChangeExportProduct);

                // ExportProducts must exist before LoadGtins, which clears the collection and adds
                // to it.
                ExportProducts = new ObservableCollection<ProductDto>();
                LoadGtins();

                // Every CodeStatus member is wrapped, including those the CodeStatusId switch maps
                // to -1. The first one in enum order is preselected.
                CodeStatuses = Enum.GetValues(typeof(CodeStatus)).Cast<CodeStatus>().Select(pc => new CodeStatusWrapper(pc)).ToList();
                SelectedExportCodeStatus = CodeStatuses.ElementAtOrDefault(0);
            }
            catch (Exception exc)
            {
                _log.Error("Произошла ошибка при инициализации раздела 'Экспорт'", exc);
            }
        }

        /// <summary>
        /// Copies the current screen selections into the shared filter and then runs one filtered
        /// query. The codes are written in the format that matches the export type: the full format
        /// for AlneViaCodes, the CRPT format for MarkingCodes, or the EDO format for UpdCodes.
        /// TypeId is always reset to 0, whichever code type is selected. A null product, status or
        /// export type selection throws before the query runs; the catch logs it and returns the
        /// error text.
        /// </summary>
        private void ExportMarkingCodes(out string exportError)
        {
            try
            {
                ExportModel.CodesFilter.EndPrintedDate = EndPrintedDate;
                ExportModel.CodesFilter.BeginPrintedDate = BeginPrintedDate;
                ExportModel.CodesFilter.Gtin = SelectedExportProduct.Gtin;
                ExportModel.CodesFilter.StatusId = SelectedExportCodeStatus.CodeStatusId;
                ExportModel.CodesFilter.CheckDate = IsCheckDate;
                ExportModel.CodesFilter.ShiftNumber = ExportModel.ShiftNumber;
                ExportModel.CodesFilter.TypeId = 0;

                // These three branches are independent checks. Because a selection has only one
                // ImportType, at most one of them runs.
                if (SelectedExportType.ImportType == ImportType.AlneViaCodes)
                {
                    var codes = OrdersService.GetMarkingCodesByFilter(ExportModel.CodesFilter, out _);
                    _model.SaveFullCodesToFile(codes, CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, Consts.ExportMarkingCodesDescription);
                }
                if (SelectedExportType.ImportType == ImportType.MarkingCodes)
                {
                    var codes = OrdersService.GetMarkingCodesByFilter(ExportModel.CodesFilter, out _);
                    _model.SaveCrptCodesToFile(codes, CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, Consts.ExportMarkingCodesDescription);
                }
                if (SelectedExportType.ImportType == ImportType.UpdCodes)
                {
                    var codes = OrdersService.GetMarkingCodesByFilter(ExportModel.CodesFilter, out _);
                    _model.SaveEdoCodesToFile(codes, CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, Consts.ExportMarkingCodesDescription);
                }
                // The out parameter carries the message for the user in both outcomes, not only
                // for errors. OnExportKm shows it as an info message either way.
                exportError = "Коды маркировки успешно экспортированы";
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка экспорта кодов маркировки", exc);
                exportError = "Ошибка экспорта кодов маркировки";
            }
        }

        /// <summary>
        /// Maps the selected category id to the nomenclature row type and the label that
        /// SaveNomenclatureToFile needs. For example, category 4 writes CrptNomenclatureMilk rows
        /// labelled " Молоко ". Only ids 1 through 10 are handled.
        /// </summary>
        private void ExportNomenclature(out string exportError)
        {
            try
            {
                exportError = "Экспорт успешно завершен";

                switch (SelectedExportCategory.Id)
                {
                    case 1:
                        _model.SaveNomenclatureToFile<CrptNomenclatureShoes>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Обувь ");
                        break;
                    case 2:
                        _model.SaveNomenclatureToFile<CrptNomenclatureClothes>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Текстиль ");
                        break;
                    case 3:
                        _model.SaveNomenclatureToFile<CrptNomenclatureTires>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Шины ");
                        break;
                    case 4:
                        _model.SaveNomenclatureToFile<CrptNomenclatureMilk>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Молоко ");
                        break;
                    case 5:
                        _model.SaveNomenclatureToFile<CrptNomenclatureWater>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Вода ");
                        break;
                    case 6:
                        _model.SaveNomenclatureToFile<CrptNomenclaturePerfum>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Парфим ");
                        break;
                    case 7:
                        _model.SaveNomenclatureToFile<CrptNomenclatureBeer>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Пиво ");
                        break;
                    case 8:
                        _model.SaveNomenclatureToFile<CrptNomenclatureWheelchairs>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Медицинские изделия ");
                        break;
                    case 9:
                        _model.SaveNomenclatureToFile<CrptNomenclatureBio>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " БАДы ");
                        break;
                    case 10:
                        _model.SaveNomenclatureToFile<CrptNomenclatureAntiseptic>(SelectedExportCategory.Id,
                            CommonModel.LocalPaths.Instance.ExportMarkingCodesDirectory, " Антисептики ");
                        break;
                    // An unhandled category id returns early with the generic error text. No file
                    // is written and the success message below is skipped.
                    default:
                        exportError = "Ошибка экспорта";
                        return;
                }

                exportError = "Справочник успешно экспортирован";
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка экспорта справочника номенклатуры", exc);
                exportError = "Ошибка экспорта справочника номенклатуры";
            }
        }

        /// <summary>
        /// Appends to ExportCategories without clearing it first, so calling it twice would
        /// duplicate entries. It is only called once, from the constructor. If the query fails
        /// partway, the error is logged and the list keeps whatever was added.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                var categories = OrdersService.GetProductCategories(out _);

                foreach (var category in categories)
                {
                    ExportCategories.Add(category);
                }
            }
            catch (Exception exc)
            {
                _log.Error("<<<Ошибка получения категорий", exc);
            }
        }

        /// <summary>
        /// Rebuilds the product list for the current category. The "all products" entry goes in
        /// first, so it is always at index 0. If the category lookup or the query throws, that
        /// entry is still present and the error is only logged.
        /// </summary>
        private void LoadGtins()
        {
            try
            {
                ExportProducts.Clear();
                ExportProducts.Add(new ProductDto() { Gtin = "", Name = "Все продукты" });
                foreach (var product in ProductsService.GetProductsDtoByCategory(SelectedExportCategory.Id))
                {
                    ExportProducts.Add(product);
                }
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка загрузки доступных GTIN", exc);
            }
        }

        /// <summary>
        /// The list is cleared before the try block, so a failed query leaves it empty rather than
        /// stale. The query uses the filter as it stands. Only Gtin is updated between exports, by
        /// OnChangeExportProduct. The dates, status and check flag keep their values from the last
        /// export or from the constructor.
        /// </summary>
        private void LoadAviableShiftNumbers()
        {
            ExportModel.ShiftNumbers.Clear();
            try
            {
                var shiftNumbers = OrdersService.GetAviableShiftNumbersByFilter(ExportModel.CodesFilter, out _);

                foreach (var shiftNumber in shiftNumbers)
                {
                    ExportModel.ShiftNumbers.Add(new ShiftNumberWrapper {ShiftNumber = shiftNumber});
                }
            }
            catch (Exception exc)
            {
                _log.Error("<<<Ошибка загрузки номенклатуры по CategoryId", exc);
            }
        }

        /// <summary>
        /// Handler for ExportKmCommand. The export helpers turn their own failures into message
        /// text. The outer catch handles anything that escapes them, such as an exception from
        /// showing the message, and reports it as an error message.
        /// </summary>
        public void OnExportKm()
        {
            try
            {
                string exportError;
                if (IsNomenclatureExport)
                {
                    ExportNomenclature(out exportError);
                }
                else
                {
                    ExportMarkingCodes(out exportError);
                }

                Utils.ShowInfoMessage(exportError, "Информация");
                _log.Info(exportError);
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка экспорта кодов маркировки", exc);
                Utils.ShowErrorMessage(exc.Message, "Ошибка экспорта кодов маркировки");
            }
        }

        /// <summary>
        /// Handler for ChangeExportTypeCommand. Only Nomenclature turns on the nomenclature path.
        /// Any type not listed leaves the flag as it was. A null selection throws, and the catch
        /// shows the error.
        /// </summary>
        public void OnChangeExportType()
        {
            try
            {
                switch (SelectedExportType.ImportType)
                {
                    case ImportType.AlneViaCodes:
                        IsNomenclatureExport = false;
                        break;
                    case ImportType.MarkingCodes:
                        IsNomenclatureExport = false;
                        break;
                    case ImportType.SSCCCodes:
                        IsNomenclatureExport = false;
                        break;
                    case ImportType.UpdCodes:
                        IsNomenclatureExport = false;
                        break;
                    case ImportType.Nomenclature:
                        IsNomenclatureExport = true;
                        break;
                }
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка изменения типа экспорта", exc);
                Utils.ShowErrorMessage(exc.Message, "Ошибка изменения типа экспорта");
            }
        }

        /// <summary>
        /// The Gtin must be written into the filter before the shift numbers reload, because
        /// LoadAviableShiftNumbers queries with the filter. A null product selection throws here
        /// before the reload happens.
        /// </summary>
        public void OnChangeExportProduct()
        {
            try
            {
                ExportModel.CodesFilter.Gtin = SelectedExportProduct.Gtin;
                LoadAviableShiftNumbers();
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка изменения типа экспорта", exc);
                Utils.ShowErrorMessage(exc.Message, "Ошибка изменения типа экспорта");
            }
        }


        /// <summary>
        /// Used only by the plain CLR properties. The DependencyProperties notify through WPF and
        /// do not call this.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The commands are assigned in the constructor's try block and stay null if it fails
        /// before that point.
        /// </summary>
        public DelegateCommand ChangeExportTypeCommand { get; set; }
        public DelegateCommand ChangeExportProductCommand { get; set; }

        public DelegateCommand ExportKmCommand { get; set; }
        public DelegateCommand GetReceiptCommand { get; set; }
    }
}
