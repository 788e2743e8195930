// Stand-in for DevExpress XPO: value conversions between criteria parameters, CLR members and MariaDB columns,
// with SQL Server's implicit conversions ("True" for a bool, "1" for an int key, a 1-character string for a char).
using System;
using System.Globalization;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    internal static class Values {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Converts a value to a CLR type; a value that can't be converted is returned unchanged.</summary>
        public static object To(object v, Type t) {
            if(v == null || v is DBNull) return null;
            t = Nullable.GetUnderlyingType(t) ?? t;
            if(t.IsInstanceOfType(v)) return v;
            try {
                string s = (v as string)?.Trim();
                if(t == typeof(string)) return v is IFormattable f ? f.ToString(null, Inv) : v.ToString();
                if(t == typeof(bool)) return s != null ? s == "1" || s != "0" && bool.Parse(s) : Convert.ToDecimal(v, Inv) != 0;
                if(t == typeof(char)) return s != null ? (((string)v).Length > 0 ? ((string)v)[0] : ' ') : Convert.ToChar(v, Inv);
                if(t == typeof(Guid)) return v is byte[] b ? new Guid(b) : Guid.Parse(v.ToString());
                if(t == typeof(DateTime) && s != null) return DateTime.Parse(s, Inv);
                if(v is bool bv && t.IsPrimitive) v = bv ? 1 : 0;
                return Convert.ChangeType(s ?? v, t, Inv);
            } catch(Exception) { return v; }
        }

        /// <summary>A DB value as the member's setter takes it: NULL is DateTime.MinValue for a DateTime, default for other value types.</summary>
        public static object FromDb(object v, Type t) {
            if(v is DBNull || v == null) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            return To(v, t);
        }

        /// <summary>A value as it is stored: a persistent object as its key, DateTime.MinValue as NULL, char and Guid as text.</summary>
        public static object ToDb(object v) {
            switch(v) {
                case null: return null;
                case DBNull _: return null;
                case XPLiteObject o: return ToDb(ClassMeta.Get(o.GetType()).KeyOf(o));
                case DateTime d when d == DateTime.MinValue: return null;
                case char c: return c.ToString();
                case Guid g: return g.ToString();
                default: return v;
            }
        }

        /// <summary>A criteria value compared with a member, converted to the member's stored type.</summary>
        public static object Param(object v, MemberMeta m) => ToDb(m == null || v is XPLiteObject ? v : To(v, m.StoredType));

        /// <summary>SQL Server-like ordering of two stored values (strings without regard to case); null when either is null.</summary>
        public static int? Compare(object a, object b) {
            if(a == null || b == null) return null;
            if(a is string || b is string) return string.Compare(To(a, typeof(string)) as string, To(b, typeof(string)) as string, StringComparison.OrdinalIgnoreCase);
            if(a is DateTime || b is DateTime) return To(a, typeof(DateTime)) is DateTime x && To(b, typeof(DateTime)) is DateTime y ? x.CompareTo(y) : (int?)null;
            if(a is IConvertible && b is IConvertible) return Convert.ToDecimal(a is bool x ? (x ? 1 : 0) : a, Inv).CompareTo(Convert.ToDecimal(b is bool y ? (y ? 1 : 0) : b, Inv));
            return a.Equals(b) ? 0 : 1;
        }
    }
}
