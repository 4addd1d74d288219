/*
 * Carries a raw condition expression with optional named parameters and turns it into
 * Condition.Raw. The public constructor runs the injection check when asked to, and the flag is
 * kept, serialized and passed on in ToCondition. The parameter dictionary is copied on the way in,
 * on the way out through Parameters, and on clone, so callers get their own copies.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Conditions.Uitls;

namespace VALRELIO.Runtime.Biz.Query
{
    [System.Serializable]
    internal class RawExpressionFilter : Filter
    {
        private string _expression;
        private Dictionary<string, object> _parameters;
        private bool _needCheckingInjection;

        #region common props

        public string Expression
        {
            get { return _expression; }
        }

        public IDictionary<string, object> Parameters
        {
            get
            {
                // Returns null when no parameters were given; otherwise it returns a new copy, so
                // the caller's edits do not reach this filter.
                return _parameters != null ? new Dictionary<string, object>(_parameters) : null;
            }
        }

        #endregion

        public RawExpressionFilter(string rawExpression, bool needCheckingInjection)
            : this(rawExpression, null, needCheckingInjection)
        {
        }

        public RawExpressionFilter(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection)
        {
            if (needCheckingInjection)
                ConditionUtils.CheckingInjection(rawExpression);

            _expression = rawExpression;
            // Copying here means later changes to the caller's dictionary do not affect this
            // filter.
            _parameters = parameters == null ? null : new Dictionary<string, object>(parameters);
            _needCheckingInjection = needCheckingInjection;
        }

        #region ISerializable

        /// <summary>
        /// The stored values are restored directly, without running the injection check again.
        /// </summary>
        protected RawExpressionFilter(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _expression = info.GetString("Expression");
            _parameters = (Dictionary<string, object>)info.GetValue("Parameters", typeof(Dictionary<string, object>));
            _needCheckingInjection = info.GetBoolean("NeedCheckingInjection");
        }

        protected override void OnGetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Expression", _expression);
            info.AddValue("Parameters", _parameters);
            info.AddValue("NeedCheckingInjection", _needCheckingInjection);
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Deep copy simpleFilter and its operands
        /// </summary>
        /// <returns></returns>
        public RawExpressionFilter Clone()
        {
            // Narrows the result of the base Clone to this type.
            return (RawExpressionFilter)base.Clone();
        }

        protected override Filter InnerClone()
        {
            // Goes through the public constructor, so the injection check runs again on the clone
            // when the flag is set. The parameters are then copied in by the initializer.
            return new RawExpressionFilter(_expression, _needCheckingInjection)
            {
                _parameters = _parameters == null ? null : new Dictionary<string, object>(_parameters)
            };
        }

        #endregion

        public override Condition ToCondition()
        {
            // The flag is passed on, so the condition layer knows whether the check was requested.
            return Condition.Raw(_expression, _parameters, _needCheckingInjection);
        }


        public override string ToString()
        {
            return _expression;
        }
    }
}
