/*
 * Holds a sequence of marking codes for a view to bind to. The constructor stores the given
 * sequence unchanged, with no filtering, copying or enumeration, so a lazy sequence is evaluated
 * by whoever reads MarkingCodes.
 */
using System.Collections.Generic;
using System.Windows;
using BraroLin.DraleRa.EvtaNix.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    class MarkingCodesViewModel : DependencyObject
    {
        public static readonly DependencyProperty MarkingCodesProperty =
            DependencyProperty.Register("MarkingCodes", typeof(IEnumerable<MarkingCode>), typeof(MarkingCodesViewModel), new PropertyMetadata());

        public IEnumerable<MarkingCode> MarkingCodes
        {
            get
            {
                return (IEnumerable<MarkingCode>)GetValue(MarkingCodesProperty);
            }
            set
            {
                SetValue(MarkingCodesProperty, value);
            }
        }

        public MarkingCodesViewModel(IEnumerable<MarkingCode> markingCodes)
        {
            MarkingCodes = markingCodes;
        }
    }
}
