/*
 * A logic filter that joins two filters with And; its Clone copies both sides through InnerClone.
 */
using System;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    internal class AndFilter : LogicFilter
    {
        internal AndFilter(Filter lhs, Filter rhs)
            : base(lhs, LogicOperator.And, rhs)
        { }

        protected AndFilter(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public new AndFilter Clone()
        {
            return (AndFilter)base.Clone();
        }

        protected override Filter InnerClone()
        {
            // A null side stays null, and each non-null side is replaced by its own Clone in the
            // new AndFilter.
            return new AndFilter(Left == null ? null : Left.Clone(), Right == null ? null : Right.Clone());
        }
    }
}
