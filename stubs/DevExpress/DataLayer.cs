// Stand-in for DevExpress XPO's data layer bootstrap (XpoDefault, IDataStore, IDataLayer, ThreadSafeDataLayer):
// a SQL Server connection string reaches MariaDB through MySqlConnector.
using System;
using System.Data.Common;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB {
    /// <summary>
    /// XpoDefault here always returns a MariaDbStore reached through MySqlConnector and rewrites a
    /// SQL Server style connection string into a MariaDB one on port 3306, whereas DevExpress
    /// chooses the provider from the connection string's XpoProvider key.
    /// </summary>
    public enum AutoCreateOption { DatabaseAndSchema, SchemaOnly, None, SchemaAlreadyExists }
    public enum SortingDirection { Ascending, Descending }
    public interface IDataStore { AutoCreateOption AutoCreateOption { get; } }
}

namespace DevExpress.Xpo {
    public interface IDataLayer : IDisposable { XPDictionary Dictionary { get; } }

    /// <summary>Thread-safe: every operation opens its own pooled connection.</summary>
    public class ThreadSafeDataLayer : IDataLayer {
        internal readonly MariaDbStore Store;
        public XPDictionary Dictionary { get; }
        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider) {
            Dictionary = dictionary; Store = (MariaDbStore)provider;
            foreach(ClassMeta c in dictionary.Classes) Store.EnsureSchema(c);
        }
        public void Dispose() { }
    }

    public static class XpoDefault {
        public static IDataLayer DataLayer { get; set; }
        public static Session Session { get; set; }
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption) =>
            new MariaDbStore(ToMariaDb(connectionString), autoCreateOption);
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption, out IDisposable[] objectsToDisposeOnDisconnect) {
            objectsToDisposeOnDisconnect = new IDisposable[0];
            return GetConnectionProvider(connectionString, autoCreateOption);
        }
        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption) =>
            new ThreadSafeDataLayer(new ReflectionDictionary(), GetConnectionProvider(connectionString, autoCreateOption));

        /// <summary>An XPO/SqlClient connection string (XpoProvider=…;data source=H;user id=U;password=P;initial catalog=D) as MariaDB's, port 3306.</summary>
        static string ToMariaDb(string cs) {
            var src = new DbConnectionStringBuilder { ConnectionString = cs };
            var dst = new MySqlConnector.MySqlConnectionStringBuilder { Port = 3306, AllowUserVariables = true };
            foreach(string key in src.Keys) {
                string v = src[key].ToString();
                switch(key.Replace(" ", "").ToLowerInvariant()) {
                    case "datasource": case "server": case "address": case "addr": case "host":
                        v = v.Replace("tcp:", "").Split('\\')[0];
                        string[] hp = v.Split(',');
                        dst.Server = hp[0] == "." || hp[0] == "(local)" ? "127.0.0.1" : hp[0];
                        if(hp.Length > 1 && hp[1] != "1433") dst.Port = uint.Parse(hp[1]);
                        break;
                    case "userid": case "uid": case "user": case "username": dst.UserID = v; break;
                    case "password": case "pwd": dst.Password = v; break;
                    case "initialcatalog": case "database": dst.Database = v; break;
                    case "port": dst.Port = uint.Parse(v); break;
                }
            }
            return dst.ConnectionString;
        }
    }
}
