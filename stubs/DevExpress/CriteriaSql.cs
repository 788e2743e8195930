// Stand-in for DevExpress XPO's SQL generation: criteria as a MariaDB WHERE clause with parameters, property paths as
// LEFT JOINs, with SQL Server's rules (a value converted to the column's type, "= NULL" as IS NULL).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    internal sealed class SqlBuilder {
        readonly ClassMeta root;
        readonly StringBuilder joins = new StringBuilder();
        readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "", "N0" } };
        public readonly List<object> Params = new List<object>();

        public SqlBuilder(ClassMeta root) { this.root = root; }
        public string Joins => joins.ToString();

        string Param(object v) { Params.Add(v); return "@p" + (Params.Count - 1); }

        /// <summary>The column of a property path, joining the referenced tables on the way.</summary>
        public (string Sql, MemberMeta Member) Column(string path) {
            string[] parts = path.Split('.');
            ClassMeta c = root;
            string alias = "N0", prefix = "";
            for(int i = 0; ; i++) {
                MemberMeta m = c.Find(parts[i]) ?? throw new ArgumentException("No member " + parts[i] + " in " + c.Table);
                if(i == parts.Length - 1) return (alias + ".`" + m.Column + "`", m);
                if(!m.IsReference) throw new ArgumentException(parts[i] + " is not a reference in " + c.Table);
                prefix += "." + m.Name;
                if(!aliases.TryGetValue(prefix, out string next)) {
                    aliases[prefix] = next = "N" + aliases.Count;
                    joins.Append(" LEFT JOIN `" + m.Ref.Table + "` " + next + " ON " + next + ".`" + m.Ref.Key.Column + "` = " + alias + ".`" + m.Column + "`");
                }
                alias = next; c = m.Ref;
            }
        }

        public string Where(CriteriaOperator c) => c == null ? "1=1" : Expression(c, out _);

        /// <summary>SQL of a criteria node; member is the column's member when the node is a property.</summary>
        public string Expression(CriteriaOperator node, out MemberMeta member, MemberMeta context = null) {
            member = null;
            switch(node) {
                case PropertyNode p: { var col = Column(p.Path); member = col.Member; return col.Sql; }
                case ValueNode v: return Param(Values.Param(v.Value, context));
                case UnaryNode u:
                    string x = Expression(u.Operand, out _);
                    return u.Op == "NOT" ? "(NOT " + x + ")" : "(" + x + (u.Op == "ISNULL" ? " IS NULL)" : " IS NOT NULL)");
                case InNode n: {
                    string left = Expression(n.Operand, out MemberMeta m);
                    return "(" + left + " IN (" + string.Join(", ", n.Items.Select(i => Expression(i, out _, m))) + "))";
                }
                case BinaryNode b when b.Op == "AND" || b.Op == "OR":
                    return "(" + Expression(b.Left, out _) + " " + b.Op + " " + Expression(b.Right, out _) + ")";
                case BinaryNode b: {
                    // the value side takes the type of the property side
                    CriteriaOperator l = b.Left, r = b.Right;
                    if(l is ValueNode && !(r is ValueNode)) { l = b.Right; r = b.Left; }
                    string ls = Expression(l, out MemberMeta m);
                    if(r is ValueNode rv && Values.Param(rv.Value, m) == null && (b.Op == "=" || b.Op == "!="))
                        return "(" + ls + (b.Op == "=" ? " IS NULL)" : " IS NOT NULL)");
                    string rs = Expression(r, out _, m);
                    string op = b.Op;
                    if(!ReferenceEquals(l, b.Left)) op = op.Replace('<', '#').Replace('>', '<').Replace('#', '>');
                    return "(" + ls + " " + op + " " + rs + ")";
                }
                case FunctionNode f: {
                    var args = f.Args.Select(a => Expression(a, out _)).ToList();
                    switch(f.Name.ToUpperInvariant()) {
                        case "CONTAINS": return "(" + args[0] + " LIKE CONCAT('%', " + args[1] + ", '%'))";
                        case "GETYEAR": return "YEAR(" + args[0] + ")";
                        case "GETMONTH": return "MONTH(" + args[0] + ")";
                        case "MAX":
                            if(f.Args[0] is PropertyNode fp) member = Column(fp.Path).Member;
                            return f.Name.ToUpperInvariant() + "(" + args[0] + ")";
                    }
                    // This stub translates only Contains, GetYear, GetMonth and Max, and any other
                    // function name throws NotSupportedException, whereas the DevExpress criteria
                    // language also has functions such as StartsWith and Upper.
                    throw new NotSupportedException("Criteria function " + f.Name);
                }
            }
            throw new NotSupportedException("Criteria node " + node);
        }
    }
}
