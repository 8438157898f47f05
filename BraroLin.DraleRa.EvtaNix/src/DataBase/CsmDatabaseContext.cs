/*
 * Entity Framework context over a SQLite database, with one table set per entity: order and
 * product-order pairs for shoes, tires, clothes and milk, plus shared codes, temporary codes,
 * products, categories, orders, documents, partners, regions and activity places. The schema is
 * derived from these sets when the model is first built.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using SQLite.CodeFirst;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace BraroLin.DraleRa.EvtaNix.DataBase {
    public class CsmDatabaseContext : DbContext {
        public DbSet<ShoesOrder> ShoesOrders { get; set; }
        public DbSet<ShoesProductOrder> ShoesProductOrders { get; set; }
        public DbSet<TiresOrder> TiresOrders { get; set; }
        public DbSet<TiresProductOrder> TiresProductOrders { get; set; }
        public DbSet<ClothesOrder> ClothesOrders { get; set; }
        public DbSet<ClothesProductOrder> ClothesProductOrders { get; set; }
        public DbSet<MilkOrder> MilkOrders { get; set; }
        public DbSet<MilkProductOrder> MilkProductOrders { get; set; }
        public DbSet<Code> Codes { get; set; }
    public DbSet<TempCode> TempCodes { get; set; }
    public DbSet<Product> Products { get; set; }
    public DbSet<ProductCategory> ProductCategories { get; set; }
    public DbSet<Order> Orders { get; set; }
    public DbSet<ProductOrder> ProductOrders { get; set; }
    public DbSet<Document> Documents { get; set; }
    public DbSet<Partner> Partners { get; set; }
    public DbSet<CodeTmp> Codestmp { get; set; }
    public DbSet<Region> Regions { get; set; }
    public DbSet<ActivityPlace> ActivityPlaces { get; set; }

    protected override void OnModelCreating(DbModelBuilder modelBuilder) {
      // Registers the SQLite.CodeFirst initializer, so tables are created only when the database
      // does not exist yet; an existing database is left as it is, even if the model has changed
      // since it was created.
      Database.SetInitializer(new SqliteCreateDatabaseIfNotExists<CsmDatabaseContext>(modelBuilder));
      DbModel dbModel = modelBuilder.Build(Database.Connection);
      ISqlGenerator sqlGenerator = new SqliteSqlGenerator();
      sqlGenerator.Generate(dbModel.StoreModel);
    }

  }
}
