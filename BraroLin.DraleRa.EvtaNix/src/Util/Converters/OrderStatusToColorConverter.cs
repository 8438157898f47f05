/*
 * Maps an order status to a background color name by comparing the value's text with fixed status
 * strings; the conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BraroLin.DraleRa.EvtaNix.Util.Converters
{
    internal class OrderStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
           
            // Comparisons are ordinal and case-sensitive, so "READY" gives "LightGreen" but
            // "ready" falls through to "White".
            if (value.ToString().Equals("CREATED"))
            {
                // CREATED, PENDING and APPROVED share yellow, while DECLINED, CLOSED and EXPIRED
                // share light pink.
                return "Yellow";
            }
            if (value.ToString() == "PENDING")
            {
                return "Yellow";
            }
            if (value.ToString() == "APPROVED")
            {
                return "Yellow";
            }
            if (value.ToString() == "DECLINED")
            {
                return "LightPink";
            }
            if (value.ToString() == "CLOSED")
            {
                return "LightPink";
            }
            if (value.ToString().Equals("READY"))
            {
                return "LightGreen";
            }
            if (value.ToString() == "EXPIRED")
            {
                return "LightPink";
            }

            // Any status not listed above ends here, including an empty string.
            return "White";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
