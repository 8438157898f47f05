/*
 * Builds the list of captioned text lines shown for a product's properties. It picks a builder by
 * the product's numeric category id. GetPropertyDtoListByProduct is the entry point. Each builder
 * returns a fresh list whose Value strings embed attribute values read through
 * product.GetAttributeValueByAttributeId with fixed numeric ids, wrapped in Russian label text.
 * Only the milk and water builders add entries; the shoes, clothes and tires builders return empty
 * lists, and nothing is cached between calls.
 */
using System.Collections.Generic;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// One display line. Name is the caption and Value the full text to show. Every builder here
    /// sets IsEnabled to true. Id is unique within one list but not contiguous, since the water
    /// list uses 1, 2, 4, 5 and 6.
    /// </summary>
    public class ProductPropertyDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Has two kinds of result a caller must handle. A category id outside 1 to 5 gives an
        /// empty list. Any exception gives null, for example a null product throwing
        /// NullReferenceException at ProductCategoryId, or a throwing attribute lookup inside a
        /// builder.
        /// </summary>
        public static List<ProductPropertyDto> GetPropertyDtoListByProduct(Product product)
        {
            try
            {
                // This empty list is what an unmatched category id returns, because no case
                // replaces it.
                List<ProductPropertyDto> dtos = new List<ProductPropertyDto>();
                switch (product.ProductCategoryId)
                {
                    case 1: // Обувь
                        dtos = GetShoesProductPropertiesDto(product);
                        break;
                    case 2: // Текстиль
                        dtos = GetClothesProductPropertiesDto(product);
                        break;
                    case 3: // Шины
                        dtos = GetTiresProductPropertiesDto(product);
                        break;
                    case 4: // Молочная продукция
                        dtos = GetMilkProductPropertiesDto(product);
                        break;
                    case 5: // Вода
                        dtos = GetWaterProductPropertiesDto(product);
                        break;
                }
                return dtos;
            }
            catch { return null; }
        }

        /// <summary>
        /// Never reads product and returns a new empty list on every call. The clothes and tires
        /// builders below do the same.
        /// </summary>
        public static List<ProductPropertyDto> GetShoesProductPropertiesDto(Product product)
        {
            var properties = new List<ProductPropertyDto>();
            return properties;
        }

        public static List<ProductPropertyDto> GetClothesProductPropertiesDto(Product product)
        {
            var properties = new List<ProductPropertyDto>();
            return properties;
        }

        public static List<ProductPropertyDto> GetTiresProductPropertiesDto(Product product)
        {
            var properties = new List<ProductPropertyDto>();
            return properties;
        }

        /// <summary>
        /// Produces six entries with Ids 1 to 6. Each lookup result is inserted as-is into an
        /// interpolated string, so a lookup that returns null or empty leaves only the label text
        /// with a gap, e.g. "Срок годности:  дней".
        /// </summary>
        public static List<ProductPropertyDto> GetMilkProductPropertiesDto(Product product)
        {
            var properties = new List<ProductPropertyDto>();
            properties.Add(new ProductPropertyDto
            {
                Id = 1,
                Name = "Состав",
                IsEnabled = true,
                Value = $"Состав: {product.GetAttributeValueByAttributeId(2483)}"
            });
            properties.Add(new ProductPropertyDto
            {
                Id = 2,
                Name = "Тип упаковки",
                IsEnabled = true,
                Value = $"Тип упаковки: {product.GetAttributeValueByAttributeId(2713)}"
            });
            // Four lookups are joined into one Value. The "гр" units and the closing "ккал." are
            // literal text, so each attribute value appears directly before its unit.
            properties.Add(new ProductPropertyDto
            {
                Id = 3,
                Name = "Пищевая и энергетическая ценность",
                IsEnabled = true,
                Value = $"Пищевая и энергетическая ценность (на 100гр): Белки:{product.GetAttributeValueByAttributeId(5)}" +
                        $"гр, Жиры:{product.GetAttributeValueByAttributeId(1)}" +
                        $"гр, Углеводы:{product.GetAttributeValueByAttributeId(6)}" +
                        $"гр. Каллорийность:{product.GetAttributeValueByAttributeId(34)} ккал."
            });
            properties.Add(new ProductPropertyDto
            {
                Id = 4,
                Name = "Срок годности",
                IsEnabled = true,
                Value = $"Срок годности: {product.GetAttributeValueByAttributeId(71)} дней"
            });
            // Two lookups form the lower and upper ends of the temperature range inside the
            // sentence.
            properties.Add(new ProductPropertyDto
            {
                Id = 5,
                Name = "Условия хранения",
                IsEnabled = true,
                Value = $"Хранить при температуре от {product.GetAttributeValueByAttributeId(790)}С до {product.GetAttributeValueByAttributeId(820)}C"
            });
            // Value here is only the attribute text, with no "ГОСТ:" prefix, whereas the water
            // builder's entry 6 has one.
            properties.Add(new ProductPropertyDto
            {
                Id = 6,
                Name = "ГОСТ",
                IsEnabled = true,
                Value = $"{product.GetAttributeValueByAttributeId(4404)}"
            });

            return properties;
        }

        /// <summary>
        /// Holds the same entries as the milk builder except the nutrition line, so there are five
        /// entries and the Ids jump from 2 to 4.
        /// </summary>
        public static List<ProductPropertyDto> GetWaterProductPropertiesDto(Product product)
        {
            var properties = new List<ProductPropertyDto>
            {
                new ProductPropertyDto
                {
                    Id = 1,
                    Name = "Состав",
                    IsEnabled = true,
                    Value = $"Состав: {product.GetAttributeValueByAttributeId(2483)}"
                },

                new ProductPropertyDto
                {
                    Id = 2,
                    Name = "Тип упаковки",
                    IsEnabled = true,
                    Value = $"Тип упаковки: {product.GetAttributeValueByAttributeId(2713)}"
                },

                new ProductPropertyDto
                {
                    Id = 4,
                    Name = "Срок годности",
                    IsEnabled = true,
                    Value = $"Срок годности: {product.GetAttributeValueByAttributeId(71)} дней"
                },
                new ProductPropertyDto
                {
                    Id = 5,
                    Name = "Условия хранения",
                    IsEnabled = true,
                    Value = $"Хранить при температуре от {product.GetAttributeValueByAttributeId(790)}" +
                            $"С до {product.GetAttributeValueByAttributeId(820)}C"
                },
                new ProductPropertyDto
                {
                    Id = 6,
                    Name = "ГОСТ",
                    IsEnabled = true,
                    Value = $"ГОСТ: {product.GetAttributeValueByAttributeId(4404)}"
                }

            };

            return properties;
        }
    }
}
