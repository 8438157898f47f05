/*
 * Stores product nomenclature in the Products table and reads it back. Each row keeps Gtin, Name,
 * category id, Level and Multiplier in columns, and the whole category-specific nomenclature
 * object as camelCase JSON in ProductInfo. The save methods turn lists of nomenclature objects
 * into rows. The KMT attribute update parses a row's JSON, fills fields from attribute values and
 * writes it back. The read methods either deserialize the JSON into the type for the category or
 * run raw SQL joining the codes and products tables. Category ids 1 to 10 are tied to the
 * CrptProductCategory values and nomenclature types by the same switch, repeated in the save,
 * clear and read methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
    /// <summary>
    /// Holds no fields. Every method creates its own CsmDatabaseContext, so calls share nothing but
    /// the database and can be made in any order. Methods with an out serviceError set it to
    /// "Success" or to the exception message. The category and DTO readers rethrow instead.
    /// </summary>
    public static class ProductsService
    {
        #region Main
        /// <summary>
        /// Loads every product row, of all categories, in one query. On an exception the caller
        /// gets the list created before the try, which is still empty, along with the exception
        /// message.
        /// </summary>
        public static List<Product> GetProducts(out string serviceError)
        {
            var products = new List<Product>();

            try
            {
                var db = new CsmDatabaseContext();
                products = db.Products.ToList();

                serviceError = "Success";
                return products;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return products;
            }
        }

        /// <summary>
        /// Matches Gtin by exact string equality and applies no padding, unlike the TradeGtin
        /// values built below. When no row matches, the result is null and serviceError is still
        /// "Success", so only serviceError tells a missing row apart from a failed query.
        /// </summary>
        public static Product GetProductByGtin(string gtin, out string serviceError)
        {
            try
            {
                var db = new CsmDatabaseContext();
                var product = db.Products.Where(ps => ps.Gtin == gtin).FirstOrDefault();

                serviceError = "Success";
                return product;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
        }
        #endregion

        #region Обновление данных атрибутов кмт

        /// <summary>
        /// Merges KMT attribute data into one stored product. It finds the row by Gtin, parses its
        /// ProductInfo as the category's type, fills fields from productResult.GoodAttrs for
        /// categories 4, 5 and 7, and re-serializes the JSON. It also stores the whole
        /// productResult and a trade GTIN, then saves. Any exception, including a missing row, a
        /// missing required attribute or a malformed declaration value, returns false and writes
        /// nothing.
        /// </summary>
        public static bool UpdateProductByKmtAttrs(string gtin, ProductResult productResult)
        {
            try
            {
                // camelCase names are written here. The readers below deserialize with default
                // settings, and Newtonsoft matches property names case-insensitively by default,
                // so the stored JSON still maps back onto the nomenclature types.
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };

                using var db = new CsmDatabaseContext();
                // First throws when no row has this Gtin. The catch then returns false before
                // SaveChanges is reached.
                var product = db.Products.Where(p => p.Gtin == gtin).First();

                // Materialized once, so each lookup below scans the same list. Where several
                // attributes share an Id, the first one wins. A missing Id gives null through the
                // ?. chain.
                var productPropertys = productResult.GoodAttrs.ToList();

                // Categories 1 to 3 and 8 to 10 only parse the stored JSON and leave ProductInfo
                // unchanged. Because the parse still runs, malformed JSON makes the whole update
                // return false. Category 6 and any other id skip parsing. Every category still
                // gets ProductKmtResult and TradeGtin below.
                switch (product.ProductCategoryId)
                {
                    case 1:
                        var productShoes = JsonConvert.DeserializeObject<CrptNomenclatureShoes>(product.ProductInfo);
                        break;
                    case 2:
                        var productClothes = JsonConvert.DeserializeObject<CrptNomenclatureClothes>(product.ProductInfo);
                        break;
                    case 3:
                        var productTires = JsonConvert.DeserializeObject<CrptNomenclatureTires>(product.ProductInfo);
                        break;
                    case 4:
                        var productMilk = JsonConvert.DeserializeObject<CrptNomenclatureMilk>(product.ProductInfo);
                        // Each field is assigned unconditionally. An attribute missing from
                        // GoodAttrs therefore sets the field to null and replaces whatever the
                        // stored JSON held for it.
                        productMilk.IsVetis = productPropertys.Where(pp => pp.Id == "15653")?.FirstOrDefault()?.Value;
                        productMilk.Calories = productPropertys.Where(pp => pp.Id == "34")?.FirstOrDefault()?.Value;
                        productMilk.Fats = productPropertys.Where(pp => pp.Id == "1")?.FirstOrDefault()?.Value;
                        productMilk.Proteins = productPropertys.Where(pp => pp.Id == "5")?.FirstOrDefault()?.Value;
                        productMilk.Carbohydrates = productPropertys.Where(pp => pp.Id == "6")?.FirstOrDefault()?.Value;
                        productMilk.Gost = productPropertys.Where(pp => pp.Id == "4404")?.FirstOrDefault()?.Value;
                        // Falls back to attribute 15973 only when 4404 is missing or empty. When
                        // both are absent, Gost ends up null or empty.
                        if (string.IsNullOrEmpty(productMilk.Gost))
                            productMilk.Gost = productPropertys.Where(pp => pp.Id == "15973")?.FirstOrDefault()?.Value;
                        // Takes the first identifier with Multiplier 1 and left-pads its value
                        // with zeros to 14 characters. For example, a 13-digit "4600000000001"
                        // becomes "04600000000001", and a value already 14 long is unchanged. If
                        // IdentifiedBy is null, the parenthesized expression is null,
                        // FirstOrDefault throws on it, and the method returns false.
                        productMilk.TradeGtin = (productResult?.IdentifiedBy?.Where(ib => ib.Multiplier == 1)).FirstOrDefault()?.Value.PadLeft(14, '0');

                        productMilk.StoragePeriod = productPropertys.Where(pp => pp.Id == "71")?.FirstOrDefault()?.Value;
                        productMilk.StorageMinTemp = productPropertys.Where(pp => pp.Id == "790")?.FirstOrDefault()?.Value;
                        productMilk.StorageMaxTemp = productPropertys.Where(pp => pp.Id == "820")?.FirstOrDefault()?.Value;
                        productMilk.StorageMinWetness = productPropertys.Where(pp => pp.Id == "791")?.FirstOrDefault()?.Value;
                        productMilk.StorageMaxWetness = productPropertys.Where(pp => pp.Id == "13863")?.FirstOrDefault()?.Value;
                        // Concatenating a null value gives empty text, so a missing attribute 2487
                        // still stores the prefix and suffix with nothing between them. A value of
                        // "5" yields the prefix, then "5", then " дней".
                        productMilk.AlterStorageConditions = "Срок годности после вскрытия упаковки: " + productPropertys.Where(pp => pp.Id == "2487")?.FirstOrDefault()?.Value + " дней";

                        // The value is expected as "number:::yyyy-MM-dd". Splitting into at most
                        // two parts keeps everything after the first ":::" in the date part.
                        // Without ":::" there is only one part, so val[1] throws and the method
                        // returns false.
                        var declarationGlobal = productPropertys.Where(pp => pp.Id == "23557")?.FirstOrDefault()?.Value;
                        if (!string.IsNullOrEmpty(declarationGlobal))
                        {
                            var val = declarationGlobal.Split(new string[] { ":::" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            productMilk.DeclarationNumber = val[0];
                            // The exact pattern and invariant culture make parsing independent of
                            // the machine's culture. Any other date layout throws a
                            // FormatException, which also turns the whole update into false.
                            productMilk.DeclarationDate = DateTime.ParseExact(val[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Parsed by the same "number:::yyyy-MM-dd" rule as the declaration above,
                        // with the same failure cases.
                        var certificateGlobal = productPropertys.Where(pp => pp.Id == "23561")?.FirstOrDefault()?.Value;
                        if (!string.IsNullOrEmpty(certificateGlobal))
                        {
                            var val = certificateGlobal.Split(new string[] { ":::" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            productMilk.CertificateNumber = val[0];
                            productMilk.CertificateDate = DateTime.ParseExact(val[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Replaces ProductInfo on the tracked entity. The new text reaches the
                        // database only at the SaveChanges call below.
                        product.ProductInfo = JsonConvert.SerializeObject(productMilk, settings);
                        break;
                    case 5:
                        var productWater = JsonConvert.DeserializeObject<CrptNomenclatureWater>(product.ProductInfo);


                        // Unlike the FirstOrDefault lookups, First throws when attribute 2716 is
                        // absent. For water, that attribute is required, or the whole update
                        // returns false.
                        productWater.VolumeWeight = productPropertys.Where(pp => pp.Id == "2716").First()?.Value;

                        // Same "number:::yyyy-MM-dd" format and failure cases as the milk
                        // declaration.
                        var declarationWaterGlobal = productPropertys.Where(pp => pp.Id == "23557")?.FirstOrDefault()?.Value;
                        if (!string.IsNullOrEmpty(declarationWaterGlobal))
                        {
                            var val = declarationWaterGlobal.Split(new string[] { ":::" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            productWater.DeclarationNumber = val[0];
                            productWater.DeclarationDate = DateTime.ParseExact(val[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        var certificateWaterGlobal = productPropertys.Where(pp => pp.Id == "23561")?.FirstOrDefault()?.Value;
                        if (!string.IsNullOrEmpty(certificateWaterGlobal))
                        {
                            var val = certificateWaterGlobal.Split(new string[] { ":::" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            productWater.CertificateNumber = val[0];
                            productWater.CertificateDate = DateTime.ParseExact(val[1], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        product.ProductInfo = JsonConvert.SerializeObject(productWater, settings);
                        break;
                    case 7:
                        var productBeer = JsonConvert.DeserializeObject<CrptNomenclatureBeer>(product.ProductInfo);

                        // First makes attribute 15784 required for beer. Without it, the update
                        // throws and returns false.
                        productBeer.ConsumerPackageVolume = productPropertys.Where(pp => pp.Id == "15784").First()?.Value;

                        product.ProductInfo = JsonConvert.SerializeObject(productBeer, settings);
                        break;
                    case 8:
                        var wheelchairs = JsonConvert.DeserializeObject<CrptNomenclatureWheelchairs>(product.ProductInfo);
                        break;
                    case 9:
                        var bio = JsonConvert.DeserializeObject<CrptNomenclatureBio>(product.ProductInfo);
                        break;
                    case 10:
                        var antiseptic = JsonConvert.DeserializeObject<CrptNomenclatureAntiseptic>(product.ProductInfo);
                        break;

                    default:
                        break;
                }

                // Stores the complete KMT result as camelCase JSON for every category, including
                // those the switch leaves untouched.
                product.ProductKmtResult = JsonConvert.SerializeObject(productResult, settings);
                // Recomputes the same padded trade GTIN as the milk branch, but writes it to the
                // column for every category.
                product.TradeGtin = (productResult?.IdentifiedBy?.Where(ib => ib.Multiplier == 1)).FirstOrDefault()?.Value.PadLeft(14, '0');

                // A single SaveChanges writes ProductInfo, ProductKmtResult and TradeGtin
                // together. Any exception thrown before this line leaves the row unchanged.
                db.SaveChanges();

                return true;
            }
            catch (Exception e)
            {
                // The exception is discarded, so callers learn only that the update failed, not
                // why.
                return false;
            }
        }
        #endregion

        #region Saving Products with nomenclature

        /// <summary>
        /// Appends one row per item and removes none. Calling it twice with the same items adds the
        /// rows again. The generic overload below is the one that clears the category first.
        /// </summary>
        public static bool SaveProducts(IEnumerable<CrptNomenclatureBase> nomenclature, CrptProductCategory productCategory, out string serviceError)
        {
            bool ret = true;
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };

            try
            {
                using var db = new CsmDatabaseContext();
                int productCategoryId;
                // The enum-to-id mapping here matches ClearProducts: Shoes 1, Clothes 2, Tires 3,
                // Milk 4, Water 5, Perfum 6, Beer 7, Wheelchairs 8, Bio 9, Antiseptic 10.
                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        var listShoes = nomenclature.Cast<List<CrptNomenclatureShoes>>();
                        productCategoryId = 1;
                        // SerializeObject is given the item as an object and uses its runtime
                        // type. The derived category's properties therefore reach ProductInfo even
                        // though the loop variable is typed as the base class.
                        foreach (var item in nomenclature)
                        {
                            // Shoes, Clothes, Tires and Perfum rows always get Level "trade-unit"
                            // and Multiplier 1, whatever the items hold.
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = "trade-unit",
                                Multiplier = 1,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Clothes:
                        var listClothes = nomenclature.Cast<List<CrptNomenclatureClothes>>();
                        productCategoryId = 2;
                        foreach (var item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = "trade-unit",
                                Multiplier = 1,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Tires:
                        var listTires = nomenclature.Cast<List<CrptNomenclatureTires>>();
                        productCategoryId = 3;

                        foreach (var item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                Level = "trade-unit",
                                Multiplier = 1
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Milk:
                        var listMilk = nomenclature.Cast<List<CrptNomenclatureMilk>>();
                        productCategoryId = 4;
                        // The explicit cast in foreach throws InvalidCastException for any element
                        // that is not milk. The catch then returns false, and because SaveChanges
                        // is never reached, none of the batch is stored.
                        foreach (CrptNomenclatureMilk item in nomenclature)
                        {
                            // Copies VeterinaryControl into IsVetis on the caller's own object
                            // before serializing. The stored JSON carries both values, and the
                            // caller's items are changed too.
                            item.IsVetis = item.VeterinaryControl;
                            // Milk, Water, Beer, Wheelchairs, Bio and Antiseptic rows take Level
                            // and Multiplier from the item, so these categories can hold
                            // group-level rows with Multiplier above 1.
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Water:
                        var listWater = nomenclature.Cast<List<CrptNomenclatureWater>>();
                        productCategoryId = 5;
                        foreach (CrptNomenclatureWater item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Perfum:
                        var listPerfum = nomenclature.Cast<List<CrptNomenclaturePerfum>>();
                        productCategoryId = 6;
                        foreach (var item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                Level = "trade-unit",
                                Multiplier = 1
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Beer:
                        var listBeer = nomenclature.Cast<List<CrptNomenclatureBeer>>();
                        productCategoryId = 7;
                        foreach (CrptNomenclatureBeer item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                Level = item.Level,
                                Multiplier = item.Multiplier
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Wheelchairs:
                        var listWheelchairs = nomenclature.Cast<List<CrptNomenclatureWheelchairs>>();
                        productCategoryId = 8;
                        foreach (CrptNomenclatureWheelchairs item in nomenclature)
                        {
                            Product product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Bio:
                        var listBio = nomenclature.Cast<List<CrptNomenclatureBio>>();
                        productCategoryId = 9;
                        foreach (CrptNomenclatureBio item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case CrptProductCategory.Antiseptic:
                        var listAntiseptic = nomenclature.Cast<List<CrptNomenclatureAntiseptic>>();
                        productCategoryId = 10;
                        foreach (CrptNomenclatureAntiseptic item in nomenclature)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;

                    // No rows are added for an unmatched category. SaveChanges then has nothing
                    // pending, and the method still reports "Success" and returns true.
                    default:
                        var listProducts = nomenclature.Cast<List<CrptNomenclatureBase>>();
                        productCategoryId = 100;
                        break;
                }

                // The whole batch is committed in one call, so either every added row is stored or
                // none is.
                db.SaveChanges();

                serviceError = "Success";
                return ret;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        #endregion

        #region Saving Products with list of items

        /// <summary>
        /// Replaces a category's rows: clears the category, then inserts one row per item. Every
        /// element of the list must be of the nomenclature type for that id, or Cast throws during
        /// the loop and the category keeps its rows.
        /// </summary>
        public static bool SaveProducts<T>(List<T> nomenclature, int productCategoryId, out string serviceError)
        {
            bool ret = true;

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };

            try
            {
                using var db = new CsmDatabaseContext();
                // The clear goes in the same context as the insert below, so one SaveChanges
                // commits both or neither: a failed insert leaves the category as it was.
                db.Products.RemoveRange(db.Products.Where(p => p.ProductCategoryId == productCategoryId));
                
                switch (productCategoryId)
                {
                    case 1:
                        // Cast is lazy, so the per-element cast happens during the foreach below.
                        // That is where a wrong element type throws.
                        var listShoes = nomenclature.Cast<CrptNomenclatureShoes>();
                        productCategoryId = 1;
                        
                        foreach (var item in listShoes)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = "trade-unit",
                                Multiplier = 1,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 2:
                        var listClothes = nomenclature.Cast<CrptNomenclatureClothes>();
                        productCategoryId = 2;
                        foreach (var item in listClothes)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = "trade-unit",
                                Multiplier = 1,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 3:
                        var listTires = nomenclature.Cast<CrptNomenclatureTires>();
                        productCategoryId = 3;

                        foreach (var item in listTires)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                Level = "trade-unit",
                                Multiplier = 1
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 4:
                        var listMilk = nomenclature.Cast<CrptNomenclatureMilk>();
                        productCategoryId = 4;
                        foreach (var item in listMilk)
                        {
                            // Categories 4 and 6 to 10 copy Level, Multiplier and TradeGtin from
                            // the item. Categories 1 to 3 use fixed values, as in the enum
                            // overload.
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 5:
                        var listWater = nomenclature.Cast<CrptNomenclatureWater>();
                        productCategoryId = 5;
                        // Water rows copy Level and Multiplier but leave the TradeGtin column
                        // unset. Only UpdateProductByKmtAttrs fills it for them.
                        foreach (var item in listWater)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings)
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 6:
                        var listPerfum = nomenclature.Cast<CrptNomenclaturePerfum>();
                        productCategoryId = 6;
                        foreach (var item in listPerfum)
                        {
                            // Here Perfum takes Level and Multiplier from the item. The enum
                            // overload writes "trade-unit" and 1 for the same category.
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 7:
                        var listBeer = nomenclature.Cast<CrptNomenclatureBeer>();
                        productCategoryId = 7;
                        foreach (var item in listBeer)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 8:
                        var listWheelchairs = nomenclature.Cast<CrptNomenclatureWheelchairs>();
                        productCategoryId = 8;
                        foreach (var item in listWheelchairs)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 9:
                        var listBio = nomenclature.Cast<CrptNomenclatureBio>();
                        productCategoryId = 9;
                        foreach (var item in listBio)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;
                    case 10:
                        var listAntiseptic = nomenclature.Cast<CrptNomenclatureAntiseptic>();
                        productCategoryId = 10;
                        foreach (var item in listAntiseptic)
                        {
                            var product = new Product
                            {
                                Gtin = item.Gtin,
                                Name = item.Name,
                                ProductCategoryId = productCategoryId,
                                Level = item.Level,
                                Multiplier = item.Multiplier,
                                ProductInfo = JsonConvert.SerializeObject(item, settings),
                                TradeGtin = item.TradeGtin
                            };
                            db.Products.Add(product);
                        }
                        break;

                    // The RemoveRange above is already queued. An id outside 1 to 10, such as 100,
                    // therefore deletes that id's rows, inserts nothing and returns true.
                    default:
                        var listProducts = nomenclature.Cast<List<CrptNomenclatureBase>>();
                        productCategoryId = 100;
                        break;
                }

                // Commits the queued delete and all inserts together.
                db.SaveChanges();

                serviceError = "Success";
                return ret;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        #endregion

        #region Вспомогательные методы
        /// <summary>
        /// Has no try block, so database errors reach the caller. Returns null when no category has
        /// this id.
        /// </summary>
        internal static ProductCategory GetCategoryById(int categoryId)
        {
            var db = new CsmDatabaseContext();
            return db.ProductCategories.Where(pc => pc.Id == categoryId).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetCategoryById, but it reports errors through serviceError and returns
        /// null instead of throwing.
        /// </summary>
        private static ProductCategory GetProductCategoryById(int productCategoryId, out string serviceError)
        {
            try
            {
                var db = new CsmDatabaseContext();
                var productCategory = db.ProductCategories.Where(pcs => pcs.Id == productCategoryId).FirstOrDefault();

                serviceError = "Success";
                return productCategory;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
        }
        #endregion

        #region Методы очистки БД номенклатур
        /// <summary>
        /// Deletes every row of the category the enum maps to. Values outside the ten listed ones
        /// map to 100, so they clear rows stored under id 100.
        /// </summary>
        public static bool ClearProducts(CrptProductCategory productCategory, out string serviceError)
        {
            bool ret = true;

            int productCategoryId;
            switch (productCategory)
            {
                case CrptProductCategory.Shoes:
                    productCategoryId = 1;
                    break;
                case CrptProductCategory.Clothes:
                    productCategoryId = 2;
                    break;
                case CrptProductCategory.Tires:
                    productCategoryId = 3;
                    break;
                case CrptProductCategory.Milk:
                    productCategoryId = 4;
                    break;
                case CrptProductCategory.Water:
                    productCategoryId = 5;
                    break;
                case CrptProductCategory.Perfum:
                    productCategoryId = 6;
                    break;
                case CrptProductCategory.Beer:
                    productCategoryId = 7;
                    break;
                case CrptProductCategory.Wheelchairs:
                    productCategoryId = 8;
                    break;
                case CrptProductCategory.Bio:
                    productCategoryId = 9;
                    break;
                case CrptProductCategory.Antiseptic:
                    productCategoryId = 10;
                    break;

                default:
                    productCategoryId = 100;
                    break;
            }

            try
            {
                using var db = new CsmDatabaseContext();
                // Loads all products and tests the category in memory. Rows of other categories
                // are read but left untouched.
                foreach (var item in db.Products)
                {
                    if (item.ProductCategoryId == productCategoryId)
                        db.Products.Remove(item);
                }

                // When nothing matched, there is nothing to save, and the method still returns
                // true with "Success".
                db.SaveChanges();

                serviceError = "Success";
                return ret;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Same removal as ClearProducts, but it takes the id directly, so any integer is accepted
        /// without mapping.
        /// </summary>
        public static bool ClearProductsByCategoryId(int productCategoryId, out string serviceError)
        {
            bool ret = true;

            try
            {
                using var db = new CsmDatabaseContext();
                foreach (var item in db.Products)
                {
                    if (item.ProductCategoryId == productCategoryId)
                        db.Products.Remove(item);
                }

                db.SaveChanges();

                serviceError = "Success";
                return ret;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }
        #endregion

        #region Методы получения списка номенклатур отсортированного по группа кмт
        /// <summary>
        /// Returns objects of the concrete nomenclature type for ids 1 to 10, typed as the base
        /// class, so callers can downcast them. Any other id returns an empty list.
        /// </summary>
        public static IEnumerable<CrptNomenclatureBase> GetProductsByCategory(int productCategoryId)
        {
            var products = new List<CrptNomenclatureBase>();

            try
            {
                var db = new CsmDatabaseContext();
                switch (productCategoryId)
                {
                    case 1:
                        // ToList completes the query before any JSON is parsed. One row with
                        // malformed ProductInfo makes the whole call throw.
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 1).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureShoes>(productInfo.ProductInfo));
                        break;

                    case 2:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 2).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureClothes>(productInfo.ProductInfo));
                        break;

                    case 3:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 3).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureTires>(productInfo.ProductInfo));
                        break;

                    case 4:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 4).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureMilk>(productInfo.ProductInfo));
                        break;

                    case 5:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 5).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureWater>(productInfo.ProductInfo));
                        break;

                    case 6:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 6).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclaturePerfum>(productInfo.ProductInfo));
                        break;

                    case 7:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 7).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureBeer>(productInfo.ProductInfo));
                        break;

                    case 8:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 8).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureWheelchairs>(productInfo.ProductInfo));
                        break;

                    case 9:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 9).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureBio>(productInfo.ProductInfo));
                        break;

                    case 10:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 10).ToList())
                            products.Add(JsonConvert.DeserializeObject<CrptNomenclatureAntiseptic>(productInfo.ProductInfo));
                        break;

                    default: break;
                }

                return products;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Generic form: T must match the JSON stored for the category. Ids 1 to 10 are read;
        /// any other id returns an empty list.
        /// </summary>
        public static IEnumerable<T> GetProductsByCategory<T>(int productCategoryId)
        {
            var products = new List<T>();

            try
            {
                var db = new CsmDatabaseContext();
                switch (productCategoryId)
                {
                    // Every case makes the same call, so T alone decides the result type. JSON
                    // members absent from T are ignored by Newtonsoft's default settings, and T's
                    // properties with no JSON member keep their default values.
                    case 1:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 1).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 2:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 2).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 3:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 3).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 4:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 4).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 5:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 5).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 6:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 6).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 7:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 7).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 8:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 8).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 9:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 9).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    case 10:
                        foreach (var productInfo in db.Products.Where(pp => pp.ProductCategoryId == 10).ToList())
                            products.Add(JsonConvert.DeserializeObject<T>(productInfo.ProductInfo));
                        break;

                    default: break;
                }

                return products;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Методы для получения данных при формировании упаковок и транспортных кодов
        /// <summary>
        /// Returns only group rows, those with Multiplier above 1, and only for category ids 4 to
        /// 10. For example, a row with Multiplier 6 is included and one with Multiplier 1 is not.
        /// Ids 1 to 3 and any other id give an empty list.
        /// </summary>
        public static IEnumerable<ProductDto> GetProductPacksDtoByCategory(int productCategoryId)
        {
            var products = new List<ProductDto>();

            try
            {
                var db = new CsmDatabaseContext();

                switch (productCategoryId)
                {
                    case 4:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 4 & pp.Multiplier > 1).ToList());
                        break;
                    case 5:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 5 & pp.Multiplier > 1).ToList());
                        break;
                    case 6:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 6 & pp.Multiplier > 1).ToList());
                        break;
                    case 7:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 7 & pp.Multiplier > 1).ToList());
                        break;
                    case 8:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 8 & pp.Multiplier > 1).ToList());
                        break;
                    case 9:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 9 & pp.Multiplier > 1).ToList());
                        break;
                    case 10:
                        products = ProductDto
                            .FromModelList(db.Products
                                .Where(pp => pp.ProductCategoryId == 10 & pp.Multiplier > 1).ToList());
                        break;

                    default: break;
                }

                return products;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// No switch and no Multiplier filter: every row of any given id is returned as a DTO. An
        /// unknown id gives an empty list.
        /// </summary>
        public static IEnumerable<ProductDto> GetProductsDtoByCategory(int productCategoryId)
        {
            try
            {
                var db = new CsmDatabaseContext();
                return ProductDto.FromModelList(db.Products.Where(pp => pp.ProductCategoryId == productCategoryId).ToList());
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Методы для получения номенклатур из не пустых инвойсов
        /// <summary>
        /// markingMode picks the query. Mode 0 returns products that have codes with statusId below
        /// 3. Mode 1 returns every product of the category. Mode 2 is mode 0 limited to multiplier
        /// above 1. Other modes return an empty list. On an exception the result is null, not an
        /// empty list.
        /// </summary>
        public static IEnumerable<Product> GetAviableProductsByCategory(int productCategoryId, int markingMode, out string serviceError)
        {
            // Assigned before the try so the out parameter is set on every return path. The catch
            // overwrites it with the message.
            serviceError = "Success";
            try
            {
                List<Product> products;
                var db = new CsmDatabaseContext();
                switch (markingMode)
                {
                    case 0: //marking available products from all invoices
                        // Code rows whose gtin has no product get NULL product columns, and the
                        // ProductCategoryId = @p1 test drops them. DISTINCT collapses many codes
                        // for one gtin into a single product. For example, three codes for the
                        // same gtin yield one row.
                        products = db.Database.SqlQuery<Product>
                        ("select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1 "
                            , new SQLiteParameter("p1", productCategoryId) 
                        ).ToList();

                        break;
                    case 1: //marking any product
                        // Does not touch the codes table, so products without any codes are
                        // included.
                        products = db.Database.SqlQuery<Product>
                        (@"select * from products  where  ProductCategoryId = @p1 "
                            , new SQLiteParameter("p1", productCategoryId)
                        ).ToList();

                        break;
                    case 2: //marking available products from all invoices - groups only
                        products = db.Database.SqlQuery<Product>
                        (@"select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1 and multiplier>1"
                            , new SQLiteParameter("p1", productCategoryId)
                        ).ToList();

                        break;
                    default:
                        // An unknown mode is not an error: serviceError stays "Success" and the
                        // list is empty.
                        products = new List<Product>();
                        break;
                }

                return products;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Same idea as GetAviableProductsByCategory, with a filter on the code typeId. Modes 1 and
        /// 3 run the same query over all products of the category. packType is read only in mode 2,
        /// so other modes accept null for it.
        /// </summary>
        public static IEnumerable<Product> GetAviableProductsByCategoryAndPackType(int productCategoryId, int markingMode, MarkingParameterDto packType, out string serviceError)
        {
            serviceError = "Success";
            try
            {
                List<Product> products;
                var db = new CsmDatabaseContext();
                switch (markingMode)
                {
                    case 0: //marking available products from all invoices
                        // Unlike mode 0 of the method above, only codes with typeId 0 count.
                        products = db.Database.SqlQuery<Product>
                        ("select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1 and c.typeId=0 "
                            , new SQLiteParameter("p1", productCategoryId)
                        ).ToList();

                        break;
                    case 1: //marking any product
                        products = db.Database.SqlQuery<Product>
                        (@"select * from products  where  ProductCategoryId = @p1 "
                            , new SQLiteParameter("p1", productCategoryId)
                        ).ToList();

                        break;
                    case 2: //marking available products from all invoices - groups only
                        // RequestName is compared exactly and case-sensitively. In mode 2, a null
                        // packType throws NullReferenceException, which makes the method return
                        // null with the message.
                        if (packType.RequestName == "SSCC")
                        {
                            // "SSCC" selects codes with typeId 1 and "TRANSPORT" typeId 2. Neither
                            // applies the multiplier filter, and both return at once instead of
                            // breaking out of the switch.
                            return db.Database.SqlQuery<Product>
                                (@"select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1  and c.typeId=1",
                                    new SQLiteParameter("p1", productCategoryId)
                                ).ToList();
                        }
                        else if (packType.RequestName == "TRANSPORT")
                        {
                            return db.Database.SqlQuery<Product>
                                (@"select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1  and c.typeId=2",
                                    new SQLiteParameter("p1", productCategoryId)
                                ).ToList();
                        }
                        else
                        {
                            // Any other RequestName keeps the group rule: multiplier above 1 and
                            // codes with typeId 0.
                            products = db.Database.SqlQuery<Product>
                            (@"select distinct p.* from codes c left join products p on c.gtin = p.gtin where c.statusId < 3 and ProductCategoryId = @p1 and multiplier>1 and c.typeId=0"
                                , new SQLiteParameter("p1", productCategoryId)
                            ).ToList();
                        }

                        break;
                    case 3: //marking any product
                        products = db.Database.SqlQuery<Product>
                        (@"select * from products  where  ProductCategoryId = @p1 "
                            , new SQLiteParameter("p1", productCategoryId)
                        ).ToList();

                        break;
                    default:
                        products = new List<Product>();
                        break;
                }

                return products;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
        }

        /// <summary>
        /// IsSet is tested first, so a set returns "SET" even when Multiplier is 1. Multiplier 1
        /// gives "UNIT", and every other value, including 0, gives "GROUP". For example, Multiplier
        /// 6 with IsSet false returns "GROUP".
        /// </summary>
        internal static string GetCisTypeByProduct(ProductDto product)
        {
            if (product.IsSet)
            {
                return "SET";
            }
            if (product.Multiplier == 1)
            {
                return "UNIT";
            }
            return "GROUP";
        }
        #endregion

        /// <summary>
        /// Builds a weight barcode from "2", then dept, then five characters of barcode from index
        /// 8, then the weight text. For example, dept "1", barcode "4600000012345" and weight 250
        /// give "2" + "1" + "12345" + "00250".
        /// </summary>
        public static string GetProductWeigthBarcode(string dept, string barcode, double weight)
        {
            try
            {
                // PadLeft only widens, so a weight text longer than five characters is kept whole,
                // and the result's length depends on dept and weight. Substring throws when
                // barcode has fewer than 13 characters.
                var barcode13 = "2" + dept + barcode.Substring(8, 5) + weight.ToString().PadLeft(5, '0');
                // Appends the EAN-13 check digit as the last character. SignModulo weighs the
                // leftmost digit with 3, so a leading "0" gives the 12-digit body the EAN-13
                // weights 1, 3, 1, 3...
                return barcode13 + ("0" + barcode13).SignModulo();
            }
            catch
            {
                // Any exception, such as a short barcode, yields an empty string instead of a
                // barcode.
                return "";
            }
        }
    }
}
