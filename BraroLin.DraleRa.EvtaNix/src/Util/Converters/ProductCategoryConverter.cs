/*
 * Parses a value's text as a ProductCategory member and returns that member's Description(); text
 * that does not parse is logged as a warning and yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using log4net;
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.Util.Converters
{
    class ProductCategoryConverter :  IValueConverter
    {
        private ILog _log;
        public ProductCategoryConverter()
        {
            _log = LogManager.GetLogger(GetType());
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This TryParse overload is case-sensitive and also accepts numeric text, so "5"
            // yields a category even if no member has that value.
            if (Enum.TryParse(value.ToString(), out ProductCategory category)) return category.Description();
            _log.Warn($"Не удалось преобразовать значение {value} к типу {nameof(ProductCategory)}");
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
