/*
 * Gathers the marking codes of every order in one product category into an observable collection
 * for editing, and writes the whole collection back through OrdersService when the save command
 * runs. All loading happens in the constructor. An exception there stops the load, is logged and
 * shown, and leaves whatever codes were added before it.
 */
using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Коды заказов категории; статус кода правится в таблице и сохраняется в базе.
    /// </summary>
    internal class EditCodesViewModel : DependencyObject
    {
        private ILog _log;

        /// <summary>
        /// Registered as a dependency property, so WPF bindings see a newly assigned collection;
        /// items added to it are reported by the ObservableCollection itself.
        /// </summary>
        public static readonly DependencyProperty CodesProperty =
            DependencyProperty.Register("Codes", typeof(ObservableCollection<Code>), typeof(EditCodesViewModel), new PropertyMetadata(null));

        public ObservableCollection<Code> Codes
        {
            get => (ObservableCollection<Code>)GetValue(CodesProperty);
            set => SetValue(CodesProperty, value);
        }

        public DelegateCommand SaveCodesCommand { get; set; }

        public EditCodesViewModel(CommonModel model, int categoryId)
        {
            _log = LogManager.GetLogger(GetType());
            Codes = new ObservableCollection<Code>();
            SaveCodesCommand = new DelegateCommand(OnSaveCodes);

            try
            {
                string error;
                foreach (var order in OrdersService.GetOrdersByProductCategory(categoryId, out error))
                {
                    // Each order's OrderId is passed as the report id, with report type 0.
                    foreach (var code in OrdersService.GetMarkingCodesByReportAndReportType(order.OrderId, 0, out error))
                    {
                        Codes.Add(code);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при загрузке КМ заказов категории " + categoryId, ex);
                Utils.ShowErrorMessage("Ошибка при загрузке КМ", "Ошибка");
            }
        }

        private void OnSaveCodes()
        {
            // Sends every loaded code, changed or not, as a list copied from the collection at
            // this moment.
            if (OrdersService.UpdateMarkingCodes(Codes.ToList(), out string error))
            {
                Utils.ShowInfoMessage("Статусы КМ сохранены", "Информация");
            }
            else
            {
                _log.Error(error);
                Utils.ShowErrorMessage(error, "Ошибка");
            }
        }
    }
}
