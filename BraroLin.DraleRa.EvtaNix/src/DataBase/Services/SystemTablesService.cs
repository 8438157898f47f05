/*
 * Makes sure the product categories table holds ten categories with ids 1 to 10 and fixed Prefix
 * values, using one CsmDatabaseContext for the whole check. An empty table gets all ten rows at
 * once. A partly filled table gets its missing rows through row-count thresholds, and each added
 * row's id is then pinned by a raw SQL update keyed on its prefix. A final pass resets the prefix
 * of every row with id 1 to 10. A failure outside the per-step SQL updates stops the work and is
 * reported through a false result and the out parameter.
 */
using System;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
    /// <summary>
    /// Static and stateless: every call builds its own context, which is disposed when the try
    /// block ends.
    /// </summary>
    public static class SystemTablesService
    {
        /// <summary>
        /// Returns true with serviceError "Success" when the body completes. On an exception it
        /// returns false with the exception message. Rows saved by earlier SaveChanges calls stay
        /// in the database, because each call commits on its own.
        /// </summary>
        public static bool CheckProductCategories(out string serviceError)
        {
            try
            {
                using CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
                // Seeding an empty table adds all ten rows with one save. The count is then 10, so
                // none of the threshold blocks below run.
                if (csmDatabaseContext.ProductCategories.Count() == 0)
                {
                    ProductCategory productCategory;
                    // Ids are set explicitly because the closing loop assigns prefixes by id; a
                    // row stored under another id would keep whatever prefix it has.
                    productCategory = new ProductCategory() { Id = 1, Name = "Обувь", Prefix = "Shoes" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 2, Name = "Одежда", Prefix = "Lp" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 3, Name = "Шины", Prefix = "Tires" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 4, Name = "Молоко", Prefix = "Milk" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 5, Name = "Вода", Prefix = "Water" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 6, Name = "Парфюм", Prefix = "Perfum" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 7, Name = "Пиво", Prefix = "Beer" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 8, Name = "Медицинские изделия", Prefix = "Wheelchairs" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory = new ProductCategory() { Id = 9, Name = "БАДы", Prefix = "Bio" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    productCategory= new ProductCategory() { Id = 10, Name = "Антисептики", Prefix = "Antiseptic" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                }
                // The row count stands in for "id 5 is missing": a table holding only ids 1 to 4
                // has four rows, so Water is added. The count then becomes 5, which lets the next
                // block test for id 6.
                if (csmDatabaseContext.ProductCategories.Count()<5)
                {
                    ProductCategory productCategory;
                    productCategory = new ProductCategory() { Id = 5, Name = "Вода", Prefix = "Water" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    // This save is outside the inner try, so a failed insert reaches the outer
                    // catch and the method returns false.
                    csmDatabaseContext.SaveChanges();
                    try
                    {
                        // Forces the Water row's id to 5 even if it was stored under another key.
                        // A failure here is only written to the console, and seeding goes on with
                        // the next category.
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=5 where prefix='Water'");
                        csmDatabaseContext.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine($"update DB error{e}");
                    }
                }
                // Same pattern one row higher: a count of 5 means Perfum is added and its id
                // pinned to 6 by prefix.
                if (csmDatabaseContext.ProductCategories.Count() < 6)
                {
                    ProductCategory productCategory;
                    productCategory = new ProductCategory() { Id = 6, Name = "Парфюм", Prefix = "Perfum" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                    try
                    {
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=6 where prefix='Perfum'");
                        csmDatabaseContext.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine($"update DB error{e}");
                    }
                }
                // Adds Beer when the table has six rows or fewer, and pins its id to 7 the same
                // way.
                if (csmDatabaseContext.ProductCategories.Count() < 7)
                {
                    ProductCategory productCategory;
                    productCategory = new ProductCategory() { Id = 7, Name = "Пиво", Prefix = "Beer" };
                    csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                    try
                    {
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=7 where prefix='Beer'");
                        csmDatabaseContext.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine($"update DB error{e}");
                    }
                }
                // One threshold covers ids 8 to 10 because they are added together; each is added
                // only when its id is missing, so a table with eight or nine rows gets only the rest.
                if (csmDatabaseContext.ProductCategories.Count() < 10)
                {
                    ProductCategory productCategory;
                    productCategory = new ProductCategory() { Id = 8, Name = "Медицинские изделия", Prefix = "Wheelchairs" };
                    // Find looks up the key among tracked entities and in the store. An id that is
                    // already present is therefore not added again, and the save does not hit a
                    // duplicate key.
                    if (csmDatabaseContext.ProductCategories.Find(8) == null)
                        csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                    productCategory = new ProductCategory() { Id = 9, Name = "БАДы", Prefix = "Bio" };
                    if (csmDatabaseContext.ProductCategories.Find(9) == null)
                        csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                    productCategory = new ProductCategory() { Id = 10, Name = "Антисептики", Prefix = "Antiseptic" };
                    if (csmDatabaseContext.ProductCategories.Find(10) == null)
                        csmDatabaseContext.ProductCategories.Add(productCategory);
                    csmDatabaseContext.SaveChanges();
                    try
                    {
                        // The three id updates share one try, so if one throws, the later ones in
                        // the group are skipped for this call.
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=8 where prefix='Wheelchairs'");
                        csmDatabaseContext.SaveChanges();
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=9 where prefix='Bio'");
                        csmDatabaseContext.SaveChanges();
                        csmDatabaseContext.Database.ExecuteSqlCommand("update  productCategories set id=10 where prefix='Antiseptic'");
                        csmDatabaseContext.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"update DB error{e}");
                    }
                }

                // Prefixes are reassigned by id on every call, so a row holding a different prefix
                // is set back. Rows with ids outside 1 to 10 fall through the switch unchanged.
                foreach (ProductCategory productCategory in csmDatabaseContext.ProductCategories)
                {
                    switch (productCategory.Id)
                    {
                        case 1:
                            productCategory.Prefix = "Shoes";
                            break;
                        case 2:
                            productCategory.Prefix = "Lp";
                            break;
                        case 3:
                            productCategory.Prefix = "Tires";
                            break;
                        case 4:
                            productCategory.Prefix = "Milk";
                            break;
                        case 5:
                            productCategory.Prefix = "Water";
                            break;
                        case 6:
                            productCategory.Prefix = "Perfum";
                            break;
                        case 7:
                            productCategory.Prefix = "Beer";
                            break;
                        case 8:
                            productCategory.Prefix = "Wheelchairs";
                            break;
                        case 9:
                            productCategory.Prefix = "Bio";
                            break;
                        case 10:
                            productCategory.Prefix = "Antiseptic";
                            break;
                    }
                }
                // A single save persists the prefix assignments made in the loop.
                csmDatabaseContext.SaveChanges();
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
            // Reached whenever no exception escaped; SQL update failures caught by the inner
            // blocks still end in success.
            serviceError = "Success";
            return true;
        }
    }
}
