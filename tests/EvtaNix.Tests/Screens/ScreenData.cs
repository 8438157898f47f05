using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Database start and unique data for the screen tests.
    /// </summary>
    internal static class ScreenData
    {
        private static readonly Random Rnd = new Random();

        /// <summary>A GTIN-14 with its check digit (weights 3,1,... from the right), unique for the run.</summary>
        internal static string NewGtin()
        {
            string body;
            lock (Rnd)
            {
                body = "0" + string.Concat(Enumerable.Range(0, 12).Select(_ => Rnd.Next(10)));
            }
            var sum = body.Reverse().Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            return body + (10 - sum % 10) % 10;
        }

        /// <summary>A code in the form the marking codes import reads: 01 + GTIN + 21 + serial, GS, 93 + check.</summary>
        internal static string MarkingCode(string gtin) =>
            "01" + gtin + "21" + Guid.NewGuid().ToString("N").Substring(0, 13) + "\u001d93" + "ab12";

        /// <summary>A product of the category saved without clearing the category, as the catalogue update saves.</summary>
        internal static void SaveProduct(string gtin, CrptProductCategory category = CrptProductCategory.Perfum)
        {
            Assert(ProductsService.SaveProducts(new List<CrptNomenclatureBase> { new CrptNomenclaturePerfum { Gtin = gtin, Name = "Товар " + gtin } },
                category, out var error), error);
        }

        internal static string TempFile(IEnumerable<string> lines)
        {
            var path = Path.Combine(TestEnvironment.Root, Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(path, lines);
            return path;
        }

        internal static List<Code> CodesOfGtin(string gtin)
        {
            using (var db = new CsmDatabaseContext())
            {
                return db.Codes.Where(c => c.Gtin == gtin).ToList();
            }
        }

        internal static void RemoveCodesOfGtin(string gtin)
        {
            using (var db = new CsmDatabaseContext())
            {
                db.Codes.RemoveRange(db.Codes.Where(c => c.Gtin == gtin));
                db.SaveChanges();
            }
        }

        private static void Assert(bool ok, string error)
        {
            if (!ok) throw new InvalidOperationException(error);
        }
    }
}
