/*
 * Builds one shared thread-safe XPO data layer on first use and hands out new Session or
 * UnitOfWork objects bound to it. ConnectionString must be set before the first call, because the
 * layer is cached after that.
 */
namespace SMART.DataLayer {
    using System.Reflection;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Xpo.Exceptions;
    using DevExpress.Xpo.Metadata;

    public class XpoHelper {
        public static string ConnectionString { get; set; }
        public static Session GetNewSession() {
            return new Session(DataLayer);
        }
        public static UnitOfWork GetNewUnitOfWork() {
            return new UnitOfWork(DataLayer);
        }

        private static IDataLayer DataLayer {
            get {
                // Double-checked locking on a volatile field builds the layer once. If
                // GetDataLayer throws, the field stays null and the next call retries.
                if(ReferenceEquals(fDataLayer, null)) {
                    lock(lockObject) {
                        if(ReferenceEquals(fDataLayer, null)) {
                            fDataLayer = GetDataLayer();
                        }
                    }
                }
                return fDataLayer;
            }
        }

        static readonly object lockObject = new object();

        static volatile IDataLayer fDataLayer;
        private static IDataLayer GetDataLayer() {
            XpoDefault.Session = null;
            DevExpress.Xpo.Metadata.XPDictionary dict = new ReflectionDictionary();

            // DatabaseAndSchema lets XPO create the database and any missing tables.
            IDataStore store = XpoDefault.GetConnectionProvider(ConnectionString, AutoCreateOption.DatabaseAndSchema);

            // Load the persistent classes.
            dict.GetDataStoreSchema(typeof(DevMon.Devices).Assembly);

            return new ThreadSafeDataLayer(dict, store);
        }
    }
}
