// Stand-in for DevExpress XPO's in-memory criteria evaluation (the filter of an already-loaded XPCollection), with the
// same conversions and three-valued logic as the SQL side.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    /// <summary>
    /// Evaluates a criteria tree against one loaded object by following property paths through the
    /// reflection metadata; Fit accepts the object when the criteria is null or the result is
    /// exactly true, so a null or false result counts as no match.
    /// </summary>
    internal static class CriteriaEvaluator {
        public static bool Fit(CriteriaOperator criteria, object o) => criteria == null || Eval(criteria, o, null) as bool? == true;

        /// <summary>A node's value (stored form) for an object; member is the property's member when the node is a property.</summary>
        static object Eval(CriteriaOperator node, object o, MemberMeta context) => Eval(node, o, context, out _);
        static object Eval(CriteriaOperator node, object o, MemberMeta context, out MemberMeta member) {
            member = null;
            switch(node) {
                case PropertyNode p:
                    object v = o;
                    foreach(string part in p.Path.Split('.')) {
                        if(v == null) return null;
                        member = ClassMeta.Get(v.GetType()).Find(part) ?? throw new ArgumentException("No member " + part);
                        v = member.Get(v);
                    }
                    return Values.ToDb(v);
                case ValueNode c: return Values.Param(c.Value, context);
                case UnaryNode u: {
                    object x = Eval(u.Operand, o, null);
                    return u.Op == "NOT" ? !(bool?)x : u.Op == "ISNULL" ? x == null : x != null;
                }
                case InNode n: {
                    object x = Eval(n.Operand, o, null, out MemberMeta m);
                    return x == null ? (bool?)null : n.Items.Any(i => Values.Compare(x, Eval(i, o, m)) == 0);
                }
                case BinaryNode b when b.Op == "AND": return (bool?)Eval(b.Left, o, null) & (bool?)Eval(b.Right, o, null);
                case BinaryNode b when b.Op == "OR": return (bool?)Eval(b.Left, o, null) | (bool?)Eval(b.Right, o, null);
                case BinaryNode b: {
                    CriteriaOperator l = b.Left, r = b.Right;
                    bool swap = l is ValueNode && !(r is ValueNode);
                    if(swap) { l = b.Right; r = b.Left; }
                    object a = Eval(l, o, null, out MemberMeta m), z = Eval(r, o, m);
                    if(r is ValueNode && z == null && (b.Op == "=" || b.Op == "!=")) return b.Op == "=" ? a == null : a != null;
                    if(b.Op == "LIKE") return a == null || z == null ? (bool?)null
                        : Regex.IsMatch(a.ToString(), "^" + Regex.Escape(z.ToString()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    int? cmp = Values.Compare(a, z);
                    if(cmp == null) return null;
                    int k = swap ? -cmp.Value : cmp.Value;
                    switch(b.Op) {
                        case "=": return k == 0;
                        case "!=": return k != 0;
                        case "<": return k < 0;
                        case "<=": return k <= 0;
                        case ">": return k > 0;
                        default: return k >= 0;
                    }
                }
                case FunctionNode f: {
                    var args = f.Args.Select(a => Eval(a, o, null)).ToArray();
                    if(args.Length > 0 && args[0] == null) return null;
                    string s0 = args[0] as string, s1 = args.Length > 1 ? args[1]?.ToString() : null;
                    switch(f.Name.ToUpperInvariant()) {
                        case "CONTAINS": return s1 == null ? (bool?)null : s0.IndexOf(s1, StringComparison.OrdinalIgnoreCase) >= 0;
                        case "GETYEAR": return ((DateTime)args[0]).Year;
                        case "GETMONTH": return ((DateTime)args[0]).Month;
                    }
                    // This stub evaluates only Contains, GetYear and GetMonth, and any other
                    // function name throws, whereas the DevExpress criteria language also offers
                    // functions such as StartsWith, Len and Upper.
                    throw new NotSupportedException("Criteria function " + f.Name);
                }
            }
            throw new NotSupportedException("Criteria node " + node);
        }
    }
}
