/*
 * Imports marking codes, SSCC and transport codes, fully described code records, or a product
 * nomenclature from a file chosen by the user, and saves them through OrdersService or
 * ProductsService. The constructor fills the lists bound to the view, and OnChangeImportType shows
 * or hides the code status choice for the chosen import kind. OkCommand, enabled only once
 * FilePath is non-empty, runs OnOk, which sends control to one import method by the selected
 * ImportType. Each import method parses the whole file into a list, may check it for duplicates,
 * saves it in one call, and reports the outcome in a message box and the log.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using log4net;
using Microsoft.Win32;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using CsvHelper;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Holds the selections for one import as dependency properties, except IsNeedCodeStatus, which
    /// is a plain field that raises PropertyChanged itself.
    /// </summary>
    class ImportViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs an ImportType value with the text from its Description() extension, so a list can
        /// show readable names and still give back the enum value.
        /// </summary>
        public class ImportTypeWrapper : IDisplayable
        {
            public string DisplayName => ImportType.Description();

            public ImportType ImportType { get; private set; }

            public ImportTypeWrapper(ImportType importType)
            {
                ImportType = importType;
            }
        }

        /// <summary>
        /// Pairs a CodeStatus with its display text and with the numeric status id stored on
        /// imported codes.
        /// </summary>
        public class CodeStatusWrapper : IDisplayable
        {
            public string DisplayName => CodeStatus.Description();

            public CodeStatus CodeStatus { get; private set; }

            /// <summary>
            /// Turns the enum into the StatusId written to each code by the line-based imports, so
            /// recieved gives 0 and sendputreport gives 4.
            /// </summary>
            public int CodeStatusId
            {
                get
                {
                    switch (CodeStatus)
                    {
                        //полученные
                        case CodeStatus.recieved:
                             return 0;
                        //напечатанные
                        case CodeStatus.printed:
                             return 1;
                        //проверенные
                        case CodeStatus.validated:
                             return 2;
                        //готов чек агрегации
                        case CodeStatus.sendprintreport:
                             return 3;
                        //готов вывод из оборота
                        case CodeStatus.sendputreport:
                            return 4;
                        // Any status outside the five listed cases maps to -1, and that value
                        // would still be saved on the codes.
                        default:
                            return -1;
                    }
                }

                // The setter ignores assignments, because the id is always derived from
                // CodeStatus.
                set { }
            }

            public CodeStatusWrapper(CodeStatus codeStatus)
            {
                CodeStatus = codeStatus;
            }
        }

        public DelegateCommand ChangeImportTypeCommand { get; set; }

        public DelegateCommand SelectImportFileCommand { get; set; }

        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// Filled once in the constructor with one wrapper for every ImportType value, in enum
        /// order.
        /// </summary>
        public List<ImportTypeWrapper> ImportTypes { get; set; }

        /// <summary>
        /// Filled in the constructor with every CodeStatus except CodeStatus.all.
        /// </summary>
        public List<CodeStatusWrapper> CodeStatuses { get; set; }

        public List<string> importErrors { get; set; }

        public ProductDto SelectedImportProduct
        {
            get { return (ProductDto)GetValue(SelectedImportProductProperty); }
            set { SetValue(SelectedImportProductProperty, value); }
        }

        /// <summary>
        /// Starts as null, and the constructor then sets it to the first entry of ImportProducts.
        /// </summary>
        public static readonly DependencyProperty SelectedImportProductProperty =
            DependencyProperty.Register("SelectedImportProduct", typeof(ProductDto), typeof(ImportViewModel), new PropertyMetadata(null));


        public ObservableCollection<ProductDto> ImportProducts
        {
            get { return (ObservableCollection<ProductDto>)GetValue(ImportProductsProperty); }
            set { SetValue(ImportProductsProperty, value); }
        }

        public static readonly DependencyProperty ImportProductsProperty =
            DependencyProperty.Register("ImportProducts", typeof(ObservableCollection<ProductDto>), typeof(ImportViewModel), new PropertyMetadata(null));


        public ImportViewModel.ImportTypeWrapper SelectedImportType
        {
            get { return (ImportViewModel.ImportTypeWrapper)GetValue(SelectedImportTypeProperty); }
            set { SetValue(SelectedImportTypeProperty, value); }
        }

        public static readonly DependencyProperty SelectedImportTypeProperty =
            DependencyProperty.Register("SelectedImportType", typeof(ImportViewModel.ImportTypeWrapper), typeof(ImportViewModel), new PropertyMetadata(null));

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, so OkCommand's can-execute check is false until a file has
        /// been chosen.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register("FilePath", typeof(String), typeof(ImportViewModel), new PropertyMetadata(string.Empty));


        /// <summary>
        /// Kept as a field rather than a dependency property, so its setter raises PropertyChanged
        /// on every assignment, even when the value does not change.
        /// </summary>
        private bool _isNeedCodeStatus = false;
        public bool IsNeedCodeStatus
        {
            get
            {
                return _isNeedCodeStatus;
            }
            set
            {
                _isNeedCodeStatus = value;
                OnPropertyChanged("IsNeedCodeStatus");
            }
        }
        public CodeStatusWrapper SelectedImportCodeStatus
        {
            get { return (ImportViewModel.CodeStatusWrapper)GetValue(SelectedImportCodeStatusProperty); }
            set { SetValue(SelectedImportCodeStatusProperty, value); }
        }

        /// <summary>
        /// Read by ImportMarkingCodes, ImportSSCCCodes and ImportTransportCodes for the StatusId of
        /// every code they create.
        /// </summary>
        public static readonly DependencyProperty SelectedImportCodeStatusProperty =
            DependencyProperty.Register("SelectedImportCodeStatus", typeof(ImportViewModel.CodeStatusWrapper), typeof(ImportViewModel), new PropertyMetadata(null));

        private readonly ILog _log;
        private readonly CommonModel _model;
        public ProductCategory SelectedImportCategory
        {
            get { return (ProductCategory)GetValue(SelectedImportCategoryProperty); }
            set { SetValue(SelectedImportCategoryProperty, value); }
        }

        public static readonly DependencyProperty SelectedImportCategoryProperty =
            DependencyProperty.Register("SelectedImportCategory", typeof(ProductCategory), typeof(ImportViewModel), new PropertyMetadata(null));

        public ObservableCollection<ProductCategory> ImportCategories
        {
            get { return (ObservableCollection<ProductCategory>)GetValue(ImportCategoriesProperty); }
            set { SetValue(ImportCategoriesProperty, value); }
        }

        public static readonly DependencyProperty ImportCategoriesProperty =
            DependencyProperty.Register("ImportCategories", typeof(ObservableCollection<ProductCategory>), typeof(ImportViewModel), new PropertyMetadata(null));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setup order matters here: ImportCategories must exist before LoadCategories adds to it,
        /// and SelectedImportCategory must be set before LoadGtins reads its Id. Any exception ends
        /// setup early and is only logged, so later properties such as the commands or the status
        /// list may stay null.
        /// </summary>
        public ImportViewModel(CommonModel model, int categoryId)
        {
            
            _log = LogManager.GetLogger(GetType());
            _model = model;
            try
            {
                importErrors = new List<string>();
                ImportCategories = new ObservableCollection<ProductCategory>();
                LoadCategories();
                // If GetCategoryById returns null, LoadGtins fails on SelectedImportCategory.Id,
                // catches that itself, and leaves only the placeholder product in the list.
                SelectedImportCategory = ProductsService.GetCategoryById(categoryId);
                SelectImportFileCommand = new DelegateCommand(OnSelectImportFile);
                ChangeImportTypeCommand = new DelegateCommand(OnChangeImportType);
                ImportTypes = Enum.GetValues(typeof(ImportType))
                .Cast<ImportType>()
                .Select(it => new ImportTypeWrapper(it))
                .ToList();
                // Selecting the first import type here does not call OnChangeImportType, so
                // IsNeedCodeStatus keeps its false default until the type is changed.
                SelectedImportType = ImportTypes.FirstOrDefault();
                // The can-execute lambda reads FilePath each time it is asked, so the command is
                // allowed only once OnSelectImportFile has stored a file name.
                OkCommand = new DelegateCommand(OnOk, () => !string.IsNullOrEmpty(FilePath));
                CodeStatuses = Enum.GetValues(typeof(CodeStatus))
               .Cast<CodeStatus>()
               .Where(cs => cs != CodeStatus.all)
               .Select(pc => new CodeStatusWrapper(pc))
               .ToList();
                // ElementAtOrDefault(0) gives null on an empty list instead of throwing.
                SelectedImportCodeStatus = CodeStatuses.ElementAtOrDefault(0);
                ImportProducts = new ObservableCollection<ProductDto>();
                LoadGtins();
                // Index 0 is always the placeholder added first by LoadGtins, unless LoadGtins
                // failed before adding it.
                SelectedImportProduct = ImportProducts.ElementAtOrDefault(0);
            }
            catch (Exception e)
            {
                _log.Error("Произошла ошибка при инициализации раздела 'Документы'", e);
            }           
        }

        /// <summary>
        /// The out argument from GetProductCategories is discarded, so a failure reported only
        /// through it leaves the list empty without a log entry. Exceptions are caught and logged,
        /// so the constructor carries on.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                foreach (var category in OrdersService.GetProductCategories(out _))
                {
                    ImportCategories.Add(category);
                }
            }
            catch (Exception e)
            {
                _log.Error("<<<Ошибка получения категорий", e);
            }
        }

        /// <summary>
        /// Rebuilds ImportProducts for SelectedImportCategory, starting with the "all products"
        /// placeholder and then adding the category's products in service order.
        /// </summary>
        private void LoadGtins()
        {
            try
            {
                ImportProducts.Clear();
                ImportProducts.Add(new ProductDto { Gtin = "", Name = "Все продукты" });
                // Throws, and is caught below, when SelectedImportCategory is null. Whatever was
                // added before the failure stays in the list.
                foreach (var product in ProductsService.GetProductsDtoByCategory(SelectedImportCategory.Id))
                {
                    ImportProducts.Add(product);
                }
            }
            catch (Exception e)
            {
                _log.Error("Ошибка загрузки доступных GTIN", e);
            }
        }

        /// <summary>
        /// Reads a semicolon-separated file with a header row, maps each data row to T, and saves
        /// every row at once for the selected category. T is chosen in OnOk from the category id.
        /// </summary>
        private void ImportNomenclature<T>(out string loadErrorMessage)
        {
            // Preset to the success text, and replaced only by the out value of
            // ProductsService.SaveProducts.
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                // The true argument lets StreamReader detect the encoding from a byte order mark,
                // so UTF-8 or UTF-16 files with a BOM are read correctly.
                using (StreamReader fs = new StreamReader(FilePath, true))
                {
                    using (var reader = new CsvReader(fs))
                    {
                        reader.Configuration.Delimiter = ";";
                        // The first Read loads the header row into the reader, and ReadHeader
                        // records it, so column names map to T's members and the loop starts at
                        // the first data row.
                        reader.Read();
                        reader.ReadHeader();
                        List<T> dataList = new List<T>();
                        while (reader.Read())
                        {
                            // A row that cannot be mapped to T throws, which skips the save
                            // entirely, so a single bad row means nothing from the file is stored.
                            T record = reader.GetRecord<T>();
                            dataList.Add(record);
                        }
                        //Добавляем список в БД
                        if (!ProductsService.SaveProducts(dataList, SelectedImportCategory.Id, out loadErrorMessage))
                        {
                            // A false result from SaveProducts leaves the service's message in
                            // loadErrorMessage, shows it, and returns before ErrorReport is
                            // updated.
                            Utils.ShowErrorMessage($"Ошибка импорта справочника номенклатуры из файла {FilePath} \n {loadErrorMessage}", "Ошибка");
                            return;
                        }

                        Utils.ShowInfoMessage($"Импорт справочника номенклатуры из файла {FilePath} успешно завершен", "Информация");
                        _log.Info($"Импорт справочника номенклатуры из файла {FilePath} успешно завершен");
                        // Remembered only after a successful save.
                        ErrorReport.LastNomenclaturesFile = FilePath;
                    }
                }
            }
            catch
            {
                // The bare catch drops the exception, so the log gets only the file path and the
                // user sees an information box instead of an error box.
                Utils.ShowInfoMessage($"Ошибка импорта справочника номенклатуры из файла {FilePath}", "Информация");
                _log.Info($"Ошибка импорта справочника номенклатуры из файла {FilePath}");
            }
        }

        /// <summary>
        /// Treats each non-empty line of the file as one marking code. It takes the GTIN from the
        /// line, tags every code with one shared order id, and saves the batch only if none of the
        /// codes is already known to OrdersService.
        /// </summary>
        private void ImportMarkingCodes(out string loadErrorMessage)
        {
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                //Заводим задание
                List<Code> dataList = new List<Code>();
                var lines = File.ReadAllLines(FilePath);
                // One OrderId per import run groups all codes from this file, while each code gets
                // its own MarkingCodeId.
                var orderId = Guid.NewGuid().ToString();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!String.IsNullOrEmpty(lines[i]))
                    {
                        // Gtin is the 14 characters from index 2, so "01" + "04601234567890" +
                        // "21ABC" gives "04601234567890". A line shorter than 16 characters throws
                        // ArgumentOutOfRangeException, and the catch below ends the whole import
                        // with nothing saved. TypeId 0 marks these codes as marking codes, as
                        // opposed to 1 for SSCC and 2 for transport codes.
                        dataList.Add(new Code
                        {
                            MarkingCode = lines[i],
                            Gtin = lines[i].Substring(2, 14),
                            OrderId = orderId,
                            MarkingCodeId = Guid.NewGuid().ToString(),
                            StatusId = SelectedImportCodeStatus.CodeStatusId,
                            TypeId = 0
                        }); ;
                    }
                }
                //Добавляем список в БД
                string duplicatesMessage = "";
                // Duplicates are checked over the whole batch before anything is written, so one
                // duplicate rejects the entire file.
                var duplicateCodes = OrdersService.CheckMarkingCodes(dataList);
                if (duplicateCodes.Count > 0)
                {
                    duplicatesMessage = "Обнаружены повторяющиеся коды идентификации\n";
                    foreach (var code in duplicateCodes)
                    {
                        duplicatesMessage += $"{code.MarkingCode}\n";
                    }
                    // The message box only points to the log, and the full list of duplicate codes
                    // is written to the log below.
                    Utils.ShowErrorMessage($"Ошибка импорта КМ из файла {FilePath} \n Обнаружены повторяющиеся коды идентификации \n Подробнее в файле лога приложения...", "Ошибка");
                    _log.Error($"{duplicatesMessage}");
                    return;
                }
                // A failed save shows the service's error instead of the success message.
                if (!OrdersService.SaveMarkingCodes(dataList, out loadErrorMessage))
                {
                    Utils.ShowErrorMessage($"Ошибка импорта КМ из файла {FilePath} \n {loadErrorMessage}", "Ошибка");
                    return;
                }

                Utils.ShowInfoMessage($"Импорт КМ из файла {FilePath} успешно завершен", "Информация");
                _log.Info($"Импорт КМ из файла {FilePath} успешно завершен");
                // Only the marking-code imports, this one and ImportFullMarkingCodes, record the
                // last file in ErrorReport.
                ErrorReport.LastMarkingCodesFile = FilePath;
            }
            catch (Exception e)
            {
                Utils.ShowInfoMessage($"Ошибка импорта КМ из файла {FilePath}", "Информация");
                _log.Info($"Ошибка импорта КМ из файла {FilePath}", e);
            }
        }

        /// <summary>
        /// Imports codes whose every field comes from a semicolon-separated file with a header row
        /// mapped to CodeDto, so ids, status, type, reports, shift data and timestamps are taken
        /// from the file rather than generated. There is no duplicate check, and the batch goes to
        /// OrdersService.SaveCodesToTmp instead of SaveMarkingCodes.
        /// </summary>
        private void ImportFullMarkingCodes(out string loadErrorMessage)
        {
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                using (StreamReader fs = new StreamReader(FilePath, true))
                {
                    List<Code> dataList = new List<Code>();
                    using (var reader = new CsvReader(fs))
                    {
                        reader.Configuration.Delimiter = ";";
                        // As in ImportNomenclature, Read followed by ReadHeader consumes the
                        // header row before the record loop.
                        reader.Read();
                        reader.ReadHeader();
                        while (reader.Read())
                        {
                            //Заводим задание                            
                            CodeDto codeDto = reader.GetRecord<CodeDto>();
                            // Each CodeDto field is copied to the matching Code property. A row
                            // that fails to parse aborts the import before the save, so no partial
                            // batch is written.
                            dataList.Add(new Code
                            {
                                Gtin = codeDto.Gtin,
                                MarkingCode = codeDto.MarkingCode,
                                MarkingCodeId = codeDto.MarkingCodeId,
                                ParentMarkingCodeId = codeDto.ParentMarkingCodeId,
                                StatusId = codeDto.StatusId,
                                TypeId = codeDto.TypeId,
                                DropoutReportId = codeDto.DropoutReportId,
                                PutReportId = codeDto.PutReportId,
                                UpdId = codeDto.UpdId,
                                AggregationReportId = codeDto.AggregationReportId,
                                OrderId = codeDto.OrderId,
                                ShiftNumber = codeDto.ShiftNumber,
                                CodeNumberInShift = codeDto.CodeNumberInShift,
                                PrintedTimestamp = codeDto.PrintedTimestamp,
                                PrintReportId = codeDto.PrintReportId
                            });
                        }
                        //Добавляем список в БД
                        if (!OrdersService.SaveCodesToTmp(dataList, out loadErrorMessage))
                        {
                            // A failed SaveCodesToTmp shows the service's message and returns
                            // before ErrorReport is updated.
                            Utils.ShowErrorMessage($"Ошибка импорта КМ из файла {FilePath} \n {loadErrorMessage}", "Ошибка");
                            return;
                        }

                        Utils.ShowInfoMessage($"Импорт КМ из файла {FilePath} успешно завершен", "Информация");
                        _log.Info($"Импорт КМ из файла {FilePath} успешно завершен");
                        ErrorReport.LastMarkingCodesFile = FilePath;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.ShowInfoMessage($"Ошибка импорта КМ из файла {FilePath}", "Информация");
                _log.Info($"Ошибка импорта КМ из файла {FilePath}", e);
            }
        }

        /// <summary>
        /// Works like ImportMarkingCodes but with TypeId 1. Every code takes its Gtin from
        /// SelectedImportProduct instead of the line, so lines of any length are accepted.
        /// </summary>
        private void ImportSSCCCodes(out string loadErrorMessage)
        {
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                //Заводим задание
                List<Code> dataList = new List<Code>();
                var lines = File.ReadAllLines(FilePath);
                var orderId = Guid.NewGuid().ToString();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!String.IsNullOrEmpty(lines[i]))
                    {
                        dataList.Add(new Code
                        {
                            MarkingCode = lines[i],
                            Gtin = SelectedImportProduct.Gtin,
                            OrderId = orderId,
                            MarkingCodeId = Guid.NewGuid().ToString(),
                            StatusId = SelectedImportCodeStatus.CodeStatusId,
                            TypeId = 1
                        }); ;
                    }
                }
                //Добавляем список в БД
                string duplicatesMessage = "";
                // Any code found by CheckSSCCCodes rejects the whole batch before the save.
                var duplicateCodes = OrdersService.CheckSSCCCodes(dataList);
                if (duplicateCodes.Count > 0)
                {
                    duplicatesMessage = "Обнаружены повторяющиеся коды \n";
                    foreach (var code in duplicateCodes)
                    {
                        duplicatesMessage += $"{code.MarkingCode}\n";
                    }
                    // Unlike the marking-code import, the duplicate codes themselves are listed in
                    // the message box as well as in the log.
                    Utils.ShowErrorMessage($"Ошибка импорта SSCC-кодов из файла {FilePath} \n {duplicatesMessage}", "Ошибка");
                    _log.Error($"{duplicatesMessage}");
                    return;
                }
                if (!OrdersService.SaveMarkingCodes(dataList, out loadErrorMessage))
                {
                    Utils.ShowErrorMessage($"Ошибка импорта SSCC-кодов из файла {FilePath} \n {loadErrorMessage}", "Ошибка");
                    return;
                }

                // No ErrorReport file is recorded for this import type.
                Utils.ShowInfoMessage($"Импорт SSCC кодов из файла {FilePath} успешно завершен", "Информация");
                _log.Info($"Импорт SSCC кодов из файла {FilePath} успешно завершен");
            }
            catch (Exception e)
            {
                Utils.ShowInfoMessage($"Ошибка импорта SSCC кодов из файла {FilePath}", "Информация");
                _log.Info($"Ошибка импорта SSCC кодов из файла {FilePath}", e);
            }
        }

        /// <summary>
        /// Works like ImportSSCCCodes, with TypeId 2. The GTIN of each code is built from the line
        /// itself, and duplicates are checked with the same CheckSSCCCodes call.
        /// </summary>
        private void ImportTransportCodes(out string loadErrorMessage)
        {
            loadErrorMessage = "Импорт завершен успешно";
            try
            {
                //Заводим задание
                List<Code> dataList = new List<Code>();
                var lines = File.ReadAllLines(FilePath);
                var orderId = Guid.NewGuid().ToString();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!String.IsNullOrEmpty(lines[i]))
                    {
   
                        // Takes the 12 characters at index 1, prefixes "0" to get 13 characters,
                        // and appends whatever GS1.SignModulo returns for that 13-character
                        // string. For a line "X123456789012..." the base is "0123456789012". A
                        // line shorter than 13 characters throws, and the whole file is rejected.
                        String gtin = "0" + lines[i].Substring(1, 12) + GS1.SignModulo("0" + lines[i].Substring(1, 12)); //трансп.потребительская упаковка

                        dataList.Add(new Code
                        {
                            MarkingCode = lines[i],
                            Gtin = gtin,
                            OrderId = orderId,
                            MarkingCodeId = Guid.NewGuid().ToString(),
                            StatusId = SelectedImportCodeStatus.CodeStatusId,
                            TypeId = 2    //транспортный код 
                        }); ;
                    }
                }
                //Добавляем список в БД
                string duplicatesMessage = "";
                var duplicateCodes = OrdersService.CheckSSCCCodes(dataList);
                if (duplicateCodes.Count > 0)
                {
                    duplicatesMessage = "Обнаружены повторяющиеся коды \n";
                    foreach (var code in duplicateCodes)
                    {
                        duplicatesMessage += $"{code.MarkingCode}\n";
                    }
                    Utils.ShowErrorMessage($"Ошибка импорта транспортных-кодов из файла {FilePath} \n {duplicatesMessage}", "Ошибка");
                    _log.Error($"{duplicatesMessage}");
                    return;
                }
                // The save runs only after the duplicate check passed for every code in the batch.
                if (!OrdersService.SaveMarkingCodes(dataList, out loadErrorMessage))
                {
                    Utils.ShowErrorMessage($"Ошибка импорта транспортных-кодов из файла {FilePath} \n {loadErrorMessage}", "Ошибка");
                    return;
                }

                Utils.ShowInfoMessage($"Импорт транспортных кодов из файла {FilePath} успешно завершен", "Информация");
                _log.Info($"Импорт транспортных кодов из файла {FilePath} успешно завершен");
            }
            catch (Exception e)
            {
                Utils.ShowInfoMessage($"Ошибка импорта SSCC кодов из файла {FilePath}", "Информация");
                _log.Info($"Ошибка импорта SSCC кодов из файла {FilePath}", e);
            }

        }




        /// <summary>
        /// FilePath changes only when the user confirms the dialog, so cancelling keeps the
        /// previous file. The filter shows only .csv files, although three import types read the
        /// file as plain lines.
        /// </summary>
        private void OnSelectImportFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Import files (*.csv)|*.csv";
            if (dialog.ShowDialog() == true)
            {
                FilePath = dialog.FileName;
            }
        }

        // Create the OnPropertyChanged method to raise the event
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shows the code status choice only for the line-based imports (marking, SSCC and
        /// transport codes), whose codes take their StatusId from SelectedImportCodeStatus. The
        /// nomenclature and full-record imports take no status from the dialog.
        /// </summary>
        public void OnChangeImportType()
        {
            try
            {
                // An ImportType not listed below leaves IsNeedCodeStatus unchanged. A null
                // SelectedImportType throws, and the catch reports it to the user.
                switch (SelectedImportType.ImportType)
                {
                    case ImportType.AlneViaCodes:
                        IsNeedCodeStatus = false;
                        break;
                    case ImportType.MarkingCodes:
                        IsNeedCodeStatus = true;
                        break;
                    case ImportType.SSCCCodes:
                        IsNeedCodeStatus = true;
                        break;
                    case ImportType.TransportCodes:
                        IsNeedCodeStatus = true;
                        break;
                    case ImportType.Nomenclature:
                        IsNeedCodeStatus = false;
                        break;
                }
            }
            catch (Exception e)
            {
                _log.Error("Ошибка изменения типа экспорта", e);
                Utils.ShowErrorMessage(e.Message, "Ошибка изменения типа экспорта");
            }
        }

        /// <summary>
        /// Sends control to the import method for the selected type. Each import method already
        /// catches its own exceptions, so these outer handlers only see failures that escape them.
        /// The out message is not read after the call.
        /// </summary>
        private void OnOk()
        {
            string loadErrorMessage;
            switch (SelectedImportType.ImportType)
            {
                //Кодов в полном формате
                case ImportType.AlneViaCodes:
                    try
                    {
                        ImportFullMarkingCodes(out loadErrorMessage);
                    }
                    catch (Exception exception)
                    {
                        Utils.ShowInfoMessage($"Ошибка импорта КМ из файла {FilePath}", "Информация");
                        _log.Info($"Ошибка импорта КМ из файла {FilePath}", exception);
                    }
                    break;
                case ImportType.Nomenclature:
                    try
                    {
                        // Category ids 1 to 10 each select the CSV record type for that category's
                        // nomenclature. Any other id matches no branch, so nothing is imported and
                        // nothing is shown. A null SelectedImportCategory throws here and is
                        // reported by the handler below.
                        if (SelectedImportCategory.Id == 1)//обувь
                        {
                            ImportNomenclature<CrptNomenclatureShoes>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 2)//одежда
                        {
                            ImportNomenclature<CrptNomenclatureClothes>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 3)//шины
                        {
                            ImportNomenclature<CrptNomenclatureTires>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 4)//молочка
                        {
                            ImportNomenclature<CrptNomenclatureMilk>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 5)//вода
                        {
                            ImportNomenclature<CrptNomenclatureWater>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 6)//парфюмерия
                        {
                            ImportNomenclature<CrptNomenclaturePerfum>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 7)//пиво
                        {
                            ImportNomenclature<CrptNomenclatureBeer>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 8)//инвалидные коляски
                        {
                            ImportNomenclature<CrptNomenclatureWheelchairs>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 9)//биопрепараты
                        {
                            ImportNomenclature<CrptNomenclatureBio>(out loadErrorMessage);
                        } else if (SelectedImportCategory.Id == 10)//антисептики
                        {
                            ImportNomenclature<CrptNomenclatureAntiseptic>(out loadErrorMessage);
                        }
                    }
                    catch (Exception exception)
                    {
                        Utils.ShowInfoMessage($"Ошибка импорта справочника номенклатуры из файла {FilePath}", "Информация");
                        _log.Info($"Ошибка импорта справочника номенклатуры из файла {FilePath}", exception);
                    }
                    break;
                //Кодов маркировки
                case ImportType.MarkingCodes:
                    try
                    {
                        // The marking-code import reads SelectedImportCodeStatus. If that is null,
                        // the NullReferenceException is caught inside ImportMarkingCodes, not
                        // here.
                        ImportMarkingCodes(out loadErrorMessage);
                    }
                    catch (Exception exception)
                    {
                        Utils.ShowInfoMessage($"Ошибка импорта КМ из файла {FilePath}", "Информация");
                        _log.Info($"Ошибка импорта КМ из файла {FilePath}", exception);
                    }
                    break;
                //CSV для формирования SSCC
                case ImportType.SSCCCodes:
                    try
                    {
                        // The SSCC import needs both SelectedImportProduct and
                        // SelectedImportCodeStatus to be set.
                        ImportSSCCCodes(out loadErrorMessage);
                    }
                    catch (Exception exception)
                    {
                        Utils.ShowInfoMessage($"Ошибка импорта SSCC кодов из файла {FilePath}", "Информация");
                        _log.Info($"Ошибкаимпорта SSCC кодов из файла {FilePath}", exception);
                    }
                    break;
                //CSV для формирования Транспортных-кодов
                case ImportType.TransportCodes:
                    try
                    {
                        // The transport-code import needs SelectedImportCodeStatus, and every
                        // non-empty line must have at least 13 characters.
                        ImportTransportCodes(out loadErrorMessage);
                    }
                    catch (Exception exception)
                    {
                        Utils.ShowInfoMessage($"Ошибка импорта КМ из файла {FilePath}", "Информация");
                        _log.Info($"Ошибка импорта КМ из файла {FilePath}", exception);
                    }
                    break;
            }
        }
    }
}
