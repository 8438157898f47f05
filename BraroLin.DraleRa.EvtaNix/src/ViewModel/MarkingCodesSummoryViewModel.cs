/*
 * Builds the confirmation data shown before marking codes are requested, with one row per order
 * item that still has codes to receive. The constructor flattens the orders once, and YesCommand
 * and NoCommand then report the user's answer through Close, which must be set before either
 * command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    class MarkingCodesSummoryViewModel : DependencyObject
    {
        /// <summary>
        /// Typed as List&lt;object&gt; because the rows are of an anonymous type created in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty OrderDetailProperty =
            DependencyProperty.Register("OrderDetail", typeof(List<object>), typeof(MarkingCodesSummoryViewModel), new PropertyMetadata());

        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(MarkingCodesSummoryViewModel), new PropertyMetadata());

        public List<object> OrderDetail
        {
            get
            {
                return (List<object>)GetValue(OrderDetailProperty);
            }
            set
            {
                SetValue(OrderDetailProperty, value);
            }
        }

        public DelegateCommand YesCommand { get; set; }
        public DelegateCommand NoCommand { get; set; }

        public Action<bool> Close
        {
            get
            {
                return (Action<bool>)GetValue(CloseProperty);
            }
            set
            {
                SetValue(CloseProperty, value);
            }
        }

        public MarkingCodesSummoryViewModel(IEnumerable<SuzViewModel.Order> orders)
        {
            // Each item is paired with its order's date and id, and items needing no codes are
            // dropped: an order with items needing 5 and 0 codes yields one row with count 5, and
            // if no item needs codes the list is empty.
            OrderDetail = new List<object>(orders
                .SelectMany(o => o.Items, (order, item) => new
                {
                    DateCreate = order.CreatedDate,
                    OrderId = order.OrderId,
                    GTIN = item.Gtin,
                    MarkingCodeCount = item.MarkingCodesToReceive
                })
                .Where(line => line.MarkingCodeCount > 0));

            YesCommand = new DelegateCommand(OnYes);
            NoCommand = new DelegateCommand(OnNo);
        }

        private void OnYes()
        {
            // True signals confirmation; NoCommand passes false.
            Close(true);
        }

        private void OnNo()
        {
            Close(false);
        }
    }
}
