/*
 * Translates between the Mode enum and a bool for two-way binding, with ClientNomenclature as
 * false and Ismp as true. Both directions log any failure through log4net and then rethrow it to
 * the binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using log4net;
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.Util.Converters
{
    class WorkingModeConverter: IValueConverter
    {
        private ILog _log;
        public WorkingModeConverter()
        {
            _log = LogManager.GetLogger(GetType());
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a Mode makes this null, so .Value throws; a Mode other than
                // the two handled throws explicitly. Both cases land in the catch below.
                var receivedValue = value as Mode?;
                if (receivedValue.Value == Mode.ClientNomenclature) return false;
                if (receivedValue.Value == Mode.Ismp) return true;
                throw  new Exception("Неизвестное значение режима");
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при конвертации", e);
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only true maps to Ismp and false maps to ClientNomenclature; a value that is not
                // a bool throws on .Value.
                if ((value as bool?).Value) return Mode.Ismp;
                return Mode.ClientNomenclature;
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при конвертации", e);
                throw;
            }
        }
    }
}
