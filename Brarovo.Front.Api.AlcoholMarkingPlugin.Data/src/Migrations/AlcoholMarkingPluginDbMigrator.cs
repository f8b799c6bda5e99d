/*
 * Copies rows from a SQL Server Compact database into a SQLite database whose tables already
 * exist, one table at a time. Migrate opens both connections, or uses the two passed to the
 * internal constructor, and hands them to MigrateInternal. MigrateInternal takes its table list
 * from the SQLite schema and reads each table's source rows into memory. It then inserts them into
 * the target inside one transaction per table. Missing values are filled from the target column's
 * SQLite default, then NULL, then a per-type zero value, and every value is normalized for SQLite
 * before binding.
 */
using LinqToDB;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    public class AlcoholMarkingPluginDbMigrator
    {
        /// <summary>
        /// Used only for its logger.
        /// </summary>
        private readonly IAlcoholMarkingPluginDbMigratorDependencies deps;

        private readonly string sqlCeConnectionString;

        private readonly string sqliteConnectionString;

        /// <summary>
        /// Set only by the internal constructor. When both are set, Migrate uses them and does not
        /// dispose them, so the caller owns their lifetime.
        /// </summary>
        private readonly DataConnection _testSource;
        private readonly DataConnection _testTarget;

        public AlcoholMarkingPluginDbMigrator(
            string sqlCeConnectionString,
            string sqliteConnectionString,
            IAlcoholMarkingPluginDbMigratorDependencies deps)
        {
            this.deps = deps;
            this.sqlCeConnectionString = sqlCeConnectionString;
            this.sqliteConnectionString = sqliteConnectionString;
        }

        /// <summary>
        /// Leaves both connection strings null, so Migrate depends on both connections being
        /// non-null here.
        /// </summary>
        internal AlcoholMarkingPluginDbMigrator(
            DataConnection source,
            DataConnection target,
            IAlcoholMarkingPluginDbMigratorDependencies deps)
        {
            this.deps = deps;
            _testSource = source;
            _testTarget = target;
        }

        public void Migrate()
        {
            // Clears pooled SQLite connections before any work, on both the injected and the
            // connection-string paths.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            if (_testSource != null && _testTarget != null)
            {
                MigrateInternal(_testSource, _testTarget);
                return;
            }

            // Both connections are disposed when MigrateInternal returns or throws.
            using (var sourceConnection = new DataConnection(new LinqToDB.DataOptions().UseConnectionString("SqlCe", this.sqlCeConnectionString)))
            using (var targetConnection = new DataConnection(new LinqToDB.DataOptions().UseSQLite(this.sqliteConnectionString)))
            {
                MigrateInternal(sourceConnection, targetConnection);
            }
        }

        private void MigrateInternal(DataConnection source, DataConnection target)
        {
            deps.Log.Value.Info("Opened connections to both databases.");

            // Switches the target to write-ahead logging and relaxes fsync frequency, which speeds
            // up the many single-row inserts below.
            target.Execute("PRAGMA journal_mode = WAL;");
            target.Execute("PRAGMA synchronous = NORMAL;");

            // The table list comes from the target, not the source, so source tables absent from
            // SQLite are never read. Views and names starting with "MSys" are excluded.
            var allTables = target.DataProvider
                .GetSchemaProvider()
                .GetSchema(target)
                .Tables
                .Where(t => !t.IsView && !t.TableName.StartsWith("MSys"))
                .ToList();

            deps.Log.Value.Info("Starting read tables from new db");

            foreach (var table in allTables)
            {
                var tableName = table.TableName;

                // These names are used only for the log line. The insert columns are chosen later
                // from the same table.Columns.
                var columns = table.Columns
                    .Select(c => c.ColumnName)
                    .ToList();

                deps.Log.Value.Info($"Table: '{tableName}', columns: '{string.Join("', '", columns)}'");

                // The whole table is buffered in memory before any insert. This lets the identity
                // check below inspect every row.
                List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

                try
                {
                    // Any failure of this query skips the table, not just a missing table.
                    using (var reader = source.ExecuteReader($"SELECT * FROM [{tableName}]"))
                    {
                        var rdr = reader.Reader;
                        if (rdr != null)
                        {
                            while (rdr.Read())
                            {
                                // Keys are case-insensitive, so a target column finds its source
                                // value even when the two names differ in case.
                                var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                                for (int i = 0; i < rdr.FieldCount; i++)
                                {
                                    dict[rdr.GetName(i)] = rdr.GetValue(i);
                                }
                                rows.Add(dict);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the inner exception, or "none" when it is absent or has an empty
                    // message. The outer message is not logged.
                    deps.Log.Value.Error($"Table not found in old database, skipping: '{tableName}'. Exception: {(string.IsNullOrEmpty(ex.InnerException?.Message) ? (object)"none" : ex.InnerException)}");
                    continue;
                }

                // An empty source table opens no transaction and leaves the target table
                // untouched.
                if (rows.Count == 0)
                    continue;

                deps.Log.Value.Info($"Starting data migration of table '{tableName}' with rows count: '{rows.Count}'");

                // An exception from any insert leaves this transaction uncommitted and propagates
                // out of Migrate. Tables already committed stay migrated.
                using (var transaction = target.BeginTransaction())
                {
                    var tableDefaults = GetTableDefaults(target, tableName);
                    // Identity columns keep their source values when every source row has one, so
                    // references from other tables stay valid; otherwise SQLite assigns them.
                    var targetColumns = table.Columns
                        .Where(c => !c.IsIdentity || rows.All(r => r.TryGetValue(c.ColumnName, out object idv) && idv != null && idv != DBNull.Value))
                        .ToList();
                    // Example: columns Id and Name in table T give "INSERT INTO [T] ([Id], [Name])
                    // VALUES (@Id, @Name)". The same SQL is reused for every row.
                    var insertColumns = string.Join(", ", targetColumns.Select(c => $"[{c.ColumnName}]"));
                    var insertValues = string.Join(", ", targetColumns.Select(c => $"@{c.ColumnName}"));
                    var insertSql = $"INSERT INTO [{tableName}] ({insertColumns}) VALUES ({insertValues})";

                    foreach (var rowDict in rows)
                    {
                        var parameters = targetColumns.Select(col =>
                        {
                            var colName = col.ColumnName;
                            object value;

                            // A present, non-null source value is used as is. Null, DBNull or a
                            // missing key falls through to the fallbacks.
                            if (rowDict.TryGetValue(colName, out object o) && o != null && o != DBNull.Value)
                            {
                                value = o;
                            }
                            else
                            {
                                if (tableDefaults.TryGetValue(colName, out object def))
                                {
                                    try
                                    {
                                        // The default is text, so it is converted to the column's
                                        // CLR type; for example, "0" becomes int 0 for an int
                                        // column. When conversion fails, such as CURRENT_TIMESTAMP
                                        // for a DateTime column, the raw text is bound instead.
                                        value = Convert.ChangeType(def, col.SystemType);
                                    }
                                    catch
                                    {
                                        value = def;
                                    }
                                }
                                else if (col.IsNullable)
                                {
                                    value = DBNull.Value;
                                }
                                else
                                {
                                    // Reached only for a non-nullable column with no default. It
                                    // gets a type-specific placeholder so the NOT NULL constraint
                                    // is met.
                                    var t = col.SystemType;

                                    if (t == typeof(string))
                                        value = string.Empty;
                                    else if (t == typeof(DateTime))
                                        value = DateTime.Now;
                                    else if (t == typeof(Guid))
                                        value = Guid.Empty;
                                    else if (t.IsValueType)
                                    {
                                        switch (t)
                                        {
                                            case Type ti when ti == typeof(int): value = 0; break;
                                            case Type tl when tl == typeof(long): value = 0L; break;
                                            case Type td when td == typeof(decimal): value = 0m; break;
                                            case Type tf when tf == typeof(float): value = 0f; break;
                                            case Type td2 when td2 == typeof(double): value = 0d; break;
                                            case Type ts when ts == typeof(short): value = (short)0; break;
                                            case Type tby when tby == typeof(byte): value = (byte)0; break;
                                            case Type tch when tch == typeof(char): value = '\0'; break;
                                            case Type tui when tui == typeof(uint): value = 0u; break;
                                            case Type tul when tul == typeof(ulong): value = 0ul; break;
                                            case Type tus when tus == typeof(ushort): value = (ushort)0; break;
                                            case Type tsb when tsb == typeof(sbyte): value = (sbyte)0; break;
                                            case Type tbool when tbool == typeof(bool): value = false; break;
                                            case Type tdt when tdt == typeof(DateTime): value = DateTime.MinValue; break;
                                            case Type tguid when tguid == typeof(Guid): value = Guid.Empty; break;
                                            case Type tts when tts == typeof(TimeSpan): value = TimeSpan.Zero; break;
                                            // Any other value type throws here, which aborts the
                                            // current table's transaction and the whole migration.
                                            default: throw new NotSupportedException("Неизвестный value type для миграции: " + t.FullName);
                                        }
                                    }
                                    else
                                        value = DBNull.Value;
                                }
                            }

                            // Guids are stored as lowercase text, for example
                            // "3F2504E0-4F89-11D3-9A0C-0305E82C3301" becomes
                            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301".
                            if (value is Guid guid)
                            {
                                value = guid.ToString().ToLower();
                            }
                            else if (value is bool b)
                            {
                                // Booleans become the integers 1 and 0.
                                value = b ? 1 : 0;
                            }
                            else if (value != null && value.GetType().IsEnum)
                            {
                                // Enums are bound as their Int32 value.
                                value = Convert.ToInt32(value);
                            }
                            else if (value is string s)
                            {
                                // Trims leading and trailing whitespace from every string,
                                // including source values and defaults.
                                value = s.Trim();
                            }

                            // Strings, which now include converted Guids, are bound as NVarChar.
                            // Other values leave the type to the provider.
                            return new DataParameter
                            {
                                Name = $"@{colName}",
                                Value = value ?? DBNull.Value,
                                DataType = value is string ? DataType.NVarChar : DataType.Undefined
                            };
                        }).ToArray();
                        // One INSERT is executed per buffered row, all within the table's
                        // transaction.
                        target.Execute(insertSql, parameters);
                    }

                    // Commits only after every row of the table has been inserted.
                    transaction.Commit();
                    deps.Log.Value.Info($"Successfully finished data migration of table: '{tableName}', with rows count: '{rows.Count}'");
                }
            }
        }

        /// <summary>
        /// Reads column defaults for a SQLite table and strips their SQL quoting.
        /// </summary>
        private Dictionary<string, object> GetTableDefaults(
            DataConnection db,
            string tableName)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var defaults = db.Query<dynamic>(
                $"PRAGMA table_info([{tableName}])"
            ).ToList();

            foreach (var col in defaults)
            {
                string name = col.name;
                // dflt_value is null for columns without a default. Those columns, and empty
                // defaults, are left out of the result.
                string dflt = col.dflt_value?.ToString();
                if (!string.IsNullOrEmpty(dflt))
                {
                    // Strips quotes, parentheses and spaces from both ends; for example, "'abc'"
                    // becomes "abc" and "(0)" becomes "0". Inner characters are kept.
                    result[name] = dflt
                        .Trim('\'', '(', ')', ' ');
                }
            }
            return result;
        }
    }
}
