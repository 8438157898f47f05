/*
 * Runs the database start-up checks twice on the same file. It then asserts that exactly ten
 * product categories, ids 1 through 10, and at least one region are stored.
 */
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using log4net;
using Xunit;

namespace EvtaNix.Tests
{
    [Trait("Needs", "Sqlite")]
    public class StartupTests
    {
        [Fact]
        public void StartServices_CreateDatabaseWithCategoriesAndRegions()
        {
            Assert.True(SystemTablesService.CheckProductCategories(out string error), error);
            Assert.True(UpdateService.CheckUpdates(LogManager.GetLogger(typeof(StartupTests))));
            // Второй запуск на том же файле ничего не ломает и не дублирует
            Assert.True(SystemTablesService.CheckProductCategories(out error), error);
            Assert.True(UpdateService.CheckUpdates(LogManager.GetLogger(typeof(StartupTests))));

            using (var db = new CsmDatabaseContext())
            {
                // An exact id list, so a second run that added categories or lost one would fail
                // here.
                Assert.Equal(Enumerable.Range(1, 10), db.ProductCategories.Select(c => c.Id).OrderBy(i => i).ToList());
                Assert.NotEmpty(db.Regions.ToList());
            }
        }
    }
}
