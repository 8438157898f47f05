using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Xunit;
using CrptProductCategory = BraroLin.DraleRa.CrptConnector.CommonModel.CrptProductCategory;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Data of the marking screen's tests: a milk product (category 4) with its own GTIN and free
    /// codes in the form the SUZ stand-in emits.
    /// </summary>
    internal static class DemoMilkData
    {
        private static readonly Random Random = new Random();

        internal const string Gs = "\u001d";

        /// <summary>A GTIN of its own; without "3103", which ClearKM cuts at.</summary>
        internal static string NewGtin()
        {
            string gtin;
            do
            {
                gtin = "0" + string.Concat(Enumerable.Range(0, 13).Select(_ => Random.Next(10)));
            } while (gtin.Contains("3103"));
            return gtin;
        }

        internal static string SuzCode(string gtin, string serial, string tail)
        {
            return "01" + gtin + "21" + serial + tail;
        }

        internal static CrptNomenclatureMilk SaveMilkProduct(string gtin, int multiplier = 1)
        {
            var nomenclature = new CrptNomenclatureMilk
            {
                Gtin = gtin,
                Name = "Молоко " + gtin,
                FullName = "Молоко питьевое пастеризованное " + gtin,
                Fat = "3,2",
                Gost = "ГОСТ 31450-2013",
                VolumeWeight = "930",
                Level = "trade-unit",
                Multiplier = multiplier
            };
            Assert.True(ProductsService.SaveProducts(new List<CrptNomenclatureBase> { nomenclature }, CrptProductCategory.Milk, out string error), error);
            return nomenclature;
        }

        /// <summary>Codes as orders keep them: status 0 (free), 6-character serials.</summary>
        internal static List<Code> SaveFreeCodes(string gtin, int count, int typeId = 0)
        {
            var codes = Enumerable.Range(1, count).Select(i => new Code
            {
                MarkingCodeId = Guid.NewGuid().ToString(),
                OrderId = Guid.NewGuid().ToString(),
                MarkingCode = SuzCode(gtin, "Sx" + i.ToString("0000"), Gs + "93" + "dGVz"),
                Gtin = gtin,
                StatusId = 0,
                TypeId = typeId
            }).ToList();
            Assert.True(OrdersService.SaveMarkingCodes(codes, out string error), error);
            return codes;
        }

        /// <summary>The screen's first pack type (GROUP) for a category.</summary>
        internal static MarkingParameterDto GroupPackType(int categoryId)
        {
            return MarkingParameterDto.GetAggregationPackTypes(categoryId).First();
        }
    }
}
