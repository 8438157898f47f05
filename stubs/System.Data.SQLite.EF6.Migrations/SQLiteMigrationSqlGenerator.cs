// Plain stand-in of the SQLite migration SQL generator (System.Data.SQLite.EF6.Migrations), which no
// registry here serves. The program runs no migrations (its Configuration is never used and has
// automatic migrations off); the SQLite.CodeFirst stand-in creates the schema. It generates nothing.
using System.Collections.Generic;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;

namespace System.Data.SQLite.EF6.Migrations
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            return new List<MigrationStatement>();
        }
    }
}
