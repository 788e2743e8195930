// Stand-in for DevExpress XPO's XPQuery<T> (LINQ): the rows of T are loaded into the session and the query runs as
// LINQ to Objects, with member access made null-safe (a null reference yields the member's default, as a SQL join would).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Xpo {
    public class XPQuery<T> : XPQueryBase<T> {
        public XPQuery(Session session) : base(new XPQueryProvider(session), null) { }
    }

    /// <summary>A query over a session: a root XPQuery or an operator applied to one.</summary>
    public class XPQueryBase<T> : IOrderedQueryable<T> {
        readonly XPQueryProvider provider;
        internal XPQueryBase(XPQueryProvider provider, Expression expression) {
            this.provider = provider;
            Expression = expression ?? Expression.Constant(this);
        }
        public Expression Expression { get; }
        public Type ElementType => typeof(T);
        public IQueryProvider Provider => provider;
        public IEnumerator<T> GetEnumerator() => provider.Run<T>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class XPQueryProvider : IQueryProvider {
        readonly Session session;
        public XPQueryProvider(Session session) { this.session = session; }

        public IQueryable<E> CreateQuery<E>(Expression expression) => new XPQueryBase<E>(this, expression);
        public IQueryable CreateQuery(Expression expression) =>
            (IQueryable)Activator.CreateInstance(typeof(XPQueryBase<>).MakeGenericType(expression.Type.GetGenericArguments().Last()),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { this, expression }, null);
        public object Execute(Expression expression) => Execute<object>(expression);

        public R Execute<R>(Expression expression) {
            // Each Execute (Count, First, Any and the like) rebuilds the query over freshly loaded
            // objects and evaluates it in memory, where the real XPQuery turns the expression into
            // criteria that the data store runs.
            Expression e = new Rewriter(session).Visit(expression);
            return ((IQueryProvider)new EnumerableQuery<R>(e)).Execute<R>(e);
        }
        internal IEnumerable<E> Run<E>(Expression expression) => new EnumerableQuery<E>(new Rewriter(session).Visit(expression)).ToList();

        /// <summary>Roots become the loaded objects (LINQ to Objects), member access becomes null-safe, and a DateTime?
        /// compared with default(DateTime) matches NULL too (DateTime.MinValue is stored as NULL).</summary>
        sealed class Rewriter : ExpressionVisitor {
            readonly Session session;
            public Rewriter(Session session) { this.session = session; }

            protected override Expression VisitConstant(ConstantExpression node) {
                if(node.Value is IQueryable q && q.Provider is XPQueryProvider) {
                    Type t = q.ElementType;
                    IList all = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
                    foreach(object o in session.GetObjects(t, null, null, 0)) all.Add(o);
                    return Expression.Constant(Queryable.AsQueryable((IEnumerable)all));
                }
                return node;
            }

            protected override Expression VisitBinary(BinaryExpression node) {
                var b = (BinaryExpression)base.VisitBinary(node);
                Expression x = IsMinValue(b.Right) ? b.Left : IsMinValue(b.Left) ? b.Right : null;
                if(x?.Type != typeof(DateTime?) || b.NodeType != ExpressionType.Equal && b.NodeType != ExpressionType.NotEqual) return b;
                Expression isNull = Expression.Equal(x, Expression.Constant(null, x.Type));
                return b.NodeType == ExpressionType.Equal ? Expression.OrElse(isNull, b) : Expression.AndAlso(Expression.Not(isNull), b);
            }
            static bool IsMinValue(Expression e) {
                while(e is UnaryExpression u && u.NodeType == ExpressionType.Convert) e = u.Operand;
                return e is ConstantExpression c && c.Value is DateTime d && d == DateTime.MinValue;
            }

            protected override Expression VisitMember(MemberExpression node) {
                Expression inner = Visit(node.Expression);
                if(inner == null || inner.Type.IsValueType || inner is ConstantExpression) return node.Update(inner);
                var tmp = Expression.Variable(inner.Type);
                return Expression.Block(new[] { tmp }, Expression.Assign(tmp, inner),
                    Expression.Condition(Expression.Equal(tmp, Expression.Constant(null, inner.Type)), Expression.Default(node.Type), node.Update(tmp)));
            }
        }
    }
}
