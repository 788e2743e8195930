// Stand-in for SQL Server's dialect: the raw T-SQL the code sends, rewritten for MariaDB by general rules:
// dbo. dropped, [x] → `x`, TOP n → LIMIT n, DECLARE @v T = e → SET @v = CAST(e AS T), SELECT … INTO #t → CREATE TEMPORARY
// TABLE t AS SELECT …, DROP TABLE #t → DROP TEMPORARY TABLE t, GETDATE, DATEADD, ISNULL, CONVERT(T, x),
// 'yyyy-MM-dd HH:mm:ss:fff' literals, IF … BEGIN … END → IF … THEN … END IF, and ';' between the statements of a batch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.Xpo {
    internal static class TSql {
        static readonly string[] StatementStarts = { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "DROP", "CREATE", "TRUNCATE", "IF", "BEGIN", "END" };

        public static string ToMariaDb(string sql) {
            var output = new StringBuilder();
            var blocks = new Stack<string>(); // "IF" awaiting its body, "IFBLOCK" inside BEGIN … END, "BLOCK" a plain BEGIN … END
            foreach(List<string> st in Statements(Lex(sql))) {
                string first = Word(st, 0);
                if(first == "IF") {
                    output.Append("IF " + Rewrite(st.Skip(Index(st, 0) + 1).ToList()).Trim() + " THEN\n");
                    blocks.Push("IF");
                } else if(first == "BEGIN") {
                    if(blocks.Count > 0 && blocks.Peek() == "IF") { blocks.Pop(); blocks.Push("IFBLOCK"); } else blocks.Push("BLOCK");
                } else if(first == "END") {
                    if(blocks.Count > 0 && blocks.Pop() == "IFBLOCK") output.Append("END IF;\n");
                } else {
                    output.Append(Rewrite(Statement(st)).Trim() + ";\n");
                    if(blocks.Count > 0 && blocks.Peek() == "IF") { blocks.Pop(); output.Append("END IF;\n"); }
                }
            }
            return output.ToString();
        }

        /// <summary>Tokens: whitespace and comments, 'strings', [names], `names`, words (with @ # $), and single characters.</summary>
        static List<string> Lex(string s) {
            var t = new List<string>();
            for(int i = 0; i < s.Length;) {
                int j = i + 1;
                char c = s[i];
                if(char.IsWhiteSpace(c)) while(j < s.Length && char.IsWhiteSpace(s[j])) j++;
                else if(c == '-' && j < s.Length && s[j] == '-') { j = s.IndexOf('\n', i); if(j < 0) j = s.Length; }
                else if(c == '/' && j < s.Length && s[j] == '*') j = s.IndexOf("*/", i + 2) + 2;
                else if(c == '\'' || (c == 'N' || c == 'n') && j < s.Length && s[j] == '\'') {
                    if(c != '\'') j++;
                    for(; j < s.Length; j++) if(s[j] == '\'') { if(j + 1 < s.Length && s[j + 1] == '\'') j++; else break; }
                    j++;
                } else if(c == '[') j = s.IndexOf(']', i) + 1;
                else if(c == '`') j = s.IndexOf('`', i + 1) + 1;
                else if(char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$') while(j < s.Length && (char.IsLetterOrDigit(s[j]) || "_@#$".IndexOf(s[j]) >= 0)) j++;
                t.Add(s.Substring(i, Math.Min(j, s.Length) - i));
                i = Math.Min(j, s.Length);
            }
            return t;
        }

        static bool Blank(string t) => char.IsWhiteSpace(t[0]) || t.StartsWith("--") || t.StartsWith("/*");
        static int Index(List<string> t, int n) { for(int i = 0; i < t.Count; i++) if(!Blank(t[i]) && n-- == 0) return i; return -1; }
        static string Word(List<string> t, int n) { int i = Index(t, n); return i < 0 ? "" : t[i].ToUpperInvariant(); }

        /// <summary>Splits a batch before each statement keyword at parenthesis depth 0.</summary>
        static List<List<string>> Statements(List<string> tokens) {
            var list = new List<List<string>>();
            var cur = new List<string>();
            int depth = 0, cases = 0;
            string prev = "";
            foreach(string tok in tokens) {
                string u = tok.ToUpperInvariant(), first = Word(cur, 0);
                bool split = depth == 0 && cases == 0 && StatementStarts.Contains(u) && cur.Any(x => !Blank(x) && x != ";")
                    && !(u == "SELECT" && (first == "INSERT" || first == "CREATE" || prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT"))
                    && !(u == "SET" && first == "UPDATE");
                if(split || first == "BEGIN" || first == "END" && cases == 0) {
                    if(cur.Any(x => !Blank(x) && x != ";")) list.Add(cur);
                    cur = new List<string>();
                }
                if(tok == "(") depth++;
                if(tok == ")") depth--;
                if(u == "CASE") cases++;
                if(u == "END" && cases > 0) { cases--; cur.Add(tok); prev = u; continue; }
                if(tok == ";" && depth == 0) { if(cur.Any(x => !Blank(x))) list.Add(cur); cur = new List<string>(); continue; }
                cur.Add(tok);
                if(!Blank(tok)) prev = u;
            }
            if(cur.Any(x => !Blank(x))) list.Add(cur);
            return list;
        }

        /// <summary>Statement rewrites: DECLARE, SELECT … INTO #t, DROP TABLE #t.</summary>
        static List<string> Statement(List<string> st) {
            string first = Word(st, 0);
            if(first == "DECLARE") {
                var sets = new List<string>();
                foreach(List<string> decl in SplitCommas(st.Skip(Index(st, 0) + 1).ToList())) {
                    int name = Index(decl, 0), eq = decl.IndexOf("=");
                    string type = string.Concat(decl.Skip(name + 1).Take((eq < 0 ? decl.Count : eq) - name - 1)).Trim();
                    // Each declared variable becomes a MariaDB user variable, which keeps its
                    // value for the whole connection, unlike a T-SQL local variable, whose scope
                    // ends with its batch; one declared without a value is set to NULL, as T-SQL
                    // starts it.
                    sets.Add(decl[name] + " = " + (eq < 0 ? "NULL" : "CAST(" + Rewrite(decl.Skip(eq + 1).ToList()).Trim() + " AS " + CastType(type) + ")"));
                }
                return new List<string> { "SET " + string.Join(", ", sets) };
            }
            if(first == "SELECT") {
                int depth = 0;
                for(int i = 0; i < st.Count; i++) {
                    if(st[i] == "(") depth++;
                    if(st[i] == ")") depth--;
                    if(depth == 0 && st[i].ToUpperInvariant() == "INTO") {
                        int n = i + 1; while(Blank(st[n])) n++;
                        string table = st[n];
                        var rest = st.Take(i).Concat(st.Skip(n + 1)).ToList();
                        rest.InsertRange(0, new[] { "CREATE TEMPORARY TABLE", " ", table, " ", "AS", " " });
                        return rest;
                    }
                }
            }
            if(first == "DROP" && Word(st, 1) == "TABLE" && Word(st, 2).StartsWith("#")) {
                var r = st.ToList();
                r[Index(st, 1)] = "TEMPORARY TABLE";
                return r;
            }
            return st;
        }

        static List<List<string>> SplitCommas(List<string> t) {
            var parts = new List<List<string>> { new List<string>() };
            int depth = 0;
            foreach(string tok in t) {
                if(tok == "(") depth++;
                if(tok == ")") depth--;
                if(tok == "," && depth == 0) parts.Add(new List<string>()); else parts.Last().Add(tok);
            }
            return parts;
        }

        static string CastType(string type) {
            string t = Regex.Replace(type.ToUpperInvariant(), @"\s", "");
            // A BIT cast becomes SIGNED, so a nonzero value such as 5 stays 5, whereas SQL
            // Server's conversion to bit gives 1.
            if(Regex.IsMatch(t, "^(BIG|SMALL|TINY)?INT$|^BIT$")) return "SIGNED";
            if(t.StartsWith("DECIMAL") || t.StartsWith("NUMERIC")) return t.Replace("NUMERIC", "DECIMAL");
            if(t == "DATE") return "DATE";
            if(t.Contains("DATETIME")) return "DATETIME(3)";
            if(t == "FLOAT" || t == "REAL") return "DOUBLE";
            // Any other type, such as VARCHAR(50) or NVARCHAR, becomes CHAR with no length, so the
            // value is not cut to the length that SQL Server's conversion would apply.
            return "CHAR";
        }

        /// <summary>Token rewrites of one level; parenthesised groups are rewritten recursively, a TOP becomes a LIMIT at the end of its level.</summary>
        static string Rewrite(List<string> t) {
            var sb = new StringBuilder();
            string limit = null, prev = "";
            for(int i = 0; i < t.Count; i++) {
                string tok = t[i], u = tok.ToUpperInvariant();
                int next = i + 1; while(next < t.Count && Blank(t[next])) next++;
                string nextTok = next < t.Count ? t[next] : "";
                if(Blank(tok)) { sb.Append(tok); continue; }
                if((u == "DBO" || u == "[DBO]") && nextTok == ".") { i = next; continue; }
                if(u == "TOP" && (prev == "SELECT" || prev == "DELETE" || prev == "DISTINCT")) {
                    if(nextTok == "(") { int close = Close(t, next); limit = Rewrite(t.GetRange(next + 1, close - next - 1)); i = close; }
                    else { limit = nextTok; i = next; }
                    continue;
                }
                if(tok == "(") {
                    int close = Close(t, i);
                    List<string> inner = t.GetRange(i + 1, close - i - 1);
                    List<List<string>> args = SplitCommas(inner);
                    string fn = prev;
                    i = close;
                    prev = ")";
                    string A(int k) => Rewrite(args[k]).Trim();
                    // For CONVERT only the type and the value are used; a third style argument is
                    // dropped, so the date and number formats that SQL Server picks by style
                    // number are not produced.
                    if(fn == "DATEADD") sb.Append("(" + A(2) + ", INTERVAL (" + A(1) + ") " + Part(A(0)) + ")");
                    else if(fn == "CONVERT" && args.Count >= 2) sb.Append("(" + A(1) + " AS " + CastType(A(0)) + ")");
                    else sb.Append("(" + Rewrite(inner) + ")");
                    continue;
                }
                // GETDATE becomes NOW, which without a precision returns whole seconds, whereas
                // GETDATE keeps fractions of a second.
                if(u == "DATEADD") tok = "DATE_ADD";
                else if(u == "CONVERT" && nextTok == "(") tok = "CAST";
                else if(u == "GETDATE") tok = "NOW";
                else if(u == "ISNULL" && nextTok == "(") tok = "IFNULL";
                else if(tok[0] == '[') tok = "`" + tok.Substring(1, tok.Length - 2) + "`";
                else if(tok[0] == '#') tok = tok.Substring(1);
                else if(tok[0] == '\'' && Regex.IsMatch(tok, @"^'\d{4}-\d\d-\d\d[ T]\d\d:\d\d:\d\d:\d{1,3}'$")) tok = tok.Substring(0, 20) + "." + tok.Substring(21);
                sb.Append(tok);
                prev = u;
            }
            if(limit != null) sb.Append(" LIMIT " + limit.Trim());
            return sb.ToString();
        }

        static int Close(List<string> t, int open) {
            for(int i = open, depth = 0; i < t.Count; i++) {
                if(t[i] == "(") depth++;
                if(t[i] == ")" && --depth == 0) return i;
            }
            throw new FormatException("Unbalanced parentheses in SQL");
        }

        static string Part(string p) {
            switch(p.ToUpperInvariant()) {
                case "YEAR": case "YY": case "YYYY": return "YEAR";
                case "MONTH": case "MM": case "M": return "MONTH";
                case "DAY": case "DD": case "D": return "DAY";
                case "HOUR": case "HH": return "HOUR";
                case "MINUTE": case "MI": case "N": return "MINUTE";
                case "SECOND": case "SS": case "S": return "SECOND";
                case "WEEK": case "WK": case "WW": return "WEEK";
                default: return p;
            }
        }
    }
}
