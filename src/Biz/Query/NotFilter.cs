/*
 * Negates one wrapped filter, turning it into Condition.Not of the inner condition and printing it
 * as not(inner).
 */
using System;
using VALRELIO.Runtime.EntityService.Conditions;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    internal class NotFilter : Filter
    {
        private Filter _filter;

        public Filter Filter { get { return _filter; } }

        internal NotFilter(Filter filter)
        {
            _filter = filter;
        }

        protected NotFilter(SerializationInfo info, StreamingContext context)
            :base(info, context) {}

        /// <summary>
        /// 转换为查询条件
        /// </summary>
        /// <returns></returns>
        public override Condition ToCondition()
        {
            return Condition.Not(_filter.ToCondition());
        }

        public override string ToString()
        {
            // Example: inner text 'x = 1' prints as 'not(x = 1)'.
            return "not("+_filter.ToString()+")";
        }

        /// <summary>
        /// Hides the base Clone only so that the result is typed as NotFilter.
        /// </summary>
        public new NotFilter Clone()
        {
            return (NotFilter)base.Clone();
        }

        /// <summary>
        /// A null inner filter stays null; otherwise the new NotFilter wraps the inner filter's own
        /// Clone.
        /// </summary>
        protected override Filter InnerClone()
        {
            return new NotFilter(_filter == null ? null : _filter.Clone());
        }
    }
}
