/*
 * Defines the items and positions of an UPD document. UpdParameterDto pairs a display Name with a
 * RequestName string and a numeric Id. Its static factories build fixed lists of units of measure,
 * tax rates, signer scopes and signer statuses. UpdPositionDto holds one document line. It links
 * to those parameter objects and derives money totals from quantity, price and the chosen tax.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class UpdParameterDto
    {

        public string Name { get; set; }
        public string RequestName { get; set; }

        public int Id { get; set; }

        public UpdParameterDto(string name, string requestName, int id)
        {
            Name = name;
            RequestName = requestName;
            Id = id;
        }


        /// <summary>
        /// Each call builds a new collection, so a caller that edits or rebinds its list does not
        /// affect another caller's list.
        /// </summary>
        public static ObservableCollection<UpdParameterDto> GetUomTypes() {
            return new ObservableCollection<UpdParameterDto>() { 
                new UpdParameterDto("шт", "units", 796),
                new UpdParameterDto("Кг", "Kg", 166),
            };
        }


        /// <summary>
        /// The Id is the rate as a whole percent, and UpdPositionDto.TaxAmount multiplies by it
        /// directly. RequestName is that same number as a string.
        /// </summary>
        public static ObservableCollection<UpdParameterDto> GetTaxes()
        {
            return new ObservableCollection<UpdParameterDto>() {
                new UpdParameterDto("0%", "0", 0),
                new UpdParameterDto("10%", "10", 10),
                new UpdParameterDto("18%", "18", 18),
                new UpdParameterDto("20%", "20", 20),
            };
        }


        /// <summary>
        /// Name and RequestName are the same text for every entry, and the Ids run from 0 to 6.
        /// </summary>
        public static ObservableCollection<UpdParameterDto> GetScopes()
        {
            return new ObservableCollection<UpdParameterDto>()
            {
                new UpdParameterDto("лицо отвественное за подписание счет-фактур", "лицо отвественное за подписание счет-фактур", 0),
                new UpdParameterDto("лицо, совершившее сделку, операцию", "лицо, совершившее сделку, операцию", 1),
                new UpdParameterDto("лицо, совершившее сделку, операцию и ответственное за ее оформление", "лицо, совершившее сделку, операцию и ответственное за ее оформление",2),
                new UpdParameterDto("лицо, ответственное за оформление свершившегося события", "лицо, ответственное за оформление свершившегося события", 3),
                new UpdParameterDto("лицо, совершившее сделку, операцию и ответственно еза подписание счетов-фактур", "лицо, совершившее сделку, операцию и ответственно еза подписание счетов-фактур",4),
                new UpdParameterDto("лицо, совершившее сделку, операцию и ответственное за ее оформление и за подписание счетов-фактур", "лицо, совершившее сделку, операцию и ответственное за ее оформление и за подписание счетов-фактур",5),
                new UpdParameterDto("лицо, ответственное за оформление свершившегося события и за подписание счетов-фактур", "лицо, ответственное за оформление свершившегося события и за подписание счетов-фактур",6),
            };
        }


        /// <summary>
        /// The Ids here are 1, 2 and 4, with no 3. Look items up by Id, not by their place in the
        /// list.
        /// </summary>
        public static ObservableCollection<UpdParameterDto> GetSignerStatuses() {
            return new ObservableCollection<UpdParameterDto>()
            {
                new UpdParameterDto("работник организации продавца товаров (работ, услуг,имущественных прав)", "работник организации продавца товаров (работ, услуг,имущественных прав)", 1),
                new UpdParameterDto("работник организации - составителя файла обмена информации продавца, если составитель файла обмена не является продавцом", "работник организации - составителя файла обмена информации продавца, если составитель файла обмена не является продавцом", 2),
                new UpdParameterDto("уполномоченное физическое лицо (в том числе индивидуальный предприниматель)", "уполномоченное физическое лицо (в том числе индивидуальный предприниматель)", 4),
            };
        }
    }



    public class UpdPositionDto
    {

        public int Position { get; set; }
        public string Name { get; set; }
        public UpdParameterDto Uom { get; set; }

        public double Quantity { get; set; }

        public double UnitPrice { get; set; }
        /// <summary>
        /// The value is always recomputed from UnitPrice and Quantity, and anything assigned to it
        /// is discarded. For example, 3 × 10.5 gives 31.5.
        /// </summary>
        public double Amount { get { return Math.Round(UnitPrice * Quantity, 2); } set { } }
        public UpdParameterDto Tax { get; set; }
        /// <summary>
        /// Throws if Tax is null. The inner round works to whole units of tax × money before
        /// dividing by 100. With Tax 18, quantity 1 and price 0.99, 17.82 rounds to 18, so the
        /// result is 0.18. With Tax 20, quantity 3 and price 10.5, the result is 630 / 100 = 6.3.
        /// </summary>
        public double TaxAmount { get { return Math.Round(Math.Round(Tax.Id * Quantity * UnitPrice) / 100,2); } set { } }
        /// <summary>
        /// This is the sum of the two rounded parts, so it inherits the null-Tax failure.
        /// Continuing the example above, 31.5 + 6.3 gives 37.8.
        /// </summary>
        public double FullAmount { get { return Amount + TaxAmount;  } set {  } }
        public List<Code> MarkingCodesArray{ get; set; }


    }
}
