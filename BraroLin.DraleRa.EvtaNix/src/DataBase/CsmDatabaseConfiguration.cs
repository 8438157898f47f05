using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Data.Entity.Core.Common;

namespace BraroLin.DraleRa.EvtaNix.DataBase {
    /// <summary>
    /// Registers SQLite both as the ADO.NET provider and as the EF6 provider.
    /// </summary>
    public class CsmDatabaseConfiguration : DbConfiguration {
    public CsmDatabaseConfiguration() {

      // Set Ado.net provider.
      SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);

      // Configuration for the EF6 provider.
      SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);

      // Get DbProviderService for hook event.
      var providerService = SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

      // Hook provider service property to this db configuration.
      SetProviderServices("System.Data.SQLite", (DbProviderServices)providerService);
      SetProviderServices("System.Data.SQLite.EF6", (DbProviderServices)providerService);
    }

    /// <summary>
    /// Builds a raw SQLite connection from a connection string.
    /// </summary>
    public DbConnection CreateConnection(string connectionString) {
      return new SQLiteConnection(connectionString);
    }
  }
}
