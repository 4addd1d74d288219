/*
 * Represents one comparison of a named property against a value and maps it to the query layer's
 * condition objects. ToCondition chooses a Condition factory by the operator. The ToUpper flag and
 * culture key can be set fluently after construction; ToUpper is read only by ToString and by
 * cloning. Serialization writes the name, operator, value and culture key.
 */
using VALRELIO.Runtime.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.Biz.Query
{
	[Serializable]
	public class SimpleFilter : Filter
	{	
		private string _propertyName;
		private OperatorType _operator;
		private string _cultureKey ;
		
		private object _value;
		private bool _toUpper ;
		
		/// <summary>
		/// 获取或者设置过滤属性的名称
		/// </summary>
		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}
		/// <summary>
		/// 获取或者设置过滤的运算类型
		/// </summary>
		public OperatorType Operator
		{
			get { return _operator; }
			set { _operator = value; }
		}
		
		
		public string CultureKey
		{
			get { return _cultureKey; }
			set { _cultureKey = value; }
		}

		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}
		public bool ToUpper
		{
		  get { return _toUpper; }
		  set { _toUpper = value; }
		}
		
		/// <summary>
		/// Only code in the same assembly can create filters; the culture key starts null and
		/// ToUpper false until the fluent setters change them.
		/// </summary>
		internal SimpleFilter(string propertyName, OperatorType opType, object value)
		{
			_propertyName = propertyName;
			_operator = opType;
			_value = value;
		}
		
		public override VALRELIO.Runtime.EntityService.Conditions.Condition ToCondition()
		{
		  // The value is passed on as given; no conversion happens in this method.
		  object realValue = this._value ;
		  VALRELIO.Runtime.EntityService.Conditions.Condition condition = null ;
		  switch (this._operator)
		  {
			 case OperatorType.Equal://等于
				// Only Equal, NotEqual, Like, NotLike and the null checks pass the culture key; the
				// range operators ignore it.
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Equal(_propertyName, realValue, _cultureKey) ;
				break;
			case OperatorType.GreatEqual:  
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.GreatEqual(_propertyName, realValue) ;
				break;
			case OperatorType.GreatThan:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.GreatThan(_propertyName, realValue) ;
				break;
			case OperatorType.LessEqual:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.LessEqual(_propertyName, realValue) ;
				break;
			case OperatorType.LessThan:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.LessThan(_propertyName, realValue) ;
				break;
			case OperatorType.Like:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Like(_propertyName,
							realValue, _cultureKey, true) ;
							break;
			case OperatorType.NotEqual:
				// NotEqual wraps Equal in Not.
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Not(
						VALRELIO.Runtime.EntityService.Conditions.Condition.Equal(_propertyName, realValue, _cultureKey)
						);
				break;
			case OperatorType.NotLike:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Not(
						VALRELIO.Runtime.EntityService.Conditions.Condition.Like(_propertyName,realValue, _cultureKey, true)
						) ;
				break;
			case OperatorType.IsNull:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.IsNull(_propertyName, _cultureKey) ;
				break;
			case OperatorType.IsNotNull:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.IsNotNull(_propertyName, _cultureKey) ;
				break;
			case OperatorType.Between:
				// Between expects the value to be a list of at least two items, lower bound first:
				// a value of {1, 10} becomes Between(name, 1, 10, cultureKey).
				var valueList = realValue as System.Collections.IList ;
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Between(_propertyName, valueList[0], valueList[1], _cultureKey) ;
				break;
			case OperatorType.In:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.In(_propertyName, realValue as System.Collections.IList) ;
				break;

			// The three contain operators share one factory: plain Contains uses its default,
			// while ContainsAll and ContainsAny pass ContainType.All or ContainType.Any.
			case OperatorType.Contains:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Contains(_propertyName, realValue) ;
				break;
			case OperatorType.ContainsAll:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Contains(_propertyName, realValue, VALRELIO.Runtime.EntityService.Conditions.ContainType.All) ;
				break;
			case OperatorType.ContainsAny:
				condition = VALRELIO.Runtime.EntityService.Conditions.Condition.Contains(_propertyName, realValue, VALRELIO.Runtime.EntityService.Conditions.ContainType.Any) ;
				break;
			// Any other OperatorType value fails with NotSupportedException at conversion time
			// rather than when the filter is built.
			default:
				throw new NotSupportedException() ;
		  }
		  return condition ;
		}
		
		#region 序列化

		protected SimpleFilter(SerializationInfo info, StreamingContext context)
		{
			_propertyName = info.GetString("PropertyName");
			_operator = (OperatorType)info.GetValue("Operator", typeof(OperatorType));
			// These keys match OnGetObjectData one for one, and the value is written and read back
			// as object.
			_value = info.GetValue("Value", typeof(object)) ;
			_cultureKey = info.GetString("CultureKey") ;
		}
		
		protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("PropertyName", _propertyName);
			info.AddValue("Operator", _operator);
			info.AddValue("Value", _value);
			info.AddValue("CultureKey", _cultureKey) ;
		}
		
		public new SimpleFilter Clone()
		{
			return (SimpleFilter) base.Clone() ;
		}
		
		/// <summary>
		/// The copy shares the same value object rather than copying it, then takes over the
		/// ToUpper flag and culture key through the fluent setters.
		/// </summary>
		protected override Filter InnerClone()
		{
			return new SimpleFilter(_propertyName, _operator, _value)
				.SetUpper(_toUpper)
				.SetCultureKey(_cultureKey) ;
		}
		
		/// <summary>
		/// Returns this instance so setters chain, e.g. filter.SetUpper(true).SetCultureKey("en").
		/// </summary>
		public SimpleFilter SetUpper(bool toUpper)
		{
			_toUpper = toUpper ;
			return this ;
		}
		
		public SimpleFilter SetCultureKey(string cultureKey)
		{
			_cultureKey = cultureKey ;
			return this ;
		}
		
		#endregion 序列化

        /// <summary>
        /// 转换成字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
			// The property text always ends in a space, so name "Age", operator Equal and value 18
			// give "Age  Equal 18", and with ToUpper set "upper(Age ) Equal upper(18)".
			string propertyText = _propertyName + ((_cultureKey != null) ? ("_" + _cultureKey + " ") : " ") ;
			if (!this._toUpper)
			{
				return propertyText + " " + _operator + " " + _value ;
			}
			else
			{
				return "upper(" + propertyText + ") " + _operator + " upper(" + _value + ")";
			}
        }
	}
}
