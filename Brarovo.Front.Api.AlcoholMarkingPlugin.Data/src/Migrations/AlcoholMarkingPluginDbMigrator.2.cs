/*
 * Copies data from a SQL Server Compact database into an SQLite database whose tables already
 * exist. Migrate takes the table list from the SQLite schema and reads every row of each table
 * from the old database under the same name. Each table that has rows is inserted inside its own
 * transaction. Column values come first from the old row, then from SQLite column defaults found
 * by GetTableDefaults, then from a fallback chosen by type, and are normalized before binding.
 * Tables that cannot be read are logged and skipped, but insert errors are not caught.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using LinqToDB;
using LinqToDB.DataProvider.SQLite;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    public class AlcoholMarkingPluginDbMigrator
    {
        /// <summary>
        /// Resolved from the container only on first use, so constructing the migrator does not
        /// need the logger to be registered yet.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private readonly string sqlCeConnectionString;
        private readonly string sqliteConnectionString;

        /// <summary>
        /// Only stores the connection strings; no connection is opened until Migrate runs.
        /// </summary>
        public AlcoholMarkingPluginDbMigrator(string sqlCeConnectionString, string sqliteConnectionString)
        {
            this.sqlCeConnectionString = sqlCeConnectionString;
            this.sqliteConnectionString = sqliteConnectionString;
        }

        public void Migrate()
        {
            // Drops pooled SQLite connections so the migration starts on freshly opened
            // connections.
            SQLiteConnection.ClearAllPools();

            using var sqlCeDb = new DataConnection(new DataOptions().UseConnectionString("SqlCe", sqlCeConnectionString));
            using var sqliteDb = new DataConnection(new DataOptions().UseSQLite(sqliteConnectionString));

            log.Value.Info("Opened connections to both databases.");
            
            // WAL mode is stored in the database file and stays after this connection closes,
            // while synchronous = NORMAL applies only to this connection.
            sqliteDb.Execute("PRAGMA journal_mode = WAL;");
            sqliteDb.Execute("PRAGMA synchronous = NORMAL;");
            
            // The target schema decides what is copied: tables that exist only in the old database
            // are never read.
            var tables = sqliteDb.DataProvider.GetSchemaProvider().GetSchema(sqliteDb).Tables
                .Where(t => !t.IsView && !t.TableName.StartsWith("MSys"))
                .ToList();

            log.Value.Info("Starting read tables from new db");

            foreach (var table in tables)
            {
                var tableName = table.TableName;
                var columns = table.Columns.Select(c => c.ColumnName).ToList();

                log.Value.Info($"Table: '{tableName}', columns: '{string.Join("', '", columns)}'");

                var rows = new List<Dictionary<string, object>>();
                
                // Any failure while reading, such as a table missing from the old database, skips
                // the whole table and discards rows already read from it.
                try
                {
                    var selectSql = $"SELECT * FROM [{tableName}]";
                    using (var dataReader = sqlCeDb.ExecuteReader(selectSql))
                    {
                        var reader = dataReader.Reader;
                        
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // Case-insensitive keys let a column match even when its name is
                                // cased differently in the two databases.
                                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    row[reader.GetName(i)] = reader.GetValue(i);
                                }
                                rows.Add(row);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Value.Error($"Table not found in old database, skipping: '{tableName}'. Exception: {(string.IsNullOrEmpty(ex.InnerException?.Message) ? "none" : (object)ex.InnerException)}");
                    continue;
                }

                // Empty tables are skipped before a transaction is opened.
                if (rows.Count == 0)
                    continue;

                log.Value.Info($"Starting data migration of table '{tableName}' with rows count: '{rows.Count}'");
                
                // One transaction per table. If an insert throws, the exception leaves Migrate and
                // the uncommitted transaction is rolled back on dispose, while tables committed
                // earlier stay migrated.
                using var transaction = sqliteDb.BeginTransaction();
                
                var tableDefaults = GetTableDefaults(sqliteDb, tableName);

                // Identity columns are left out, so SQLite generates them and the old key values
                // are not copied.
                var columnsToInsert = table.Columns.Where(c => !c.IsIdentity).ToList();
                var columnList = string.Join(", ", columnsToInsert.Select(c => "[" + c.ColumnName + "]"));
                var paramList = string.Join(", ", columnsToInsert.Select(c => "@" + c.ColumnName));
                // Parameter names mirror column names, e.g. columns Id (identity) and Code give
                // INSERT INTO [T] ([Code]) VALUES (@Code).
                var insertSql = $"INSERT INTO [{tableName}] ({columnList}) VALUES ({paramList})";

                foreach (var rowDict in rows)
                {
                    // The value for each column is chosen in order: a non-null old value, then the
                    // SQLite default, then DBNull for nullable columns, then a type-based value.
                    var parameters = columnsToInsert.Select(col =>
                    {
                        var colName = col.ColumnName;
                        object val;

                        // 1. Try to get value from the old database
                        if (rowDict.TryGetValue(colName, out var fileVal) && 
                            fileVal != null && 
                            fileVal != DBNull.Value)
                        {
                            val = fileVal;
                        }
                        else
                        {
                            // 2. If the old database has no value, look for DEFAULT in SQLite
                            if (tableDefaults.TryGetValue(colName, out var defaultValStr))
                            {
                                // Converts the cleaned default text to the column's CLR type, e.g.
                                // "0" for an int column becomes 0. Types ChangeType cannot produce
                                // from a string, such as Guid, throw and keep the string.
                                try 
                                {
                                    // Convert to the column type
                                    val = Convert.ChangeType(defaultValStr, col.SystemType);
                                }
                                catch
                                {
                                    // If conversion fails, try raw string
                                    val = defaultValStr;
                                }
                            }
                            else
                            {
                                // 3. No default either. 
                                // If NULL is not allowed, try to create an empty value
                                if (col.IsNullable)
                                {
                                    val = DBNull.Value;
                                }
                                else
                                {
                                    // Field NOT NULL without data and without default.
                                    var t = col.SystemType;
                                    // NOT NULL columns with no data and no default get a filler:
                                    // an empty string, the current local time, an empty Guid, or
                                    // the type's default (0 for int, false for bool, which becomes
                                    // 0 below).
                                    if (t == typeof(string)) val = string.Empty;
                                    else if (t == typeof(DateTime)) val = DateTime.Now;
                                    else if (t == typeof(Guid)) val = Guid.Empty;
                                    else if (t.IsValueType) val = Activator.CreateInstance(t);
                                    else val = DBNull.Value; // Let DB error if unsolvable
                                }
                            }
                        }

                        // --- VALUE NORMALIZATION ---
                        if (val is Guid g) 
                        {
                            // Guids are stored as lowercase hyphenated text.
                            val = g.ToString().ToLower();
                        }
                        else if (val is bool b)
                        {
                            // Booleans become 1 or 0, and enums become their Int32 value below.
                            val = b ? 1 : 0;
                        }
                        else if (val != null && val.GetType().IsEnum)
                        {
                            val = Convert.ToInt32(val);
                        }
                        else if (val is string s)
                        {
                            // Trimming applies to every string, including copied data and
                            // defaults.
                            val = s.Trim();
                        }

                        var isString = val is string;
                        
                        // Strings are bound as NVarChar; other values use Undefined so the
                        // provider infers the type.
                        return new DataParameter(
                            "@" + colName, 
                            val ?? DBNull.Value,
                            isString ? DataType.NVarChar : DataType.Undefined 
                        );
                    }).ToArray();

                    // One INSERT per row, all inside the table's transaction.
                    sqliteDb.Execute(insertSql, parameters);
                }

                transaction.Commit();

                log.Value.Info($"Successfully finished data migration of table: '{tableName}', with rows count: '{rows.Count}'");
            }
        }
		
	    private Dictionary<string, object> GetTableDefaults(DataConnection db, string tableName)
        {
            var defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var sql = $"PRAGMA table_info([{tableName}])";
            
            var columns = db.Query<dynamic>(sql).ToList();
            
            foreach (var col in columns)
            {
                string name = col.name;
                string dfltValue = col.dflt_value?.ToString(); // SQLite returns defaults as string (e.g. "100" or "'text'")
                
                if (!string.IsNullOrEmpty(dfltValue))
                {
                    // Clean quotes if present (e.g. 'text' -> text)
                    defaults[name] = dfltValue.Trim('\'', '(', ')', ' '); 
                }
            }
            return defaults;
        }
    }
}
