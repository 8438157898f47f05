/*
 * Configures Entity Framework 6 migrations for CsmDatabaseContext against SQLite. Schema changes
 * must come from explicit migration classes, because automatic migrations are off. SQL for the
 * "System.Data.SQLite" provider is produced by the SQLite EF6 migration generator.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using SQLite.CodeFirst;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite.EF6.Migrations;
using static BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.Order;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<CsmDatabaseContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            SetSqlGenerator("System.Data.SQLite", new SQLiteMigrationSqlGenerator()
            );
        }

        /// <summary>
        /// Entity Framework runs this after migrations are applied, but it adds no rows.
        /// </summary>
        protected override void Seed(CsmDatabaseContext context)
        {
           
        }
    }
}
