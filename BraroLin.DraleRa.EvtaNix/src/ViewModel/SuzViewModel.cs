/*
 * View model for a window that loads active orders through `_model.Suz` and lets the user request
 * marking codes for their items. OnGetOrders wraps each returned order and its buffers in Order
 * and OrderItem rows, sorts them by creation time and stores them in the Orders dependency
 * property, which enables the second command. OnGetMarkingCodes reads the counts the user typed
 * into the rows and shows a summary dialog. After confirmation it requests codes item by item,
 * saves any codes it received to a file and calls the Close delegate the host assigned.
 */
using log4net;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.View;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using static BraroLin.DraleRa.EvtaNix.Model.CommonModel;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    class SuzViewModel : DependencyObject
    {
        private ILog _log;
        private CommonModel _model;
        private Window _owner;

        public List<MarkingCode> ReceivedMarkingCodes { get; set; }

        public static readonly DependencyProperty OrdersProperty = DependencyProperty.Register(
            "Orders", typeof(ObservableCollection<Order>), typeof(SuzViewModel));

        /// <summary>
        /// Set by the hosting window; called with true only after received codes have been saved.
        /// </summary>
        public static readonly DependencyProperty CloseProperty = DependencyProperty.Register(
            "Close", typeof(Action<bool>), typeof(SuzViewModel));

        public ObservableCollection<Order> Orders
        {
            get { return (ObservableCollection<Order>)GetValue(OrdersProperty); }
            set { SetValue(OrdersProperty, value); }
        }
        public Action<bool> Close
        {
            get { return (Action<bool>)GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }

        public DelegateCommand GetOrdersCommand { get; set; }
        public DelegateCommand GetMarkingCodesCommand { get; set; }

        public SuzViewModel(CommonModel model, Window window)
        {
            _log = LogManager.GetLogger(GetType());
            _model = model;
            _owner = window;

            GetOrdersCommand = new DelegateCommand(OnGetOrders);
            // Orders stays null until the first successful load, so codes cannot be requested
            // before orders are shown.
            GetMarkingCodesCommand = new DelegateCommand(OnGetMarkingCodes, () => Orders != null);
        }

        private void OnGetOrders()
        {
            try
            {
                // A null result means failure, with the reason in error; thrown exceptions are
                // only logged and show the user nothing.
                var orders = _model.Suz.GetActiveOrders(out string error);
                if (orders == null)
                {
                    _log.Error(error);
                    Utils.ShowInfoMessage(error, "Информация");
                    return;
                }

                // Sorted ascending, so the oldest order is listed first.
                var ordersViewModel = (from o in orders select new Order(o)).OrderBy(o => o.CreatedDate);
                Orders = new ObservableCollection<Order>(ordersViewModel);
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при получении заказа из СУЗ.", e);
            }
        }

        private void OnGetMarkingCodes()
        {
            // Deferred query over Orders: it is re-run by Any, by the summary view model and by
            // the loop below, each time using the current MarkingCodesToReceive values. Orders
            // with no requested item are left out.
            var validOrders = Orders.Where(o => o.Items.Any(i => i.MarkingCodesToReceive > 0));
            // One item asking for more than it has blocks the whole request, e.g. 150 requested
            // against 100 available.
            if (validOrders.Any(o => o.Items.Any(i => i.MarkingCodesToReceive > i.AvailableMarkingCodes)))
            {
                Utils.ShowErrorMessage("Количество КМ к получению не может превышать количество доступных КМ", "Ошибка");
                return;
            }

            MarkingCodesSummoryWindow window = new MarkingCodesSummoryWindow
            {
                Owner = _owner,
                DataContext = new MarkingCodesSummoryViewModel(validOrders)
            };
            ((MarkingCodesSummoryViewModel)window.DataContext).Close = r => window.DialogResult = r;
            // A null or false DialogResult (cancelled or closed) ends here with nothing requested.
            bool? result = window.ShowDialog();
            if (!(result ?? false))
                return;

            // Replaced on every run, so it holds only the codes from this request.
            ReceivedMarkingCodes = new List<MarkingCode>();
            foreach (var o in validOrders)
            {
                foreach (var i in o.Items)
                {
                    // The try is per item, so one failing item is logged and skipped while the
                    // others are still requested; the final count includes only the successes.
                    try
                    {
                        var markingCodes = _model.Suz.GetMarkingCodes(out string error, o.OrderId, i.Gtin, i.MarkingCodesToReceive);
                        if (markingCodes == null)
                        {
                            _log.Error(error);
                            Utils.ShowInfoMessage(error, "Информация");
                            continue;
                        }

                        ReceivedMarkingCodes.AddRange(from mc in markingCodes.Codes
                                                      select new MarkingCode(mc));
                    }
                    catch (Exception e)
                    {
                        _log.Error($"Ошибка при получении КМ из СУЗ. OrderId={o.OrderId}, Gtin={i.Gtin}, запрашиваемое количество КМ={i.MarkingCodesToReceive}", e);
                    }

                }
            }

            Utils.ShowInfoMessage($"Получено {ReceivedMarkingCodes.Count} КМ", "Информация");

            // With zero codes nothing is saved and the window stays open.
            if (ReceivedMarkingCodes.Any())
            {
                _model.SaveMarkingCodesToFile(ReceivedMarkingCodes.ToArray(), LocalPaths.Instance.ReceivedMarkingCodesDirectory, Consts.ReceivedMarkingCodesDescription);
                Close(true);
            }
        }

        /// <summary>
        /// Row for one order, built from the connector's summary; its Items are what the user
        /// edits.
        /// </summary>
        public class Order
        {
            public string OrderId { get; private set; }
            public DateTime CreatedDate { get; set; }
            public OrderItem[] Items { get; private set; }
            public string OrderStatus { get; private set; }

            public Order(OrderSummaryInfo order)
            {
                OrderId = order.OrderId;

                // CreatedTimestamp is read as milliseconds since the Unix epoch in UTC and then
                // shown in local time; e.g. 60000 is one minute past the epoch.
                CreatedDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                CreatedDate = CreatedDate.AddMilliseconds(order.CreatedTimestamp);
                CreatedDate = CreatedDate.ToLocalTime();

                OrderStatus = order.OrderStatus;
                Items = (from i in order.Buffers select new OrderItem(i)).ToArray();
            }
        }

        public class OrderItem
        {
            public string Gtin { get; private set; }
            public int TotalMarkingCodes { get; private set; }
            public int PassedMarkingCodes { get; private set; }
            public int AvailableMarkingCodes { get; private set; }
            /// <summary>
            /// The only value the user sets; it starts at 0, and 0 means nothing is requested for
            /// this item.
            /// </summary>
            public int MarkingCodesToReceive { get; set; }

            public OrderItem(BufferInfo item)
            {
                Gtin = item.Gtin;
                TotalMarkingCodes = item.TotalCodes;
                PassedMarkingCodes = item.TotalPassed;
                AvailableMarkingCodes = item.AvailableCodes;
            }
        }
    }
}
