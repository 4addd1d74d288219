/*
 * Base class for binary filters that hold a left filter, a right filter and a logic operator. It
 * turns them into an And or Or condition and a parenthesized text form. Subclasses fix the
 * operator through the constructor and supply InnerClone. Serialization stores both sides and the
 * operator.
 */
using System;
using VALRELIO.Runtime.EntityService.Conditions;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
    [Serializable]
    public abstract class LogicFilter : Filter
    {

        private Filter _left;
        private Filter _right;
        private LogicOperator _operator;
        
        public Filter Left { get { return this._left; } }

        public Filter Right { get { return this._right; } }

        protected LogicFilter(Filter lhs, LogicOperator op, Filter rhs)
        {
            _left = lhs;
            _operator = op;
            _right = rhs;
        }

        public LogicOperator Operator
        {
            get { return this._operator; }
        }

        /// <summary>
        /// Both sides are converted recursively, so a nested filter tree becomes one nested
        /// condition; an operator other than And or Or yields null.
        /// </summary>
        public override Condition ToCondition()
        {
            Condition condition = null;
            switch (_operator)
            {
                case LogicOperator.And:
                    condition = Condition.And(_left.ToCondition(), _right.ToCondition());
                    break;
                case LogicOperator.Or:
                    condition = Condition.Or(_left.ToCondition(), _right.ToCondition());
                    break;
            }
            return condition;
        }

        /// <summary>
        /// Reads back the same three keys that OnGetObjectData writes.
        /// </summary>
        protected LogicFilter(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            _left = (Filter)info.GetValue("Left", typeof(Filter));
            _right = (Filter)info.GetValue("Right", typeof(Filter));
            _operator = (LogicOperator)info.GetValue("Operator", typeof(LogicOperator));
        }

        protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Left", _left);
            info.AddValue("Right", _right);
            info.AddValue("Operator", _operator);
        }


        /// <summary>
        /// Example: left 'a', operator And and right 'b' print as '(a) And (b)', with the operator
        /// shown by its enum name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0}) {1} ({2})", _left.ToString(), _operator, _right.ToString());
        }
    }
}
