using System.Linq.Expressions;

namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Joins filter expressions so they stay translatable to SQL (InvoiceService.GetListInvoices).
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Both conditions must hold: the second lambda's parameter is replaced by the first's and
        /// the bodies are joined with AndAlso.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var body = new ReplaceParameter(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body!), left.Parameters);
        }

        private class ReplaceParameter : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ReplaceParameter(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : base.VisitParameter(node);
        }
    }
}
