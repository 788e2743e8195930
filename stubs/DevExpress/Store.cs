// Stand-in for DevExpress XPO's MS SQL connection provider: MariaDB through MySqlConnector; creates the database,
// the tables and missing columns from the persistent classes, and runs commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using MySqlConnector;

namespace DevExpress.Xpo {
    internal sealed class MariaDbStore : IDataStore {
        readonly string connectionString;
        readonly ConcurrentDictionary<Type, bool> ready = new ConcurrentDictionary<Type, bool>();
        public AutoCreateOption AutoCreateOption { get; }

        public MariaDbStore(string connectionString, AutoCreateOption option) {
            this.connectionString = connectionString; AutoCreateOption = option;
            var b = new MySqlConnectionStringBuilder(connectionString);
            if(option == AutoCreateOption.DatabaseAndSchema && !string.IsNullOrEmpty(b.Database)) {
                string db = b.Database; b.Database = "";
                using(var cn = new MySqlConnection(b.ConnectionString)) {
                    cn.Open();
                    Command(cn, null, "CREATE DATABASE IF NOT EXISTS `" + db + "` CHARACTER SET utf8mb4", null).ExecuteNonQuery();
                }
            }
        }

        public MySqlConnection Open() {
            var cn = new MySqlConnection(connectionString);
            cn.Open();
            return cn;
        }

        public static MySqlCommand Command(MySqlConnection cn, MySqlTransaction tx, string sql, IList<object> args) {
            var cmd = new MySqlCommand(sql, cn, tx) { CommandTimeout = 600 };
            for(int i = 0; args != null && i < args.Count; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>All rows of a query, read at once.</summary>
        public List<object[]> Rows(string sql, IList<object> args) {
            var rows = new List<object[]>();
            using(var cn = Open())
            using(var r = Command(cn, null, sql, args).ExecuteReader())
                while(r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            return rows;
        }

        /// <summary>Creates the table of a class, or adds the columns it lacks (once per class).</summary>
        public void EnsureSchema(ClassMeta c) {
            if(ready.ContainsKey(c.Type) || AutoCreateOption != AutoCreateOption.DatabaseAndSchema && AutoCreateOption != AutoCreateOption.SchemaOnly) return;
            lock(ready) {
                if(ready.ContainsKey(c.Type)) return;
                var cols = c.Columns.Select(m => "`" + m.Column + "` " + ColumnType(m) + (m.IsKey ? " NOT NULL" : " NULL") + (m.Identity ? " AUTO_INCREMENT" : "")).ToList();
                if(c.Deferred) cols.Add("`GCRecord` INT NULL");
                using(var cn = Open()) {
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using(var r = Command(cn, null, "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND LOWER(TABLE_NAME) = LOWER(@p0)", new object[] { c.Table }).ExecuteReader())
                        while(r.Read()) existing.Add(r.GetString(0));
                    if(existing.Count == 0)
                        Command(cn, null, "CREATE TABLE IF NOT EXISTS `" + c.Table + "` (" + string.Join(", ", cols)
                            + ", PRIMARY KEY (" + string.Join(", ", c.Keys.Select(k => "`" + k.Column + "`")) + ")"
                            + string.Concat(c.Columns.Where(m => m.IsReference).Select(m => ", INDEX (`" + m.Column + "`)")) + ") ENGINE=InnoDB", null).ExecuteNonQuery();
                    else
                        foreach(string col in cols.Where(d => !existing.Contains(d.Substring(1, d.IndexOf('`', 1) - 1))))
                            Command(cn, null, "ALTER TABLE `" + c.Table + "` ADD COLUMN " + col, null).ExecuteNonQuery();
                }
                ready[c.Type] = true;
            }
        }

        static string ColumnType(MemberMeta m) {
            if(m.IsReference) return ColumnType(m.Ref.Key).Replace(" AUTO_INCREMENT", "");
            Type t = m.StoredType;
            if(t == typeof(string)) return m.Size <= 0 || m.Size > 4000 ? "LONGTEXT" : m.Size > 500 ? "TEXT" : "VARCHAR(" + m.Size + ")";
            if(t == typeof(int)) return "INT";
            if(t == typeof(long)) return "BIGINT";
            if(t == typeof(short)) return "SMALLINT";
            if(t == typeof(byte)) return "TINYINT UNSIGNED";
            if(t == typeof(bool)) return "TINYINT(1)";
            if(t == typeof(decimal)) return "DECIMAL(28,8)";
            if(t == typeof(double)) return "DOUBLE";
            if(t == typeof(float)) return "FLOAT";
            if(t == typeof(DateTime)) return "DATETIME(3)";
            if(t == typeof(char)) return "CHAR(1)";
            // Guids are stored as 36-character text, unlike XPO's SQL Server provider, which uses
            // uniqueidentifier columns, so comparing and ordering such a column here follows text
            // order.
            if(t == typeof(Guid)) return "CHAR(36)";
            if(t == typeof(byte[])) return "LONGBLOB";
            throw new NotSupportedException("Column type " + t + " of " + m.Owner.Table + "." + m.Name);
        }
    }
}
