/*
 * Turns a stored Product into a view object, copying its plain fields and reading flags out of the
 * JSON held in ProductInfo. FromModel parses ProductInfo as CrptNomenclatureBase to get IsSet, and
 * for some categories also as a category-specific model. FromModelList applies FromModel to each
 * item of a list. Any failure inside FromModel gives null rather than an exception.
 */
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using System;
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class ProductDto
    {
        public string Gtin { get; set; }
        public string TradeGtin { get; set; }
        public string Name { get; set; }
        public string ProductInfo { get; set; }
        public bool IsVetis { get; set; }
        public bool IsSet { get; set; }
        public bool IsWater { get; set; }
        public int Multiplier { get; set; }
        
        public string ProductKmtResult { get; set; }
        public ProductDto()
        {
        }
        /// <summary>
        /// Gives text such as "123: Milk" for Gtin "123" and Name "Milk". The setter discards
        /// assigned values.
        /// </summary>
        public string DisplayName
        { 
            get 
            { 
                return Gtin + ": " + Name; 
            } 
            set { }
        }
        /// <summary>
        /// Parses ProductInfo again on every read and caches nothing, so it can throw whenever
        /// ProductInfo is not valid JSON.
        /// </summary>
        public virtual CrptNomenclatureBase NomenclatureItem
        {
            get { return JsonConvert.DeserializeObject<CrptNomenclatureBase>(ProductInfo); }           
        }
        public static ProductDto FromModel(Product product)
        {
            if (product == null)
                return null;
            // Anything that throws in this block, such as missing or malformed ProductInfo JSON,
            // makes the method return null. A product whose JSON cannot be read therefore yields
            // no dto at all.
            try
            {
                ProductDto newProduct = new ProductDto();
                newProduct.Gtin = product.Gtin;
                newProduct.Name = product.Name;
                newProduct.ProductInfo = product.ProductInfo;
                newProduct.TradeGtin = product.TradeGtin;
                newProduct.Multiplier = product.Multiplier;
                newProduct.ProductKmtResult = product.ProductKmtResult;
                
                CrptNomenclatureBase nomenclatureItem = JsonConvert.DeserializeObject<CrptNomenclatureBase>(product.ProductInfo);
                newProduct.IsSet = nomenclatureItem.IsSet;
               
                // IsVetis is true only when the category's field holds exactly "ДА". Other
                // categories and other values leave it false.
                if (product.ProductCategoryId == 4) //Продукция вет
                    newProduct.IsVetis = (JsonConvert.DeserializeObject<CrptNomenclatureMilk>(product.ProductInfo).IsVetis == "ДА") ? true : false;
                if (product.ProductCategoryId == 9) //Био
                    newProduct.IsVetis = (JsonConvert.DeserializeObject<CrptNomenclatureBio>(product.ProductInfo).RawMaterialVetControl == "ДА") ? true : false;
                if (product.ProductCategoryId == 5) //Вода
                    newProduct.IsWater = true;
                return newProduct;
            }
            catch (Exception ex)
            {               
                return null;
            }
        }
        /// <summary>
        /// Null results from FromModel are added as they are. The output has one item per input
        /// product, in the same order, with null where conversion failed.
        /// </summary>
        public static List<ProductDto> FromModelList(List<Product> productList)
        {           
            List<ProductDto> productDtoList = new List<ProductDto>();
            foreach (var product in productList)
            {
                productDtoList.Add(ProductDto.FromModel(product));
            }
            return productDtoList;
        }
    }
}
