// Stand-in of SQLite.CodeFirst (not served by any registry here): a working replacement written
// from its callers. The two database initializers that create the SQLite file and its tables.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// What both initializers share: the model builder of the context, creating the tables and
    /// <see cref="Seed"/>.
    /// </summary>
    public abstract class SqliteInitializerBase<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        private readonly DbModelBuilder _modelBuilder;

        protected SqliteInitializerBase(DbModelBuilder modelBuilder)
        {
            if (modelBuilder == null) throw new ArgumentNullException("modelBuilder");
            _modelBuilder = modelBuilder;
        }

        public abstract void InitializeDatabase(TContext context);

        /// <summary>Creates the tables on the context's connection, then seeds and saves.</summary>
        protected void CreateDatabase(TContext context)
        {
            SqliteDatabaseFile.CreateTables(context, _modelBuilder);
            Seed(context);
            context.SaveChanges();
        }

        protected virtual void Seed(TContext context)
        {
        }
    }

    /// <summary>
    /// Creates the database file and its tables when the file is missing (or empty), then calls
    /// Seed. An existing database is left as it is; its schema is not compared.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : SqliteInitializerBase<TContext> where TContext : DbContext
    {
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        public override void InitializeDatabase(TContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (SqliteDatabaseFile.Exists(context.Database.Connection)) return;
            CreateDatabase(context);
        }
    }

    /// <summary>
    /// Deletes the database file and creates it and its tables anew on every initialization, then
    /// calls Seed.
    /// </summary>
    public class SqliteDropCreateDatabaseAlways<TContext> : SqliteInitializerBase<TContext> where TContext : DbContext
    {
        public SqliteDropCreateDatabaseAlways(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        public override void InitializeDatabase(TContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            SqliteDatabaseFile.Delete(context.Database.Connection);
            CreateDatabase(context);
        }
    }

    /// <summary>The file named by a SQLite connection's Data Source, and the script that fills it.</summary>
    internal static class SqliteDatabaseFile
    {
        /// <summary>Path of the database file, or null for an in-memory database.</summary>
        internal static string GetPath(DbConnection connection)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            object value;
            if (!builder.TryGetValue("data source", out value) && !builder.TryGetValue("datasource", out value)) return null;

            string path = Convert.ToString(value);
            if (string.IsNullOrEmpty(path) || path.StartsWith(":memory:", StringComparison.OrdinalIgnoreCase)) return null;

            const string dataDirectory = "|DataDirectory|";
            if (path.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
            {
                string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(directory)) directory = AppDomain.CurrentDomain.BaseDirectory;
                path = Path.Combine(directory, path.Substring(dataDirectory.Length).TrimStart('\\', '/'));
            }
            return path;
        }

        /// <summary>
        /// True when the file exists and holds something: opening a connection to a missing file
        /// leaves an empty one behind, which has no tables yet.
        /// </summary>
        internal static bool Exists(DbConnection connection)
        {
            string path = GetPath(connection);
            return path != null && File.Exists(path) && new FileInfo(path).Length > 0;
        }

        internal static void Delete(DbConnection connection)
        {
            string path = GetPath(connection);
            if (path != null && File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Builds the store model of the context's mapping and runs its CREATE TABLE script on the
        /// context's connection; opening the connection creates the file.
        /// </summary>
        internal static void CreateTables(DbContext context, DbModelBuilder modelBuilder)
        {
            DbConnection connection = context.Database.Connection;
            string path = GetPath(connection);
            if (path != null)
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            }

            DbModel model = modelBuilder.Build(connection);
            string script = new SqliteSqlGenerator().Generate(model.StoreModel);
            if (script.Length > 0) context.Database.ExecuteSqlCommand(script);
        }
    }
}
