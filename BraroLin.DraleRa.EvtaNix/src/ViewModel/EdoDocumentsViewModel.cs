/*
 * Backs a WPF view of electronic document exchange. It lists incoming and outgoing documents from
 * the model's Edo service, saves the XML of the selected incoming document to disk, and sends an
 * outgoing document filled in from a template. The constructor wires each of the three commands to
 * one handler. Every handler catches all exceptions and only logs them, so failures never reach
 * the view. The list and the current selection are dependency properties the view binds to, and
 * the receive handler relies on the view having set SelectedEdoDocument first.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using log4net;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.View;
using BraroLin.DraleRa.CrptConnector.Edo.Model;
using System.Xml.Linq;
using System.Text;


namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    internal class EdoDocumentsViewModel : DependencyObject, INotifyPropertyChanged
    {
        private readonly CommonModel _model;
        private readonly ILog _log;

        public EdoDocumentsViewModel(CommonModel model)
        {
            _model = model;
            _log = LogManager.GetLogger(this.GetType());
            // Created here because the registered property has no default value; the update
            // handler clears and refills this same instance rather than replacing it.
            EdoDocuments = new ObservableCollection<EdoCrptDocumentDto>();
            UpdateDocumentsCommand = new DelegateCommand(OnUpdateDocuments);
            RecieveXmlDocumentCommand = new DelegateCommand(OnRecieveDocument);
            SendXmlDocumentCommand = new DelegateCommand(OnSendXmlDocument);
        }

        #region Views

        public ObservableCollection<EdoCrptDocumentDto> EdoDocuments
        {
            get => (ObservableCollection<EdoCrptDocumentDto>)GetValue(EdoDocumentsProperty);
            set => SetValue(EdoDocumentsProperty, value);
        }

        public EdoCrptDocumentDto SelectedEdoDocument
        {
            get => (EdoCrptDocumentDto)GetValue(SelectedEdoDocumentProperty);
            set => SetValue(SelectedEdoDocumentProperty, value);
        }

        #endregion

        #region Notify Prop

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void OnUpdateDocuments()
        {
            try
            {
                // The list is cleared before either service call, so if a call throws, the view is
                // left with an empty or partly refilled list. Incoming documents are always added
                // ahead of outgoing ones.
                EdoDocuments.Clear();
                foreach (var doc in _model.Edo.GetIncomingDocuments().Items)
                {
                    EdoDocuments.Add(EdoCrptDocumentDto.fromModel(doc));
                }
                foreach (var doc in _model.Edo.GetOutgoingDocuments().Items)
                {
                    EdoDocuments.Add(EdoCrptDocumentDto.fromModel(doc));
                }


                System.Console.WriteLine("ТЕСТ ОТПРАВКИ УПД ОК!");

            }
            catch (System.Exception e)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", e);
                
            }
        }

        private void OnRecieveDocument()
        {
            try
            {
                // With nothing selected, SelectedEdoDocument is null and the Id access throws; the
                // catch below logs it.
                var body = _model.Edo.GetXmlIncomingDocumentByDocId(SelectedEdoDocument.Id).Body;
                // The stream helper re-encodes the string as UTF-8, so a declaration naming
                // windows-1251 is removed before parsing. It is matched only exactly as written,
                // with a single line feed after it.
                using (var stream = GenerateStreamFromString(body.Replace("<?xml version=\"1.0\" encoding=\"windows-1251\"?>\n", "")))
                {
                    var rootNode = XElement.Load(stream);
                    
                    // The file name comes from the root element's first attribute; a root without
                    // attributes makes FirstAttribute null and throws.
                    var outputFileName = rootNode.FirstAttribute.Value + ".xml";
                    // Rejects names carrying a directory part: for an attribute value of sub\doc,
                    // GetFileName returns doc.xml, which differs from sub\doc.xml.
                    if (Path.GetFileName(outputFileName) != outputFileName)
                    {
                        throw new InvalidDataException("Недопустимое имя файла документа: " + outputFileName);
                    }

                    // The relative name resolves against the current working directory, and false
                    // means an existing file is overwritten. The original body, declaration
                    // included, is written in Windows-1251.
                    using (StreamWriter outputFile = new StreamWriter(outputFileName, false, Encoding.GetEncoding("Windows-1251")))
                    {
                       outputFile.Write(body);
                    }
                   
                    foreach (var element in rootNode.Elements())
                    {
                        System.Console.WriteLine(element.Name + ": " + element.Value);
                    }
                }
                System.Console.WriteLine("ТЕСТ ОТПРАВКИ УПД ОК!");

            }
            catch (System.Exception e)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", e);

            }
        }

        private void OnSendXmlDocument()
        {
            try
            {
                string sender = "2LT-600000934";
                string reciever = "2LT-600015149";
                string orderNum = "47";
                string docGuid = System.Guid.NewGuid().ToString().ToUpper();
                string xmlDate = System.DateTime.Now.ToString("yyyyMMdd");
                string xmlDateDot = System.DateTime.Now.ToString("dd.MM.yyyy");

                string filePathToLoad = CommonModel.LocalPaths.Instance.EdoTemplatesDirectory + "\\updtemplate.xml";
                // The name joins receiver, sender, compact date and upper-case GUID, so each send
                // writes a new file that the service then receives by path.
                string filePathToSave = CommonModel.LocalPaths.Instance.EdoDocumentsDirectory + "\\ON_NSCHFDOPPRMARK_" + reciever + "_" + sender + "_" + xmlDate + "_" + docGuid + ".xml";

                string xml = System.IO.File.ReadAllText(filePathToLoad, Encoding.GetEncoding("Windows-1251"));
                // $DocDateDot must be replaced before $DocDate because $DocDate is its prefix; the
                // reverse order would turn $DocDateDot into the compact date followed by Dot.
                xml = xml.Replace("$BuyerId", reciever)
                    .Replace("$SellerId", sender)
                    .Replace("$OrderNumber", orderNum)
                    .Replace("$DocDateDot", xmlDateDot)
                    .Replace("$DocDate", xmlDate)
                    .Replace("$DocGuid", docGuid);

                System.IO.File.WriteAllText(filePathToSave, xml, Encoding.GetEncoding("Windows-1251"));
                
                _model.Edo.SendXmlOutgoingDocument(filePathToSave);

                System.Console.WriteLine("ТЕСТ ОТПРАВКИ УПД ОК!");

            }
            catch (System.Exception e)
            {
                _log.Error("<<<Ошибка  отправки документа ЭДО-лайт", e);

            }
        }

        public static Stream GenerateStreamFromString(string s)
        {
            // The writer is flushed but not disposed, since disposing it would also close the
            // stream. The position is reset so a reader starts at the first byte, and the caller
            // owns and disposes the returned stream.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static readonly DependencyProperty EdoDocumentsProperty =
            DependencyProperty.Register("EdoDocuments",
                typeof(ObservableCollection<EdoCrptDocumentDto>), typeof(EdoDocumentsViewModel));

        public static readonly DependencyProperty SelectedEdoDocumentProperty =
            DependencyProperty.Register("SelectedEdoDocument",
                typeof(EdoCrptDocumentDto), typeof(EdoDocumentsViewModel));

        public DelegateCommand UpdateDocumentsCommand { get; set; }

        public DelegateCommand RecieveXmlDocumentCommand { get; set; }

        public DelegateCommand SendXmlDocumentCommand { get; set; }

    }
}
