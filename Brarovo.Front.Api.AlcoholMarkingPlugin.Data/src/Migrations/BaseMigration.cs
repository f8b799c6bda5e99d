using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    public abstract class BaseMigration
    {
        protected readonly ILogAlcoholMarkingPlugin Log;
        
        /// <summary>
        /// Each concrete migration performs its schema steps here, typically by calling the helpers
        /// below.
        /// </summary>
        public abstract void Execute(StorageDataContext context);

        protected BaseMigration(ILogAlcoholMarkingPlugin log)
        {
            Log = log;
        }

        protected void AddColumn(DataConnection context, string tableName, string columnName, SqlDbType sqlType, string defaultValue = null)
        {
            if (context.Query<dynamic>($"PRAGMA table_info({QuoteLiteral(tableName)})")
                .Any(r => r.name == columnName))
            {
                Log.Info($"Table: {tableName} with column: {columnName} already exists, exiting execution!");
                return;
            }

            string columnType = GetColumnSqliteType(sqlType);
            
            context.Execute(defaultValue != null
                ? $@"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {columnType} NOT NULL DEFAULT {defaultValue}"
                : $@"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {columnType}");
            
            Log.Info("Success");
        }

        protected void AlterColumn(DataConnection connection, string tableName, string columnName, string newColumnDefinition)
        {
            connection.Execute("PRAGMA journal_mode=WAL;");
            connection.Execute("PRAGMA synchronous = NORMAL;");
            connection.Execute("PRAGMA foreign_keys = OFF;");
            
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    var pragma = connection.Query<dynamic>($@"PRAGMA table_info({QuoteLiteral(tableName)})").ToList();
                        
                    if (!IsColumnRequireAltering(pragma, columnName, newColumnDefinition))
                    {
                        Log.Info($"Table: {tableName} with column: {columnName} does not require altering, exiting execution!");
                        // Only reads have run so far, so rolling back leaves the table untouched.
                        transaction.Rollback();
                        return;
                    }
                    
                    var createList = new List<string>();
                    var insertList = new List<string>();
                    
                    // insertList keeps every column name in table order, so the later INSERT ...
                    // SELECT copies each column into the column of the same name. Only the target
                    // column takes the new definition verbatim.
                    foreach (dynamic item in pragma)
                    {
                        string name = item.name.ToString();
                        insertList.Add(QuoteIdentifier(name));
                        
                        if (name.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            createList.Add($"{QuoteIdentifier(name)} {newColumnDefinition}");
                            continue;
                        }
                        
                        string type = item.type.ToString();
                        long pk = (long)item.pk;
                        long notnull = (long)item.notnull;
                        dynamic dflt_value = item.dflt_value;

                        string primaryKey = pk > 0 ? " PRIMARY KEY" : "";
                        string notNull = notnull > 0 ? " NOT NULL" : "";
                        // dflt_value from table_info is already SQL text, with string defaults
                        // still quoted, so it is appended unchanged.
                        string defaultValue = dflt_value == null ? "" : $" DEFAULT {dflt_value}";

                        // A single INTEGER primary key is written bare so that it stays SQLite's
                        // rowid alias, dropping any NOT NULL or default flags.
                        if (primaryKey != "" && type.ToUpper() == "INTEGER")
                        {
                            createList.Add($"{QuoteIdentifier(name)} INTEGER PRIMARY KEY");
                            continue;
                        }
                        
                        createList.Add($"{QuoteIdentifier(name)} {type}{primaryKey}{notNull}{defaultValue}");
                    }

                    // Index and trigger SQL is captured before the DROP, because dropping a table
                    // also removes them. The "sql IS NOT NULL" filter leaves out automatic
                    // indexes, such as those backing UNIQUE constraints.
                    var schemaSql = connection.Query<string>(
                        "SELECT sql FROM sqlite_master WHERE tbl_name = @tableName AND type IN ('index', 'trigger') AND sql IS NOT NULL",
                        new DataParameter("@tableName", tableName)).ToList();
                    // Indexes with origin "u" come from UNIQUE constraints. Their columns are read
                    // through index_info and re-declared as table-level clauses; for example,
                    // UNIQUE(a, b) becomes UNIQUE ("a", "b").
                    var uniqueIndexes = connection.Query<dynamic>($"PRAGMA index_list({QuoteLiteral(tableName)})")
                        .Where(i => (string)i.origin == "u")
                        .Select(i => (string)i.name)
                        .ToList();
                    var uniqueColumns = uniqueIndexes
                        .Select(n => string.Join(", ", connection.Query<dynamic>($"PRAGMA index_info({QuoteLiteral(n)})")
                            .ToList()
                            .Select(c => QuoteIdentifier((string)c.name))))
                        .ToList();
                    var createString = string.Join(", ", createList.Concat(uniqueColumns.Select(c => $"UNIQUE ({c})")));
                    var fieldList = string.Join(", ", insertList);
                    // The GUID in N format adds 32 hex digits, so the temporary name cannot
                    // collide with an existing table.
                    var tempTable = $"temp_{tableName}_{Guid.NewGuid():N}";
                    
                    // The order matters: the new table is built under the temporary name and filled
                    // from the original, the original is dropped, and the new table then takes its
                    // name, so foreign keys in other tables keep naming it; its indexes and triggers
                    // are recreated last. All steps share the transaction, so a failure in any of
                    // them rolls back the whole rebuild.
                    connection.Execute($"CREATE TABLE {QuoteIdentifier(tempTable)} ({createString})");
                    connection.Execute($"INSERT INTO {QuoteIdentifier(tempTable)} ({fieldList}) SELECT {fieldList} FROM {QuoteIdentifier(tableName)}");
                    connection.Execute($"DROP TABLE {QuoteIdentifier(tableName)}");
                    connection.Execute($"ALTER TABLE {QuoteIdentifier(tempTable)} RENAME TO {QuoteIdentifier(tableName)}");
                    foreach (var sql in schemaSql)
                    {
                        connection.Execute(sql);
                    }
                    
                    transaction.Commit();
                    connection.Execute("PRAGMA foreign_keys = ON;");
                    
                    Log.Info("Success");
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, and its message is
                    // repeated after an "Error SQLite:" prefix.
                    transaction.Rollback();
                    throw new Exception($"Error SQLite: {ex.Message}", ex);
                }
            }
        }
        
        /// <summary>
        /// Counts the sqlite_master rows of type 'table' with exactly this name. A view or index
        /// with that name does not count.
        /// </summary>
        protected bool TableExists(DataConnection connection, string tableName)
        {
            var result = connection.Query<int>(
                "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @tableName",
                new DataParameter("@tableName", tableName)
            ).FirstOrDefault();
            
            return result > 0;
        }

        /// <summary>
        /// The column is looked up by exact name, whereas the rebuild loop matches ignoring case.
        /// Only two things are compared: the first word of the new definition against the stored
        /// type, ignoring case, and whether "NOT NULL" appears. A change in DEFAULT alone returns
        /// false. Example: stored TEXT with notnull 0 against "text NOT NULL" gives equal types but
        /// different nullability, so it returns true.
        /// </summary>
        private bool IsColumnRequireAltering(List<dynamic> columnsRaw, string columnName, string newColumnDefinition)
        {
            var pragmaInfo = columnsRaw.FirstOrDefault(c => (string)c.name == columnName);
            if (pragmaInfo == null)
            {
                throw new InvalidOperationException($"Column '{columnName}' not found");
            }
    
            var storedType = ((string)pragmaInfo.type).Trim();
            var storedNotNull = (long)pragmaInfo.notnull == 1;
            
            var newTypeParts = newColumnDefinition.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim())
                .ToList();
        
            var newType = newTypeParts.FirstOrDefault() ?? "";
            var newNotNull = newColumnDefinition.ToUpper().Contains("NOT NULL");

            return !storedType.Equals(newType, StringComparison.OrdinalIgnoreCase) || storedNotNull != newNotNull;
        }

        /// <summary>
        /// Does nothing when no column with exactly this name exists, so running it twice is
        /// harmless.
        /// </summary>
        protected void RemoveColumn(DataConnection context, string tableName, string columnName)
        {
            if (!context.Query<dynamic>($"PRAGMA table_info({QuoteLiteral(tableName)})").Any(r => r.name == columnName))
            {
                return;
            }
            
            context.Execute($"ALTER TABLE {QuoteIdentifier(tableName)} DROP COLUMN {QuoteIdentifier(columnName)}");
        }
        
        /// <summary>
        /// Maps each type to a SQLite storage class. Decimal becomes REAL, and every type not
        /// listed, like the date and string types, becomes TEXT.
        /// </summary>
        private string GetColumnSqliteType(SqlDbType sqlType)
        {
            switch (sqlType)
            {
                case SqlDbType.Int:
                case SqlDbType.BigInt:
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt:
                case SqlDbType.Bit:
                    return "INTEGER";

                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Real:
                    return "REAL";

                case SqlDbType.DateTime:
                case SqlDbType.Date:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                    return "TEXT";

                default:
                    return "TEXT";
            }
        }

        /// <summary>
        /// Doubles embedded double quotes and treats null as empty. For example, a"b becomes
        /// "a""b".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Doubles embedded single quotes, so O'Hara becomes 'O''Hara'. Null becomes ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
