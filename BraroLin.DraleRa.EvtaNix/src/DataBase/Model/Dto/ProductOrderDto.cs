/*
 * Builds a view of a ProductOrder, copying its counters and status and taking the product name
 * from ProductsService by Gtin. FromModelList maps each order through FromModel.
 */
using System.Collections.Generic;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    class ProductOrderDto
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string Gtin { get; set; }
        public int TotalPassed { get; set; }
        public int TotalCodes { get; set; }
        public int AvailabeCodes { get; set; }
        public string OrderId { get; set; }
        public string CisType { get; set; }
        public string StatusName { get; set; }
        
        /// <summary>
        /// Gives "Gtin: Name", for example "123: Milk". Assigned values are discarded.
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
        /// Any exception is swallowed and gives null. This includes a throwing lookup and a lookup
        /// that returns no product, which makes reading Name fail.
        /// </summary>
        public static ProductOrderDto FromModel(ProductOrder productOrder)
        {
            try
            {
                string dummy;

                return new ProductOrderDto()
                {
                    Gtin = productOrder.Gtin,
                    TotalCodes = productOrder.TotalCodes,
                    TotalPassed = productOrder.TotalPassed,
                    AvailabeCodes = productOrder.AvailabeCodes,
                    OrderId = productOrder.OrderId,                    
                    Name = ProductsService.GetProductByGtin(productOrder.Gtin, out dummy).Name,
                    CisType = productOrder.CisType,
                    StatusName = productOrder.StatusName
                };
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Keeps one entry per order, in input order, with null wherever FromModel failed.
        /// </summary>
        public static List<ProductOrderDto> FromModelList(List<ProductOrder> productList)
        {
            List<ProductOrderDto> productDtoList = new List<ProductOrderDto>();
            foreach (var product in productList)
            {
                productDtoList.Add(ProductOrderDto.FromModel(product));
            }
            return productDtoList;
        }
    }
}
