// Stand-in of SQLite.CodeFirst (not served by any registry here): a working replacement written
// from its callers. Builds the CREATE TABLE script (columns, keys, composite keys, foreign keys)
// from an EF6 store model.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;

namespace SQLite.CodeFirst
{
    /// <summary>Turns an EF store model into the SQL that creates it.</summary>
    public interface ISqlGenerator
    {
        string Generate(EdmModel storeModel);
    }

    /// <summary>
    /// One CREATE TABLE statement per entity set of the store model. A single integer key that the
    /// store generates becomes INTEGER PRIMARY KEY (SQLite's rowid alias, so it numbers itself);
    /// other keys become a PRIMARY KEY (...) clause. Foreign keys come from the referential
    /// constraints of the association sets.
    /// </summary>
    public class SqliteSqlGenerator : ISqlGenerator
    {
        public string Generate(EdmModel storeModel)
        {
            if (storeModel == null) throw new ArgumentNullException("storeModel");

            var sql = new StringBuilder();
            EntityContainer container = storeModel.Container;
            foreach (EntitySet entitySet in container.EntitySets)
            {
                AppendCreateTable(sql, entitySet, container.AssociationSets);
            }
            return sql.ToString();
        }

        private static void AppendCreateTable(StringBuilder sql, EntitySet entitySet,
            IEnumerable<AssociationSet> associationSets)
        {
            EntityType entityType = entitySet.ElementType;
            List<EdmProperty> keys = entityType.KeyProperties.ToList();
            EdmProperty rowIdKey = keys.Count == 1 && keys[0].IsStoreGeneratedIdentity && IsIntegerType(keys[0])
                ? keys[0]
                : null;

            var lines = new List<string>();
            foreach (EdmProperty property in entityType.Properties)
            {
                if (property == rowIdKey)
                {
                    lines.Add(Quote(property.Name) + " INTEGER PRIMARY KEY");
                    continue;
                }
                lines.Add(Quote(property.Name) + " " + property.TypeName + (property.Nullable ? "" : " NOT NULL"));
            }

            if (rowIdKey == null && keys.Count > 0)
            {
                lines.Add("PRIMARY KEY (" + QuoteList(keys) + ")");
            }

            foreach (AssociationSet associationSet in associationSets)
            {
                ReferentialConstraint constraint = associationSet.ElementType.Constraint;
                if (constraint == null) continue;

                EntitySet dependent = EntitySetOfRole(associationSet, constraint.ToRole);
                EntitySet principal = EntitySetOfRole(associationSet, constraint.FromRole);
                if (dependent != entitySet || principal == null) continue;

                lines.Add("FOREIGN KEY (" + QuoteList(constraint.ToProperties) + ") REFERENCES "
                    + Quote(TableName(principal)) + " (" + QuoteList(constraint.FromProperties) + ")"
                    + (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : ""));
            }

            sql.Append("CREATE TABLE ").Append(Quote(TableName(entitySet))).Append(" (\n    ");
            sql.Append(string.Join(",\n    ", lines));
            sql.Append("\n);\n");
        }

        private static EntitySet EntitySetOfRole(AssociationSet associationSet, RelationshipEndMember role)
        {
            foreach (AssociationSetEnd end in associationSet.AssociationSetEnds)
            {
                if (end.CorrespondingAssociationEndMember == role || end.Name == role.Name) return end.EntitySet;
            }
            return null;
        }

        private static string TableName(EntitySet entitySet)
        {
            return string.IsNullOrEmpty(entitySet.Table) ? entitySet.Name : entitySet.Table;
        }

        // SQLite's own rule: a declared type that contains "INT" has integer affinity.
        private static bool IsIntegerType(EdmProperty property)
        {
            return property.TypeName != null
                && property.TypeName.IndexOf("int", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string QuoteList(IEnumerable<EdmProperty> properties)
        {
            return string.Join(", ", properties.Select(p => Quote(p.Name)));
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
