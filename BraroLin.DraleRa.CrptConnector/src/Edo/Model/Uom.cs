/*
 * Describes a unit of measure by numeric Id, full name and short name. GetUoms builds a fresh
 * two-entry list on each call, pieces under 796 and kilograms under 166, so changes to it are not
 * kept.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class Uom
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }

        public static List<Uom> GetUoms() {
            return new List<Uom>()
            {
                new Uom()
                {
                    Id = 796,
                    Name = "штуки",
                    ShortName = "Шт"
                },
                new Uom()
                {
                    Id = 166,
                    Name = "килограммы",
                    ShortName = "Кг"
                }
            };
        }
    }
}
