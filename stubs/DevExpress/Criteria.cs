// Stand-in for DevExpress.Data.Filtering.CriteriaOperator: the parsed criteria language (property paths, ? parameters,
// = == != <> < <= > >=, LIKE, IS [NOT] NULL, [NOT] IN, AND/&&, OR/||, NOT/!, functions and aggregates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering {
    /// <summary>
    /// ToString is not overridden in this stub, so a parsed criteria prints its node type name,
    /// while DevExpress renders it back as criteria text.
    /// </summary>
    public abstract class CriteriaOperator {
        public static CriteriaOperator Parse(string criteria, params object[] parameters) => new Parser(criteria, parameters).Parse();
        public static CriteriaOperator TryParse(string criteria, params object[] parameters) {
            try { return Parse(criteria, parameters); } catch(Exception) { return null; }
        }
    }

    internal sealed class PropertyNode : CriteriaOperator { public string Path; }
    internal sealed class ValueNode : CriteriaOperator { public object Value; }
    /// <summary>Op: = != &lt; &lt;= &gt; &gt;= LIKE AND OR.</summary>
    internal sealed class BinaryNode : CriteriaOperator { public string Op; public CriteriaOperator Left, Right; }
    /// <summary>Op: NOT, ISNULL, NOTNULL.</summary>
    internal sealed class UnaryNode : CriteriaOperator { public string Op; public CriteriaOperator Operand; }
    internal sealed class InNode : CriteriaOperator { public CriteriaOperator Operand; public List<CriteriaOperator> Items; }
    /// <summary>Functions (Contains, GetYear, GetMonth) and the aggregate Max.</summary>
    internal sealed class FunctionNode : CriteriaOperator { public string Name; public List<CriteriaOperator> Args; }

    internal sealed class Parser {
        readonly List<string> tokens = new List<string>(); // strings keep their quote, identifiers their text
        readonly object[] args;
        int pos, argIndex;

        public Parser(string text, object[] args) {
            this.args = args ?? new object[0];
            for(int i = 0; i < text.Length;) {
                char ch = text[i];
                if(char.IsWhiteSpace(ch)) { i++; continue; }
                int start = i;
                if(ch == '\'') {
                    for(i++; i < text.Length; i++) if(text[i] == '\'') { if(i + 1 < text.Length && text[i + 1] == '\'') i++; else break; }
                    i++;
                } else if(ch == '[') i = text.IndexOf(']', i) + 1;
                else if(char.IsLetterOrDigit(ch) || ch == '_') while(i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == '[' || text[i] == ']')) i++;
                else if(i + 1 < text.Length && new[] { "==", "!=", "<>", "<=", ">=", "&&", "||" }.Contains(text.Substring(i, 2))) i += 2;
                else i++;
                tokens.Add(text.Substring(start, i - start));
            }
        }

        string Peek => pos < tokens.Count ? tokens[pos] : "";
        bool Accept(params string[] any) {
            if(!any.Any(a => string.Equals(a, Peek, StringComparison.OrdinalIgnoreCase))) return false;
            pos++; return true;
        }
        void Expect(string t) { if(!Accept(t)) throw new FormatException("Criteria: expected " + t + " at '" + Peek + "'"); }

        public CriteriaOperator Parse() {
            CriteriaOperator c = Or();
            if(pos < tokens.Count) throw new FormatException("Criteria: unexpected '" + Peek + "'");
            return c;
        }
        CriteriaOperator Or() {
            CriteriaOperator l = And();
            while(Accept("OR", "||")) l = new BinaryNode { Op = "OR", Left = l, Right = And() };
            return l;
        }
        CriteriaOperator And() {
            CriteriaOperator l = Not();
            while(Accept("AND", "&&")) l = new BinaryNode { Op = "AND", Left = l, Right = Not() };
            return l;
        }
        CriteriaOperator Not() => Accept("NOT", "!") ? new UnaryNode { Op = "NOT", Operand = Not() } : Comparison();
        CriteriaOperator Comparison() {
            CriteriaOperator l = Primary();
            string op = Peek;
            if(Accept("=", "==")) return new BinaryNode { Op = "=", Left = l, Right = Primary() };
            if(Accept("!=", "<>")) return new BinaryNode { Op = "!=", Left = l, Right = Primary() };
            if(Accept("<", "<=", ">", ">=", "LIKE")) return new BinaryNode { Op = op.ToUpperInvariant(), Left = l, Right = Primary() };
            if(Accept("IS")) {
                bool not = Accept("NOT");
                Expect("NULL");
                return new UnaryNode { Op = not ? "NOTNULL" : "ISNULL", Operand = l };
            }
            bool notIn = Accept("NOT");
            if(Accept("IN")) {
                Expect("(");
                var items = new List<CriteriaOperator> { Primary() };
                while(Accept(",")) items.Add(Primary());
                Expect(")");
                CriteriaOperator inNode = new InNode { Operand = l, Items = items };
                return notIn ? new UnaryNode { Op = "NOT", Operand = inNode } : inNode;
            }
            if(notIn) throw new FormatException("Criteria: expected IN");
            return l;
        }
        CriteriaOperator Primary() {
            string t = Peek;
            if(Accept("(")) { CriteriaOperator c = Or(); Expect(")"); return c; }
            if(Accept("?")) return new ValueNode { Value = argIndex < args.Length ? args[argIndex++] : null };
            // In this stub a minus sign is accepted only before a literal or parameter, and it
            // always gives a decimal, while DevExpress accepts a minus before other operands too.
            if(Accept("-")) return new ValueNode { Value = -(decimal)Convert.ToDecimal(((ValueNode)Primary()).Value) };
            if(t == "") throw new FormatException("Criteria: unexpected end");
            pos++;
            if(t[0] == '\'') return new ValueNode { Value = t.Substring(1, t.Length - 2).Replace("''", "'") };
            // Any number with a dot becomes a decimal in this stub, while DevExpress reads 1.5 as
            // a double and needs the m suffix for a decimal.
            if(char.IsDigit(t[0]))
                return new ValueNode { Value = t.Contains('.') ? decimal.Parse(t.TrimEnd('m', 'M'), CultureInfo.InvariantCulture) : (object)(long.TryParse(t, out long n) && n <= int.MaxValue ? (int)n : (object)n) };
            if(t.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return new ValueNode();
            if(t.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || t.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return new ValueNode { Value = bool.Parse(t) };
            if(Accept("(")) {
                var fa = new List<CriteriaOperator>();
                if(!Accept(")")) { do fa.Add(Or()); while(Accept(",")); Expect(")"); }
                return new FunctionNode { Name = t, Args = fa };
            }
            if(char.IsLetter(t[0]) || t[0] == '_' || t[0] == '[') return new PropertyNode { Path = t.Replace("[", "").Replace("]", "") };
            // Date literals between # signs end up here and throw a FormatException in this stub,
            // while DevExpress parses them.
            throw new FormatException("Criteria: unexpected '" + t + "'");
        }
    }
}
