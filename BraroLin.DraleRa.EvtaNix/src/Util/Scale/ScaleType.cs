/*
 * Lists the device types offered for selection; each entry pairs a type id and name with a device
 * category, either scales or a sensor.
 */
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.Util.Scale
{
    /// <summary>
    /// Малый класс реализации типов весов и сканнеров.
    /// </summary>
    public class ScaleType
    {
        public string ScaleTypeName { get; set; }
        public int ScaleTypeId { get; set; }
        public int ScaleDeviceTypeId { get; set; }
        public string ScaleDeviceTypeName { get; set; }
        public static ObservableCollection<ScaleType> getScaleTypes()
        {
            // A new collection is built on each call; ids 1, 3 and 4 equal the CasScale mode
            // numbers whose handlers read these same devices, while scanner modes 2 and 5 have no
            // entry here.
            return new ObservableCollection<ScaleType>
            {
                new ScaleType() { ScaleTypeId = 1 ,  ScaleTypeName = "Весы CAS", ScaleDeviceTypeId = 1, ScaleDeviceTypeName = "Весы"},
                new ScaleType() { ScaleTypeId = 3 ,  ScaleTypeName = "Весы Масса-К", ScaleDeviceTypeId = 1, ScaleDeviceTypeName = "Весы"},
                new ScaleType() { ScaleTypeId = 4 ,  ScaleTypeName = "Аппликатор", ScaleDeviceTypeId = 2, ScaleDeviceTypeName = "Датчик"},
            };
        }
    }
}
