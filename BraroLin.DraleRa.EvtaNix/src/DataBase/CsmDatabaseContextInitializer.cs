/*
 * SQLite.CodeFirst initializer for CsmDatabaseContext that drops and recreates the database every
 * time it runs; Seed adds no data.
 */
using System.Data.Entity;
using SQLite.CodeFirst;

namespace BraroLin.DraleRa.EvtaNix.DataBase {
    public class CsmDatabaseContextInitializer : SqliteDropCreateDatabaseAlways<CsmDatabaseContext> {
    public CsmDatabaseContextInitializer(DbModelBuilder modelBuilder) : base(modelBuilder) { }

    protected override void Seed(CsmDatabaseContext context) {
    }

  }
}
