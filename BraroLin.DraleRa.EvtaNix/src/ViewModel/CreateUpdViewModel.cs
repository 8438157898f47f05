/*
 * Backs a window where the user picks a product, filters that product's marking codes by code type
 * and shift number, and moves codes between an available list and a chosen list. Chosen codes are
 * grouped into numbered positions, each with a quantity, price, tax and unit. The constructor
 * fills the lookup lists from the database services and static parameter lists, picks defaults,
 * then loads available codes through the shared AviableCodesFilter; the change handlers edit that
 * filter and reload. Saving and sending both fill the updtemplate.xml placeholders with partner,
 * signer, address and position data, and nest one filled template per code. Saving writes to a
 * file the user chooses; sending writes into the EDO documents folder, posts the file, and on
 * success marks each code and records the document.
 */
using log4net;
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Documents;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.CrptConnector;
using BraroLin.DraleRa.CrptConnector.Cryptography;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ShiftNumberWrapper = BraroLin.DraleRa.EvtaNix.Model.Documents.ShiftNumberWrapper;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Derives from DependencyObject so UpdModel can be a bindable dependency property, and
    /// implements INotifyPropertyChanged through OnPropertyChanged. As a DependencyObject it has
    /// thread affinity, so the UpdModel accessors must run on the thread that created the instance.
    /// </summary>
    public class CreateUpdViewModel : DependencyObject, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Logger named after the runtime type and created in the constructor; the loaders and
        /// handlers log failures here instead of rethrowing them.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Shared application model; only its Edo member is used, to post the written file in
        /// OnSendXmlDocument.
        /// </summary>
        private readonly CommonModel _model;

        /// <summary>
        /// Registered with no default value, so UpdModel stays null until the constructor assigns a
        /// new CreateUpdModel; bindings pick up a replaced model through this property.
        /// </summary>
        public static readonly DependencyProperty UpdModelProperty =
            DependencyProperty.Register(nameof(UpdModel), typeof(CreateUpdModel), typeof(CreateUpdViewModel));

        #endregion Fields

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public CreateUpdModel UpdModel
        {
            get => (CreateUpdModel)GetValue(UpdModelProperty);
            set => SetValue(UpdModelProperty, value);
        }

        /// <summary>
        /// Each of these eleven commands is assigned once in the constructor and wraps a
        /// parameterless On... handler below.
        /// </summary>
        public DelegateCommand SaveUpdCommand { get; set; }
        public DelegateCommand SignAndSendUpdCommand { get; set; }
        public DelegateCommand ChangeProductCommand { get; set; }
        public DelegateCommand ChangeShiftNumberCommand { get; set; }
        public DelegateCommand ChangeCodeTypeCommand { get; set; }
        public DelegateCommand AddCodesToUpdCommand { get; set; }
        public DelegateCommand AddAllCodesToUpdCommand { get; set; }
        public DelegateCommand RemoveCodeFromUpdCommand { get; set; }
        public DelegateCommand RemoveAllCodesFromUpdCommand { get; set; }
        public DelegateCommand AddUpdPositionCommand { get; set; }
        public DelegateCommand RemoveUpdPositionCommand { get; set; }

        /// <summary>
        /// Expects a Collection&lt;object&gt; whose items are Code, such as a multi-select list's
        /// selected items. A new DelegateCommand<object> is created on every read.
        /// </summary>
        public ICommand AddCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o =>
                {
                    AddCodes((Collection<object>)o);
                });
            }
        }

        /// <summary>
        /// Same shape as AddCodesCommand, except that the handler moves the passed codes back to
        /// the available list through RemoveCodes.
        /// </summary>
        public ICommand RemoveCodesCommand
        {
            get
            {
                return new DelegateCommand<object>(o =>
                {
                    RemoveCodes((Collection<object>)o);
                });
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Order matters here. The UpdModel collections must exist before the loaders add to them,
        /// and AviableCodesFilter must exist before shift numbers are queried with it. CategoryId
        /// must be set before the final LoadCodes, which reads it. productCategory both selects the
        /// products and is stored as CategoryId.
        /// </summary>
        public CreateUpdViewModel(CommonModel model, int productCategory)
        {
            _model = model;
            _log = LogManager.GetLogger(GetType());

            UpdModel = new CreateUpdModel();
            UpdModel.Senders = new ObservableCollection<PartnerDto>();
            UpdModel.Recipients = new ObservableCollection<PartnerDto>();
            UpdModel.Sellers = new ObservableCollection<PartnerDto>();
            UpdModel.Buyers = new ObservableCollection<PartnerDto>();
            UpdModel.Products = new ObservableCollection<ProductDto>();
            UpdModel.ShiftNumbers = new ObservableCollection<ShiftNumberWrapper>();

            // Fills Products for the category. A failure shows a message box, but construction
            // goes on with an empty or partial list.
            LoadProductsByCategoryId(productCategory);

            SaveUpdCommand = new DelegateCommand(OnSaveUpd);
            SignAndSendUpdCommand = new DelegateCommand(OnSendXmlDocument);

            UpdModel.CodeTypes = MarkingParameterDto.GetCodeTypes();
            // ElementAtOrDefault(0) returns null on an empty list instead of throwing; the other
            // defaults below rely on the same behaviour.
            UpdModel.SelectedCodeType = UpdModel.CodeTypes.ElementAtOrDefault<MarkingParameterDto>(0);

            UpdModel.Uoms = UpdParameterDto.GetUomTypes();
            UpdModel.SelectedUom = UpdModel.Uoms.ElementAtOrDefault<UpdParameterDto>(0);

            UpdModel.Taxes = UpdParameterDto.GetTaxes();
            UpdModel.SignerStatuses = UpdParameterDto.GetSignerStatuses();
            UpdModel.Scopes = UpdParameterDto.GetScopes();
            UpdModel.SelectedTax = UpdModel.Taxes.ElementAtOrDefault<UpdParameterDto>(0);
            UpdModel.IsVolumeReport = false;
            UpdModel.UpdPositions = new ObservableCollection<UpdPositionDto>();

            // Starting filter: type 0, status 5, and an empty GTIN and shift number. LoadCodes
            // switches the status for category 7 and then puts 5 back.
            UpdModel.AviableCodesFilter = new MarkingCodeFilter()
            {
                TypeId = 0,
                StatusId = 5,
                Gtin = "",
                CheckDate = true,
                BeginPrintedDate = DateTime.Now,
                EndPrintedDate = DateTime.Now,
                ShiftNumber = ""
            };
            // Needs the filter above. It adds one entry per non-empty shift number, then a final
            // catch-all entry whose RequestNumber is empty.
            LoadAviableShiftNumbers();
            // Selects that catch-all entry, which agrees with the filter's empty ShiftNumber.
            UpdModel.SelectedShiftNumber = UpdModel.ShiftNumbers.Where(sn => sn.RequestNumber == "").FirstOrDefault();
            // Default unit price; each new position copies whatever UnitPrice holds at the moment
            // it is added.
            UpdModel.UnitPrice = 100.25;
            UpdModel.CreatedOn = DateTime.Now;

            ChangeProductCommand = new DelegateCommand(OnChangeProduct);
            ChangeShiftNumberCommand = new DelegateCommand(OnChangeShiftNumber);
            ChangeCodeTypeCommand = new DelegateCommand(OnChangeCodeType);

            UpdModel.AviableUpdMarkingCodes = new ObservableCollection<Code>();
            UpdModel.UpdMarkingCodes = new ObservableCollection<Code>();
            UpdModel.UpdPositions = new ObservableCollection<UpdPositionDto>();

            AddCodesToUpdCommand = new DelegateCommand(OnAddCodeToUpd);
            AddAllCodesToUpdCommand = new DelegateCommand(OnAddAllCodesToUpd);
            RemoveCodeFromUpdCommand = new DelegateCommand(OnRemoveCodeFromUpd);
            RemoveAllCodesFromUpdCommand = new DelegateCommand(OnRemoveAllCodesFromUpd);

            AddUpdPositionCommand = new DelegateCommand(OnAddUpdPosition);

            RemoveUpdPositionCommand = new DelegateCommand(OnRemoveUpdPosition);

            // Fills the four partner lists; the defaults below take the first entry of each, or
            // null if a list is empty.
            LoadPartners();
            UpdModel.Seller = UpdModel.Sellers.ElementAtOrDefault<PartnerDto>(0);
            UpdModel.Buyer = UpdModel.Buyers.ElementAtOrDefault<PartnerDto>(0);
            UpdModel.Recipient = UpdModel.Recipients.ElementAtOrDefault<PartnerDto>(0);
            UpdModel.Sender = UpdModel.Senders.ElementAtOrDefault<PartnerDto>(0);

            UpdModel.SelectedScope = UpdModel.Scopes.ElementAtOrDefault(0);
            UpdModel.SelectedSignerStatus = UpdModel.SignerStatuses.ElementAtOrDefault(0);

            UpdModel.DocumentName = "Без документа-основания";
            
            UpdModel.DocumentNumber = "";
            
            // Finds the certificate whose Thumbprint equals the saved selection and builds
            // SignerDto from its FullName with a comma appended. With no matching certificate the
            // argument is just ",".
            UpdModel.Signer = new SignerDto(Cryptography.GetCertificates().Where(c => c.Thumbprint == Settings.Instance.SelectedCertificate).FirstOrDefault()?.FullName+",");
            
            // The first product becomes selected and its GTIN narrows the code filter; with no
            // products, both are null.
            UpdModel.SelectedProduct = UpdModel.Products.FirstOrDefault<ProductDto>();
            UpdModel.AviableCodesFilter.Gtin = UpdModel.SelectedProduct?.Gtin;
            // Replaces the index-0 seller picked above with the partner whose Inn equals the
            // configured Inn; Seller becomes null when no partner matches.
            UpdModel.Seller = UpdModel.Sellers.Where(s => s.Inn == Settings.Instance.Inn).FirstOrDefault();
            UpdModel.CategoryId = productCategory;
            // Runs last because it needs the GTIN and CategoryId set just above.
            LoadCodes();

        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rebuilds AviableUpdMarkingCodes from the current AviableCodesFilter, clearing first so
        /// repeated calls do not pile up results. Exceptions are swallowed, which leaves whatever
        /// codes were added before the failure.
        /// </summary>
        private void LoadCodes()
        {
            UpdModel.AviableUpdMarkingCodes.Clear();
            try
            {
                foreach (Code code in OrdersService.GetMarkingCodesByFilter(UpdModel.AviableCodesFilter, out _))
                {
                    UpdModel.AviableUpdMarkingCodes.Add(code);
                }

                // For category 7 a second query with status 13 is appended to the status-5
                // results. For example, 10 codes at status 5 and 3 at status 13 give 13 entries.
                // The status is then set back to 5 so later reloads and the shift-number query
                // start from the usual filter.
                if (UpdModel.CategoryId == 7)
                {
                    UpdModel.AviableCodesFilter.StatusId = 13;
                    foreach (Code code in OrdersService.GetMarkingCodesByFilter(UpdModel.AviableCodesFilter, out _))
                    {
                        UpdModel.AviableUpdMarkingCodes.Add(code);
                    }
                    UpdModel.AviableCodesFilter.StatusId = 5;
                }
            }
            catch (Exception e)
            {
               
            }
        }

        /// <summary>
        /// Copies the chosen codes into a new list, so a position keeps its codes after
        /// OnAddUpdPosition clears UpdMarkingCodes. The Code objects themselves are shared, not
        /// cloned. Returns null if copying throws.
        /// </summary>
        private List<Code> GetCodeListForUpdPosition()
        {
           
            try
            {
                List<Code> list = new List<Code>();
                foreach (Code code in UpdModel.UpdMarkingCodes)
                {
                    list.Add(code);
                }
                return list;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        /// <summary>
        /// Each of the four lists gets its own query and its own PartnerDto copies, so the sender,
        /// recipient, seller and buyer lists hold distinct objects for the same partner rows. A
        /// failure part-way leaves the later lists unfilled and is logged.
        /// </summary>
        private void LoadPartners()
        {
          
            UpdModel.Senders.Clear();
            UpdModel.Recipients.Clear();
          

            try
            {
              
                foreach (BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Partner partner in PartnersService.GetPartners(out _))
                {
                    UpdModel.Senders.Add(PartnerDto.GetFromModel(partner));
                }


                foreach (BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Partner partner in PartnersService.GetPartners(out _))
                {
                    UpdModel.Recipients.Add(PartnerDto.GetFromModel(partner));
                }

                foreach (BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Partner partner in PartnersService.GetPartners(out _))
                {
                    UpdModel.Sellers.Add(PartnerDto.GetFromModel(partner));
                }


                foreach (BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Partner partner in PartnersService.GetPartners(out _))
                {
                    UpdModel.Buyers.Add(PartnerDto.GetFromModel(partner));
                }
             
            }
            catch (Exception e)
            {
                _log.Error("<<<Ошибка загрузки номенклатуры по CategoryId", e);
            }
        }

        /// <summary>
        /// Queries shift numbers that match AviableCodesFilter and skips null or empty ones. Each
        /// is wrapped with the same text as both display and request value. Unless the query
        /// throws, the catch-all entry goes last with an empty RequestNumber, which
        /// OnChangeShiftNumber copies into the filter.
        /// </summary>
        private void LoadAviableShiftNumbers()
        {
       
            UpdModel.ShiftNumbers.Clear();
          

            try
            {
                foreach (string sn in OrdersService.GetAviableShiftNumbersByFilter(UpdModel.AviableCodesFilter, out _))
                {
                    if (sn != null && sn != "")
                    {
                        UpdModel.ShiftNumbers.Add(new ShiftNumberWrapper() { ShiftNumber = sn, RequestNumber = sn });
                    }
                }

                UpdModel.ShiftNumbers.Add(new ShiftNumberWrapper() { ShiftNumber = "Все", RequestNumber = "" });
            
            
            }
            catch (Exception e)
            {
                _log.Error("<<<Ошибка загрузки номенклатуры по CategoryId", e);
            }


        }

        /// <summary>
        /// Appends to Products without clearing, so calling it twice would list each product twice.
        /// </summary>
        private void LoadProductsByCategoryId(int categoryId)
        {
            try
            {
                foreach (ProductDto product in ProductsService.GetProductsDtoByCategory(categoryId))
                {
                    UpdModel.Products.Add(product);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка загрузки номенклатуры", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка загрузки номенклатуры");
            }
        }

        /// <summary>
        /// Moves the passed codes from the chosen list back to the end of the available list. The
        /// guard checks SelectedUpdMarkingCode, not the passed collection. A non-Code item makes
        /// Cast throw, and the empty catch ends the call without a message.
        /// </summary>
        private void RemoveCodes(Collection<object> o)
        {
            try
            {
                List<Code> list = o.Cast<Code>().ToList();
                if (UpdModel.SelectedUpdMarkingCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }

                foreach (Code code in list)
                {
                    UpdModel.AviableUpdMarkingCodes.Add(code);
                    UpdModel.UpdMarkingCodes.Remove(code);
                }

                // Keeps a selection on the chosen list for as long as it still has items.
                if (UpdModel.UpdMarkingCodes.Count > 0)
                {
                    UpdModel.SelectedUpdMarkingCode = UpdModel.UpdMarkingCodes.FirstOrDefault<Code>();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves each passed code into the chosen list unless a code with the same MarkingCode
        /// string is already there; in that case the code stays in the available list. An empty
        /// selection shows the not-selected message and changes nothing.
        /// </summary>
        private void AddCodes(Collection<object> o)
        {
            try
            {
                List<Code> list = o.Cast<Code>().ToList();
                if (list.Count == 0)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }

                foreach (Code code in list)
                {
                    if (UpdModel.UpdMarkingCodes.Where(c => c.MarkingCode == code.MarkingCode).Count() == 0)
                    {
                        UpdModel.UpdMarkingCodes.Add(code);
                        UpdModel.AviableUpdMarkingCodes.Remove(code);
                    }
                    // While available codes remain, the chosen-list selection is reset to its
                    // first item on each pass.
                    if (UpdModel.AviableUpdMarkingCodes.Count > 0)
                    {
                        UpdModel.SelectedUpdMarkingCode = UpdModel.UpdMarkingCodes.FirstOrDefault<Code>();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Renders one position from a template file read as Windows-1251, using the volume
        /// template when IsVolumeReport is set. Any failure, including a missing file or a null
        /// code list, yields an empty string, which the caller appends like any other position.
        /// </summary>
        private string GetXmlUpdPosition(UpdPositionDto updPosition)
        {
            string xml = "";

            try
            {
                string filePath;
                if (UpdModel.IsVolumeReport)
                {
                    filePath = CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\positionKizTemplateVolume.xml";
                }
                else {
                    filePath = CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\positionKizTemplate.xml";
                }

                xml = File.ReadAllText( filePath, Encoding.GetEncoding("Windows-1251"));
                // Numbers go through the current culture's ToString and then have commas turned
                // into points, so 100.25 printed as "100,25" becomes "100.25". $UomId comes from
                // the position's own Uom, while $UomName comes from the current SelectedUom. Only
                // Name is XML-escaped here.
                xml = xml.Replace("$Position", updPosition.Position.ToString()).
                    Replace("$Name", Utils.EncodingXMLString(updPosition.Name)).
                    Replace("$UomId", updPosition.Uom.Id.ToString()).
                    Replace("$Quantity", updPosition.Quantity.ToString().Replace(",",".")).
                    Replace("$UnitPrice", updPosition.UnitPrice.ToString().Replace(",", ".")).
                    Replace("$FullAmount", updPosition.FullAmount.ToString().Replace(",", ".")).
                    Replace("$TaxRate", updPosition.Tax.Name).
                    Replace("$TaxAmount", updPosition.TaxAmount.ToString().Replace(",", ".")).
                    Replace("$Amount", updPosition.Amount.ToString().Replace(",", ".")).
                    Replace("$UomName", UpdModel.SelectedUom.Name);
                // The code template is filled once per marking code and the copies are
                // concatenated into $KizInfo. A position with three codes gets three filled
                // copies; one with no codes gets an empty string.
                string xmlKiz = File.ReadAllText(CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\kizTemplate.xml", Encoding.GetEncoding("Windows-1251")); 
               
                string kizInfoStr = "";
                foreach (Code code in updPosition.MarkingCodesArray)
                {
                    kizInfoStr += xmlKiz.Replace("$Kiz", Utils.EncodingXMLString(code.MarkingCode));
                }
                xml = xml.Replace("$KizInfo", kizInfoStr);
                    return xml;

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the partner block for $SellerInfo or $BuyerInfo, or an empty string if building
        /// it throws, for example when partner is null.
        /// </summary>
        private string GetPartnerInfoXML(PartnerDto partner)
        {
            try
            {
                // TypeId 0 gives an organisation element carrying the escaped name, Inn and Kpp.
                if (partner.TypeId == 0)
                {
                    return string.Format(@"<СвЮЛУч НаимОрг=""{0}"" ИННЮЛ=""{1}"" КПП=""{2}"" />",
                        Utils.EncodingXMLString(partner.Name), partner.Inn, partner.Kpp);
                }

                // Any other TypeId gives an element holding Inn, with Kpp placed in the
                // registration attribute, and a nested name element built from SurName, Name and
                // SecondName, each escaped.
                return string.Format("<СвИП ИННФЛ=\"{0}\" СвГосРегИП=\"{1}\"> \r\n <ФИО Фамилия=\"{2}\" Имя=\"{3}\" Отчество=\"{4}\" /> \r\n </СвИП > ",
                    partner.Inn, partner.Kpp , Utils.EncodingXMLString(partner.SurName) , Utils.EncodingXMLString(partner.Name) 
     , Utils.EncodingXMLString(partner.SecondName));

            }
            catch
            {
                return "";
            }
        }

        #endregion Methods

        #region Handlers

        /// <summary>
        /// Refilters by the new product's GTIN and empties the shift filter before LoadCodes, so
        /// codes are not limited to a shift chosen for the previous product. Then it reloads the
        /// shift list for the new GTIN and selects the catch-all entry. A null SelectedProduct
        /// throws on the first line and is only logged.
        /// </summary>
        private void OnChangeProduct()
        {
            try
            {
                UpdModel.AviableCodesFilter.Gtin = UpdModel.SelectedProduct.Gtin;
                UpdModel.AviableCodesFilter.ShiftNumber = "";
                LoadCodes();
                UpdModel.ShiftNumbers.Clear();
                LoadAviableShiftNumbers();

                UpdModel.SelectedShiftNumber = UpdModel.ShiftNumbers.Where(sn => sn.RequestNumber ==  "").FirstOrDefault();

            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", ex);
            }
        }

   

        /// <summary>
        /// A null selection, such as while the shift list is being rebuilt, leaves the filter and
        /// the codes untouched.
        /// </summary>
        private void OnChangeShiftNumber()
        {
            try
            {
                if (UpdModel.SelectedShiftNumber != null)
                {
                    UpdModel.AviableCodesFilter.ShiftNumber = UpdModel.SelectedShiftNumber.RequestNumber;
                    LoadCodes();
                }
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  изменения номера смены", ex);
            }
        }

        /// <summary>
        /// Maps the selected type's RequestName to the filter's TypeId: CRPT is 0, SSCC is 1 and
        /// TRANSPORT is 2; any other name keeps 0. Chosen codes are discarded rather than returned,
        /// and the reload then rebuilds the available list for the new type.
        /// </summary>
        private void OnChangeCodeType()
        {
            try
            {
                int TypeId = 0;
                if (UpdModel.SelectedCodeType.RequestName == "CRPT")
                {
                    TypeId = 0;
                }

                if (UpdModel.SelectedCodeType.RequestName == "SSCC")
                {
                    TypeId = 1;
                }

                if (UpdModel.SelectedCodeType.RequestName == "TRANSPORT")
                {
                    TypeId = 2;
                }

                UpdModel.AviableCodesFilter.TypeId = TypeId;
                UpdModel.UpdMarkingCodes.Clear();

                LoadCodes();
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", ex);
            }
        }

        /// <summary>
        /// Validates the form, builds the document XML, writes it under EdoDocumentsDirectory, and
        /// posts that file through _model.Edo. On a non-empty reply it stamps every code in every
        /// position with the returned Id and records a document row. Any exception is only logged.
        /// </summary>
        private void OnSendXmlDocument()
        {
            try
            {

                _log.Info("Информация о подписанте_"+UpdModel.Signer.Subject);

                // The non-short-circuit | evaluates both comparisons; an empty or a null
                // OrderNumber stops the send here.
                if (UpdModel.OrderNumber == "" | UpdModel.OrderNumber == null)
                {
                    Utils.ShowErrorMessage("Введите номер УПД!", "Ошибка формирования УПД");
                    return;
                }

                if (UpdModel.Buyer == null)
                {
                    Utils.ShowErrorMessage("Заполните поле 'контрагент'!", "Ошибка формирования УПД");
                    return;
                }

                if (UpdModel.UpdPositions.Count == 0)
                {
                    Utils.ShowErrorMessage("Внесите минимум 1 товарную позицию", "Ошибка формирования УПД");
                    return;
                }



                string orderNumber = UpdModel.OrderNumber;
                // Each call gets a new upper-case GUID, used in both the file name and $DocGuid,
                // so repeated sends produce distinct files.
                string documentGuid = Guid.NewGuid().ToString().ToUpper(); 
                // yyyyMMdd gives eight digits with no separators, used in the file name and
                // $DocDate; dd.MM.yyyy gives the dotted form for $DocDateDot.
                string documentDate = UpdModel.CreatedOn.ToString("yyyyMMdd");
                string documentDateDot = UpdModel.CreatedOn.ToString("dd.MM.yyyy");
                double fullUpdAmount = 0;
                double fullTaxAmount = 0;
                double fullTaxedAmount = 0;
                string templatePath = CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\updtemplate.xml";
                // The file name joins the buyer's and seller's EdoId, the date and the GUID; a
                // null Seller throws here and the send is only logged.
                string path = CommonModel.LocalPaths.Instance.EdoDocumentsDirectory +
                        "\\ON_NSCHFDOPPRMARK_" + UpdModel.Buyer.EdoId + "_" + UpdModel.Seller.EdoId + "_" + documentDate + "_"+ documentGuid + ".xml";
                string xml = File.ReadAllText(templatePath, Encoding.GetEncoding("Windows-1251"));
                

                    // $DocDateDot is replaced before $DocDate because the shorter placeholder is a
                    // prefix of the longer one; in the other order the date would be followed by a
                    // leftover "Dot". The repeated Kpp calls find nothing left to replace.
                    xml = xml.Replace("$BuyerId", UpdModel.Buyer.EdoId).
                        Replace("$SellerId", UpdModel.Seller.EdoId).
                        Replace("$OrderNumber", orderNumber).
                        Replace("$DocDateDot", documentDateDot).
                        Replace("$DocDate", documentDate).
                        Replace("$DocGuid", documentGuid).
                        Replace("$SellerInn", UpdModel.Seller.Inn).
                        Replace("$BuyerInn", UpdModel.Buyer.Inn).
                        Replace("$BuyerKpp", UpdModel.Buyer.Kpp).
                        Replace("$SellerKpp", UpdModel.Seller.Kpp).
                        Replace("$SellerKpp", UpdModel.Seller.Kpp).
                        Replace("$BuyerKpp", UpdModel.Buyer.Kpp).
                        Replace("$SellerName", Utils.EncodingXMLString(UpdModel.Seller.Name)).
                        Replace("$BuyerName", Utils.EncodingXMLString(UpdModel.Buyer.Name)).
                        Replace("$ScopeId", UpdModel.SelectedScope.Id.ToString()).
                        Replace("$SignerStatusId", UpdModel.SelectedSignerStatus.Id.ToString());

                string updPositionsInfo = "";

                // The partner blocks are inserted after the simple placeholders, so the Inn and
                // Kpp values inside them are not touched by those replacements.
                xml = xml.Replace("$SellerInfo", GetPartnerInfoXML(UpdModel.Seller));
                xml = xml.Replace("$BuyerInfo", GetPartnerInfoXML(UpdModel.Buyer));

                // Totals sum each position's Amount, TaxAmount and FullAmount as doubles. For
                // example, amounts of 100.25 and 50 give a $FullUpdAmount of 150.25.
                foreach (UpdPositionDto updPosition in UpdModel.UpdPositions)
                {
                    updPositionsInfo += GetXmlUpdPosition(updPosition);
                    fullUpdAmount += updPosition.Amount;
                    fullTaxAmount += updPosition.TaxAmount;
                    fullTaxedAmount += updPosition.FullAmount;
                }

                xml = xml.Replace("$Positions", updPositionsInfo);

                xml = xml.Replace("$FullUpdAmount", fullUpdAmount.ToString().Replace(",",".")).
                    Replace("$FullUpdFullAmount", fullTaxedAmount.ToString().Replace(",", ".")).
                    Replace("$FullTaxAmount", fullTaxAmount.ToString().Replace(",", "."));
                xml = xml.Replace("$SignerPosition", UpdModel.Signer.Position).
                    Replace("$SignerInn", UpdModel.Signer.Inn).
                    Replace("$SignerSurName", UpdModel.Signer.SurName).
                    Replace("$SignerName", UpdModel.Signer.Name).
                    Replace("$SignerMiddleName", UpdModel.Signer.MiddleName).
                    Replace("$SignerOrganisationName", Utils.EncodingXMLString(UpdModel.Signer.Organisation));

                // Region Ids are padded to two digits, so 7 becomes "07" while 77 stays as it is.
                xml = xml.Replace("$SellerIndex", UpdModel.Seller.Address.Index).
                    Replace("$SellerRegionId", UpdModel.Seller.Address.OrganizationRegion.Id.ToString().PadLeft(2, '0')).
                    Replace("$SellerDistrict", UpdModel.Seller.Address.District).
                    Replace("$SellerTown", UpdModel.Seller.Address.Town).
                    Replace("$SellerStreet", UpdModel.Seller.Address.Street).
                    Replace("$SellerSettlement", UpdModel.Seller.Address.Settlement).
                    Replace("$SellerHouse", UpdModel.Seller.Address.House).
                    Replace("$SellerBuilding", UpdModel.Seller.Address.Building).
                    Replace("$SellerAppartment", UpdModel.Seller.Address.Appartment).
                    Replace("$BuyerIndex", UpdModel.Buyer.Address.Index).
                    Replace("$BuyerRegionId", UpdModel.Buyer.Address.OrganizationRegion.Id.ToString().PadLeft(2, '0')).
                    Replace("$BuyerDistrict", UpdModel.Buyer.Address.District).
                    Replace("$BuyerTown", UpdModel.Buyer.Address.Town).
                    Replace("$BuyerSettlement", UpdModel.Buyer.Address.Settlement).
                    Replace("$BuyerStreet", UpdModel.Buyer.Address.Street).
                    Replace("$BuyerHouse", UpdModel.Buyer.Address.House).
                    Replace("$BuyerBuilding", UpdModel.Buyer.Address.Building).
                    Replace("$BuyerAppartment", UpdModel.Buyer.Address.Appartment);

                // Joins DocumentName and DocumentNumber with a space; with the default empty
                // number the reason ends in a space.
                xml = xml.Replace("$Reason", UpdModel.DocumentName+ " "+UpdModel.DocumentNumber);
                // Runs after every substitution and deletes these address attributes when their
                // substituted value came out empty, so a missing district or town omits the
                // attribute instead of writing an empty one. Only the exact attribute="" text
                // matches.
                xml = xml.Replace(@"Кварт=""""", "").
                        Replace(@"Корпус=""""", "").
                        Replace(@"Дом=""""", "").
                        Replace(@"Улица=""""", "").
                        Replace(@"НаселПункт=""""", "").
                        Replace(@"Город=""""", "").
                        Replace(@"Район=""""", "");
                // Written before sending because SendXmlOutgoingDocument takes a path; the file
                // stays on disk whatever the send result is.
                File.WriteAllText(path, xml, Encoding.GetEncoding("Windows-1251")); 
                // This notice is shown before the send result is known.
                Utils.ShowInfoMessage("Упд "+UpdModel.DocumentNumber.ToString()+" сформирована", "Формирование УПД");
                NetworkingResponse response = _model.Edo.SendXmlOutgoingDocument(path);
                // An empty Body is treated as failure. The GlobalError text is converted with
                // UTF8ToWin1251 for display, and no codes or document record are updated.
                if (response.Body == "")
                {
                   
                    Utils.ShowInfoMessage("Упд " + UpdModel.DocumentNumber.ToString() + " не передана, ошибка: "+Utils.UTF8ToWin1251( response.GlobalError.Error), "Формирование УПД");
                    return;
                }

                // Every code in every position gets the success status and the Id parsed from the
                // response body, and is saved one at a time; the body is parsed again for each
                // code.
                foreach (UpdPositionDto updPosition in UpdModel.UpdPositions)
                {
                    foreach (Code code in updPosition.MarkingCodesArray)
                    {
                        code.StatusId = (int)MarkCodeStatusEnum.UpdCheckSuccess;
                        code.UpdId = JsonConvert.DeserializeObject<UpdResponse>(response.Body).Id;
                        OrdersService.UpdateMarkingCode(code, out _);
                    }
                }

                // Records the sent document with the same response Id, status 1, the UPD type and
                // this screen's category. The timestamp string has minute precision and a trailing
                // space.
                DocumentDto documentDto = new DocumentDto()
                {
                    DocumentId =JsonConvert.DeserializeObject<UpdResponse>(response.Body).Id,
                    DocumentStatus = 1,
                    CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "),
                    DocumentTypeId = (int)DocumentTypeEnum.UPD,
                    CategoryId = UpdModel.CategoryId
                    
                };
                DocumentsService.CreateDocument(documentDto, out _);
                Utils.ShowInfoMessage("Упд " + UpdModel.DocumentNumber.ToString() + " отправлена контрагенту", "Отправка УПД");

            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", ex);
            }
        }

        /// <summary>
        /// Builds the same XML as OnSendXmlDocument but skips its OrderNumber, Buyer and position
        /// checks. A null Buyer or Seller throws while the file name is being built and is only
        /// logged. Nothing is sent, and no code or document is updated.
        /// </summary>
        private void OnSaveUpd()
        {
            try
            {
                _log.Info("Информация о подписанте_" + UpdModel.Signer.Subject);
                string orderNumber = UpdModel.OrderNumber;
                string documentGuid = Guid.NewGuid().ToString().ToUpper();
                string documentDate = UpdModel.CreatedOn.ToString("yyyyMMdd");
                string documentDateDot = UpdModel.CreatedOn.ToString("dd.MM.yyyy");
                double fullUpdAmount = 0;
                double fullTaxAmount = 0;
                double fullTaxedAmount = 0;

                string templatePath = CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\updtemplate.xml";
               
                string fileName = "ON_NSCHFDOPPRMARK_" + UpdModel.Buyer.EdoId + "_" + UpdModel.Seller.EdoId + "_" + documentDate  + "_"+ documentGuid + ".xml";
                string xml = File.ReadAllText(templatePath, Encoding.GetEncoding("Windows-1251"));

                xml = xml.Replace("$BuyerId", UpdModel.Buyer.EdoId).
                    Replace("$SellerId", UpdModel.Seller.EdoId).
                    Replace("$OrderNumber", orderNumber).
                    Replace("$DocDateDot", documentDateDot).
                    Replace("$DocDate", documentDate).
                    Replace("$DocGuid", documentGuid).
                    Replace("$SellerInn", UpdModel.Seller.Inn).
                    Replace("$BuyerInn", UpdModel.Buyer.Inn).
                    Replace("$BuyerKpp", UpdModel.Buyer.Kpp).
                    Replace("$SellerKpp", UpdModel.Seller.Kpp).
                    Replace("$SellerKpp", UpdModel.Seller.Kpp).
                    Replace("$BuyerKpp", UpdModel.Buyer.Kpp).
                    Replace("$SellerName", Utils.EncodingXMLString(UpdModel.Seller.Name)).
                    Replace("$BuyerName", Utils.EncodingXMLString(UpdModel.Buyer.Name)).
                    Replace("$ScopeId", UpdModel.SelectedScope.Id.ToString()).
                    Replace("$SignerStatusId", UpdModel.SelectedSignerStatus.Id.ToString());

                string updPositionsInfo = "";

                xml = xml.Replace("$SellerInfo", GetPartnerInfoXML(UpdModel.Seller));
                xml = xml.Replace("$BuyerInfo", GetPartnerInfoXML(UpdModel.Buyer));

                foreach (UpdPositionDto updPosition in UpdModel.UpdPositions)
                {
                    updPositionsInfo += GetXmlUpdPosition(updPosition);
                    fullUpdAmount += updPosition.Amount;
                    fullTaxAmount += updPosition.TaxAmount;
                    fullTaxedAmount += updPosition.FullAmount;
                }

                xml = xml.Replace("$Positions", updPositionsInfo);
                xml = xml.Replace("$FullUpdAmount", fullUpdAmount.ToString().Replace(",", ".")).
                    Replace("$FullUpdFullAmount", fullTaxedAmount.ToString().Replace(",", ".")).
                    Replace("$FullTaxAmount", fullTaxAmount.ToString().Replace(",", "."));
                xml = xml.Replace("$SignerPosition", UpdModel.Signer.Position).
                    Replace("$SignerInn", UpdModel.Signer.Inn).
                    Replace("$SignerSurName", UpdModel.Signer.SurName).
                    Replace("$SignerName", UpdModel.Signer.Name).
                    Replace("$SignerMiddleName", UpdModel.Signer.MiddleName).
                    Replace("$SignerOrganisationName", Utils.EncodingXMLString(UpdModel.Signer.Organisation));

                xml = xml.Replace("$SellerIndex", UpdModel.Seller.Address.Index).
                    Replace("$SellerRegionId", UpdModel.Seller.Address.OrganizationRegion.Id.ToString().PadLeft(2, '0')).
                    Replace("$SellerDistrict", UpdModel.Seller.Address.District).
                    Replace("$SellerTown", UpdModel.Seller.Address.Town).
                    Replace("$SellerStreet", UpdModel.Seller.Address.Street).
                    Replace("$SellerSettlement", UpdModel.Seller.Address.Settlement).
                    Replace("$SellerHouse", UpdModel.Seller.Address.House).
                    Replace("$SellerBuilding", UpdModel.Seller.Address.Building).
                    Replace("$SellerAppartment", UpdModel.Seller.Address.Appartment).
                    Replace("$BuyerIndex", UpdModel.Buyer.Address.Index).
                    Replace("$BuyerRegionId", UpdModel.Buyer.Address.OrganizationRegion.Id.ToString().PadLeft(2, '0')).
                    Replace("$BuyerDistrict", UpdModel.Buyer.Address.District).
                    Replace("$BuyerTown", UpdModel.Buyer.Address.Town).
                    Replace("$BuyerSettlement", UpdModel.Buyer.Address.Settlement).
                    Replace("$BuyerStreet", UpdModel.Buyer.Address.Street).
                    Replace("$BuyerHouse", UpdModel.Buyer.Address.House).
                    Replace("$BuyerBuilding", UpdModel.Buyer.Address.Building).
                    Replace("$BuyerAppartment", UpdModel.Buyer.Address.Appartment);

                xml = xml.Replace("$Reason", UpdModel.DocumentName + " " + UpdModel.DocumentNumber);
                xml = xml.Replace(@"Кварт=""""", "").
                        Replace(@"Корпус=""""", "").
                        Replace(@"Дом=""""", "").
                        Replace(@"Улица=""""", "").
                        Replace(@"НаселПункт=""""", "").
                        Replace(@"Город=""""", "").
                        Replace(@"Район=""""", "");

                // The dialog offers the generated name. Cancel returns without writing; any other
                // result writes the file, Windows-1251 encoded, to the chosen path.
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Title = "Сохранить УПД";
                saveFileDialog.FileName = fileName;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                else
                {
                    File.WriteAllText(saveFileDialog.FileName, xml, Encoding.GetEncoding("Windows-1251"));
                    Utils.ShowInfoMessage("Упд "+UpdModel.DocumentNumber.ToString()+ " сформирована", "Формирование УПД");
                    Console.WriteLine("ТЕСТ СОХРАНЕНИЯ УПД ОК!");
                }
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", ex);
            }
        }

        /// <summary>
        /// Moves every available code that Except, using Code's own equality, finds missing from
        /// the chosen list. It then empties the available list, so codes counted as already chosen
        /// disappear from view. Unlike AddCodes, this does not compare MarkingCode strings.
        /// </summary>
        private void OnAddAllCodesToUpd()
        {
            try
            {
                foreach (Code code in UpdModel.AviableUpdMarkingCodes.Except<Code>(UpdModel.UpdMarkingCodes))
                {
                    UpdModel.UpdMarkingCodes.Add(code);
                }

                UpdModel.AviableUpdMarkingCodes.Clear();
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка группового добавления КМ в отчет", ex);
                Utils.ShowInfoMessage("Ошибка группового добавления КМ в отчет", "Информация");
            }
        }

        /// <summary>
        /// Moves the single selected available code unless a chosen code already has the same
        /// MarkingCode; a duplicate shows a message and stays available. Afterwards the available
        /// selection moves to the first remaining code, if any.
        /// </summary>
        private void OnAddCodeToUpd()
        {
            try
            {
                if (UpdModel.SelectedAviableUpdMarkingCode == null)
                {
                    Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                    return;
                }

                if (UpdModel.UpdMarkingCodes.Count(c => c.MarkingCode == UpdModel.SelectedAviableUpdMarkingCode.MarkingCode) == 0)
                {
                    UpdModel.UpdMarkingCodes.Add(UpdModel.SelectedAviableUpdMarkingCode);
                    UpdModel.AviableUpdMarkingCodes.Remove(UpdModel.SelectedAviableUpdMarkingCode);
                }
                else
                {
                    Utils.ShowErrorMessage(Consts.DublicateMkMessage, "Ошибка");
                }

                if (UpdModel.AviableUpdMarkingCodes.Count > 0)
                {
                    UpdModel.SelectedAviableUpdMarkingCode = UpdModel.AviableUpdMarkingCodes.FirstOrDefault<Code>();
                }
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка  добавления КМ в отчет", ex);
                Utils.ShowInfoMessage("Ошибка  добавления КМ в отчет", "Информация");
            }
        }

        /// <summary>
        /// The null check sits outside the try, so a missing selection shows its message without
        /// being logged. The code is appended to the end of the available list.
        /// </summary>
        private void OnRemoveCodeFromUpd()
        {
            if (UpdModel.SelectedUpdMarkingCode == null)
            {
                Utils.ShowErrorMessage(Consts.KmNotSelected, "Ошибка");
                return;
            }
            try
            {
                
                UpdModel.AviableUpdMarkingCodes.Add(UpdModel.SelectedUpdMarkingCode);
                UpdModel.UpdMarkingCodes.Remove(UpdModel.SelectedUpdMarkingCode);

                if (UpdModel.UpdMarkingCodes.Count > 0)
                {
                    UpdModel.SelectedUpdMarkingCode = UpdModel.UpdMarkingCodes.FirstOrDefault<Code>();
                }
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка удаления КМ из отчета", ex);
                Utils.ShowInfoMessage("Ошибка удаления КМ из отчета", "Информация");
            }
        }

        /// <summary>
        /// Appends each chosen code to the available list before clearing, so no code is lost.
        /// Clearing after the loop avoids changing the collection while it is being enumerated.
        /// </summary>
        private void OnRemoveAllCodesFromUpd()
        {
            try
            {
                foreach (Code code in UpdModel.UpdMarkingCodes)
                {
                    UpdModel.AviableUpdMarkingCodes.Add(code);
                }

                UpdModel.UpdMarkingCodes.Clear();
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка группового удаления КМ из отчета", ex);
                Utils.ShowInfoMessage("Ошибка группового удаления КМ из отчета", "Информация");
            }
        }

        /// <summary>
        /// Turns the chosen codes into a new position and then empties the chosen list. A null
        /// SelectedProduct throws, shows a message, and leaves the codes in place.
        /// </summary>
        private void OnAddUpdPosition()
        {
            try
            {
                // Sum over nullable weights skips nulls and returns 0 for an empty list, so .Value
                // does not throw there. For example, weights 500, null and 1500 give 2000.
                double weight = UpdModel.UpdMarkingCodes.Sum(x => x.Weight).Value;
                // For category 4, when the product's IsVarQuantity is "ДА" or "true", the weight
                // is divided by 1000, so 2500 becomes 2.5. Other categories keep the raw sum.
                if (UpdModel.CategoryId == 4)
                {
                    if (UpdModel.SelectedProduct.NomenclatureItem.IsVarQuantity == "ДА" || UpdModel.SelectedProduct.NomenclatureItem.IsVarQuantity == "true")
                        {
                        weight = weight / 1000;
                    }
                 } 
                    
                // Numbering uses the current count plus one, so adding to two positions gives 3.
                // Volume reports take UnitsQuantity instead of the weight, and Name joins the
                // product name and GTIN with a space.
                UpdModel.UpdPositions.Add(new UpdPositionDto()
                {
                    Position = UpdModel.UpdPositions.Count() + 1,
                    Quantity = UpdModel.IsVolumeReport == true ? UpdModel.UnitsQuantity : weight,
                    Name = UpdModel.SelectedProduct.Name + " " + UpdModel.SelectedProduct.Gtin,
                    UnitPrice = UpdModel.UnitPrice,
                    Tax = UpdModel.SelectedTax,
                    Uom = UpdModel.SelectedUom,
                    MarkingCodesArray = GetCodeListForUpdPosition()
                });
                // Safe only because GetCodeListForUpdPosition handed the position its own list.
                UpdModel.UpdMarkingCodes.Clear();
               
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка добавления товарной позиции", ex);
                Utils.ShowInfoMessage("Ошибка добавления товарной позиции", "Информация");
            }
        }

        /// <summary>
        /// Remaining positions keep their Position numbers, and the removed position's codes are
        /// not returned to the available list. A null selection makes Remove return false and
        /// changes nothing.
        /// </summary>
        private void OnRemoveUpdPosition()
        {
            try
            {
                UpdModel.UpdPositions.Remove(UpdModel.SelectedUpdPosition);

            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка группового удаления КМ из отчета", ex);
                Utils.ShowInfoMessage("Ошибка группового удаления КМ из отчета", "Информация");
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, if anything has subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Handlers
    }
}
