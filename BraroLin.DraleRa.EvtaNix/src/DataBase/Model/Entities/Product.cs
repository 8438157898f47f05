/*
 * Maps a Products row keyed by Gtin and exposes two stored JSON strings as objects. ProductInfo is
 * deserialized into CrptNomenclatureBase to serve Structure and Country. ProductKmtResult is
 * deserialized into ProductResult to look up one attribute by id. Nothing is cached, so each
 * property read or method call parses the JSON again.
 */
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Products")]
    public class Product
    {
        [Key]
        public string Gtin { get; set; }
        public string Name { get; set; }
        public string Level { get; set; }
        public string TradeGtin { get; set; }
        public int Multiplier { get; set; }
        public string ProductInfo { get; set; }
        public string ProductKmtResult { get; set; }
        public int ProductCategoryId { get; set; }
        [NotMapped]
        public virtual ProductCategory ProductCategory { get; set; }
        [NotMapped]
        public virtual CrptNomenclatureBase NomenclatureItem
        {
            get
            {
                // Deserialization runs on every access, so Structure and Country each trigger
                // their own parse of ProductInfo.
                return JsonConvert.DeserializeObject<CrptNomenclatureBase>(ProductInfo);
            }
        }
        [NotMapped]
        public virtual string Structure
        {
            get => NomenclatureItem.Structure;
        }
        [NotMapped]
        public virtual string Country
        {
            get => NomenclatureItem.Country;
        }

        /// <summary>
        /// Returns "" when ProductKmtResult is null. Otherwise it returns the Value of the first
        /// GoodAttrs entry whose Id string equals attributeId as text (13 matches "13"), or null
        /// when no entry matches.
        /// </summary>
        public string GetAttributeValueByAttributeId(int attributeId)
        {
            string res = "";
            if (ProductKmtResult != null)
            {
                res = JsonConvert.DeserializeObject<ProductResult>(ProductKmtResult).GoodAttrs
                    .Where(a => a.Id == (attributeId).ToString()).Select(v => v.Value).FirstOrDefault();
            }
            return res;
        }
    }
}
