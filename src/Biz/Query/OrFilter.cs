/*
 * A logic filter that joins two filters with Or; its Clone returns an OrFilter whose sides are
 * copied through InnerClone.
 */
using System;
using VALRELIO.Runtime.EntityService.Conditions;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    internal class OrFilter : LogicFilter
    {
        internal OrFilter(Filter lhs, Filter rhs)
            : base(lhs, LogicOperator.Or, rhs)
        { }

        protected OrFilter(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public new OrFilter Clone()
        {
            return (OrFilter)base.Clone();
        }

        protected override Filter InnerClone()
        {
            // A null side stays null, and each non-null side is replaced by its own Clone in the
            // new OrFilter.
            return new OrFilter(Left == null ? null : Left.Clone(), Right == null ? null : Right.Clone());
        }
    }
}
