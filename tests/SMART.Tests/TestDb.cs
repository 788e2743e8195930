/*
 * Gives tests one MySQL database, built from the repository's SQL scripts on the first Reset in
 * the process and emptied of rows on every Reset. Reset also points XpoHelper at that database, so
 * XPO sessions and the raw commands here share it. Test parallelization is off for the whole
 * assembly because every test shares this database and the static created flag.
 */
using System;
using System.Configuration;
using System.IO;
using MySqlConnector;
using SMART.DataLayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMART.Tests
{
    /// <summary>A fresh test database for the run, emptied before each test that asks for it.</summary>
    public static class TestDb
    {
        /// <summary>
        /// SMART_TEST_DB overrides the database name; otherwise it is DevMonTest, the same name
        /// replaced in the configured connection string.
        /// </summary>
        static readonly string Name = Environment.GetEnvironmentVariable("SMART_TEST_DB") ?? "DevMonTest";
        /// <summary>
        /// Static, so only the first Reset in a process drops and rebuilds the schema; later ones
        /// only delete rows.
        /// </summary>
        static bool created;

        /// <summary>
        /// A null database opens a server-level connection, which dropping and creating the
        /// database itself requires.
        /// </summary>
        static MySqlConnection Open(string database = null)
        {
            var c = new MySqlConnection("Server=127.0.0.1;Port=3306;User ID=smart;Password=smart;AllowUserVariables=true"
                + (database == null ? "" : ";Database=" + database));
            c.Open();
            return c;
        }

        /// <summary>
        /// The empty-string default means the test database, while null connects with no database,
        /// as the drop-and-create step does.
        /// </summary>
        public static void Exec(string sql, string database = "")
        {
            using (var c = Open(database == "" ? Name : database))
            using (var cmd = new MySqlCommand(sql, c))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Creates the database once per run and deletes the rows of every table.</summary>
        public static void Reset()
        {
            if (!created)
            {
                // Dropping first means schema or rows left by an earlier run cannot survive into
                // this one.
                Exec("DROP DATABASE IF EXISTS " + Name + "; CREATE DATABASE " + Name, null);
                // Every script under 001_SMARTDataLayerDevMon/sql runs against the new database,
                // one Exec per file.
                foreach (string file in Directory.GetFiles(Path.Combine(RepoRoot, "001_SMARTDataLayerDevMon", "sql"), "*.sql"))
                    Exec(File.ReadAllText(file));
                // The configured string names DevMonTest; replacing it with Name keeps XPO on the
                // same database as these raw commands when SMART_TEST_DB is set.
                XpoHelper.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString.Replace("DevMonTest", Name);
                // A session is opened and disposed at once, so XpoHelper is used with the new
                // string before any test runs.
                XpoHelper.GetNewSession().Dispose();
                created = true;
            }
            using (var c = Open(Name))
            {
                var tables = new System.Collections.Generic.List<string>();
                // Only base tables are listed, so views never reach the DELETE below.
                using (var cmd = new MySqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = @db AND table_type = 'BASE TABLE'", c))
                {
                    cmd.Parameters.AddWithValue("@db", Name);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) tables.Add(r.GetString(0));
                }
                // IssueTypes keeps whatever rows it has; every other base table is emptied.
                foreach (var t in tables)
                    if (!t.Equals("IssueTypes", StringComparison.OrdinalIgnoreCase))
                        using (var cmd = new MySqlCommand("DELETE FROM `" + t + "`", c))
                            cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Two levels above this source file's folder, tests/SMART.Tests, so samples are found in
        /// the source tree wherever the binaries run.
        /// </summary>
        public static string RepoRoot => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));

        /// <summary>
        /// CallerFilePath fills path with this file's compile-time path.
        /// </summary>
        static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;
    }
}
