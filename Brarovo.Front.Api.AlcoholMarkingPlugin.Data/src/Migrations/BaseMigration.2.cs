using System;
using System.Collections.Generic;
using System.Data;
using LinqToDB.Data;
using System.Linq;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    public abstract class BaseMigration
    {
        /// <summary>
        /// Concrete migrations put their schema steps here.
        /// </summary>
        public abstract void Execute(StorageDataContext context);

        protected void AddColumn(DataConnection context, string tableName, string columnName, System.Data.SqlDbType sqlType, string defaultValue = null)
        {
            // Получаем информацию о колонках таблицы через PRAGMA для SQLite
            var tableInfo = context.Query<dynamic>($"PRAGMA table_info('{EscapeLiteral(tableName)}')");
            // If the column is already present, the method returns before the ALTER, so a second
            // run does not fail on a duplicate column.
            if (tableInfo.Any(r => r.name == columnName))
            {
                return;
            }

            string columnType = GetColumnSqliteType(sqlType);
            // With a default, the column is added as NOT NULL DEFAULT. defaultValue is pasted in
            // as raw SQL, so a text default must carry its own quotes, e.g. "'none'", while a
            // number is plain, e.g. "0". Without a default the column is nullable.
            var sql = defaultValue != null
                ? $"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {columnType} NOT NULL DEFAULT {defaultValue}"
                : $"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {columnType}";
            context.Execute(sql);
        }
        
        protected void AlterColumn(DataConnection db, string tableName, string columnName, string newColumnDefinition)
        {
            
            db.Execute("PRAGMA journal_mode=WAL;");
            db.Execute("PRAGMA synchronous = NORMAL;");
            db.Execute("PRAGMA foreign_keys = OFF;");

            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    var columnsInfo = db.Query<dynamic>($@"PRAGMA table_info('{EscapeLiteral(tableName)}')").ToList();
                    if (columnsInfo == null || !columnsInfo.Any())
                    {
                        throw new Exception($"Таблица '{tableName}' не найдена или не удалось прочитать схему.");
                    }

                    var columnDefinitions = new List<string>();
                    var allColumnNames = new List<string>();

                    foreach (var col in columnsInfo)
                    {
                        string currentColName = col.name.ToString();
                        // Every name, including the altered column, goes into the copy list, so
                        // existing values of the altered column are carried over under its new
                        // definition.
                        allColumnNames.Add(QuoteIdentifier(currentColName));
                        
                        // The match ignores case, as SQLite identifiers do.
                        if (currentColName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Используем  newColumnDefinition
                            columnDefinitions.Add($"{QuoteIdentifier(currentColName)} {newColumnDefinition}");
                        }
                        else
                        {
                            string name = QuoteIdentifier(currentColName);
                            string type = col.type.ToString();
                            string pk = col.pk > 0 ? " PRIMARY KEY" : "";
                            string notNull = col.notnull > 0 ? " NOT NULL" : "";

                            // dflt_value holds the default's SQL text as stored, so it is appended
                            // without added quoting.
                            string defaultValue = (col.dflt_value != null) ? $" DEFAULT {col.dflt_value}" : "";

                            // A single INTEGER primary key is written bare, keeping it as the
                            // rowid alias; its NOT NULL and DEFAULT are dropped.
                            if (pk != "" && type.ToUpper() == "INTEGER")
                            {
                                columnDefinitions.Add($"{name} INTEGER PRIMARY KEY");
                            }
                            else
                            {
                                columnDefinitions.Add($"{name} {type}{pk}{notNull}{defaultValue}");
                            }
                        }
                    }

                    var columnListString = string.Join(", ", columnDefinitions);
                    var allColumnNamesString = string.Join(", ", allColumnNames);
                    // The N format gives 32 hex digits without hyphens, e.g. temp_Orders_ followed
                    // by those digits.
                    var tempTableName = string.Format("temp_{0}_{1:N}", tableName, Guid.NewGuid());

                    // Index and trigger SQL is captured before DROP TABLE, which removes them, and
                    // is replayed after the rename.
                    var schemaObjects = db.Query<string>($@"SELECT sql FROM sqlite_master WHERE tbl_name = '{EscapeLiteral(tableName)}' COLLATE NOCASE AND type IN ('index', 'trigger') AND sql IS NOT NULL").ToList();

                    // The steps must run in this order: create the copy, fill it, drop the
                    // original, then rename the copy to the original name.
                    db.Execute($@"CREATE TABLE {QuoteIdentifier(tempTableName)} ({columnListString})");
                    db.Execute($@"INSERT INTO {QuoteIdentifier(tempTableName)} ({allColumnNamesString}) SELECT {allColumnNamesString} FROM {QuoteIdentifier(tableName)}");
                    db.Execute($@"DROP TABLE {QuoteIdentifier(tableName)}");
                    db.Execute($@"ALTER TABLE {QuoteIdentifier(tempTableName)} RENAME TO {QuoteIdentifier(tableName)}");
                    foreach (var schemaSql in schemaObjects)
                    {
                        db.Execute(schemaSql);
                    }

                    transaction.Commit();

                    db.Execute("PRAGMA foreign_keys = ON;");
                }
                catch (Exception ex)
                {
                    // The rollback undoes the partial rebuild, and the original error is kept as
                    // the inner exception.
                    transaction.Rollback();
                    throw new Exception("Ошибка SQLite: " + ex.Message, ex);
                }
            }
        }


        protected void RemoveColumn(DataConnection context, string tableName, string columnName)
        {
            // Получаем информацию о колонках таблицы через PRAGMA для SQLite
            var tableInfo = context.Query<dynamic>($"PRAGMA table_info('{EscapeLiteral(tableName)}')");
            // If the column is absent, the method returns early, so removing a column twice is
            // harmless.
            if (!tableInfo.Any(r => r.name == columnName))
            {
                return;
            }

            var sql = $"ALTER TABLE {QuoteIdentifier(tableName)} DROP COLUMN {QuoteIdentifier(columnName)}";
            context.Execute(sql);
        }

        // Экранирование строкового литерала SQLite
        private static string EscapeLiteral(string value)
        {
            // Single quotes are doubled, e.g. it's becomes it''s. Null becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        // Экранирование идентификатора SQLite
        private static string QuoteIdentifier(string name)
        {
            // The name is wrapped in double quotes, and embedded quotes are doubled: my"col
            // becomes "my""col".
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        // Вспомогательный метод для преобразования SqlDbType в тип SQLite
        private string GetColumnSqliteType(System.Data.SqlDbType sqlType)
        {
            // Integer kinds, including Bit, map to INTEGER, and Decimal, Float and Real map to
            // REAL. Dates and every other type fall back to TEXT.
            switch (sqlType)
            {
                case System.Data.SqlDbType.Int:
                    return "INTEGER";
                case System.Data.SqlDbType.BigInt:
                    return "INTEGER";
                case System.Data.SqlDbType.SmallInt:
                    return "INTEGER";
                case System.Data.SqlDbType.TinyInt:
                    return "INTEGER";
                case System.Data.SqlDbType.Bit:
                    return "INTEGER";
                case System.Data.SqlDbType.Decimal:
                    return "REAL";
                case System.Data.SqlDbType.Float:
                    return "REAL";
                case System.Data.SqlDbType.Real:
                    return "REAL";
                case System.Data.SqlDbType.DateTime:
                    return "TEXT";
                case System.Data.SqlDbType.Date:
                    return "TEXT";
                case System.Data.SqlDbType.NText:
                    return "TEXT";
                case System.Data.SqlDbType.NVarChar:
                    return "TEXT";
                case System.Data.SqlDbType.VarChar:
                    return "TEXT";
                case System.Data.SqlDbType.Char:
                    return "TEXT";
                default:
                    return "TEXT";
            }
        }
    }
}
