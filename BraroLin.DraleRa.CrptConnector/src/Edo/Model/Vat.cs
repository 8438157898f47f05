/*
 * Describes a VAT rate by display name and integer percentage, which UpdItem divides by 100.
 * GetVats returns a new list of four rates on every call: 0, 10, 18 and 20.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class Vat
    {
        public string Name { get; set; }
        public int Value { get; set; }

        public static List<Vat> GetVats() {
            return new List<Vat>()
            {
                new Vat()
                {
                    Name  = "Без НДС",
                    Value = 0
                },
                new Vat()
                {
                    Name = "10%",
                    Value = 10
                },
                new Vat()
                {
                    Name  = "18%",
                    Value = 18
                },
                new Vat()
                {
                    Name  = "20%",
                    Value = 20
                }
            };
        }
    }
}
