/*
 * Base of composable query filters, translated into entity service conditions by ToCondition.
 * Static factories build property comparisons as SimpleFilter, plus raw expressions, groups and
 * constant filters. The &, | and ! operators wrap their operands into And, Or and Not filters.
 * Subclasses supply ToCondition, InnerClone for Clone, and OnGetObjectData for serialization; the
 * base versions of the first two throw NotSupportedException.
 */
using System;
using VALRELIO.Runtime.EntityService.Conditions;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.Biz.Query
{
	#region Filter base class

	/// <summary>
	/// 基本的过滤器，目的在于处理一些细微的类差异的问题
	/// </summary>
	[Serializable]
	public abstract class Filter : ISerializable, ICloneable
	{
		protected Filter()
		{
		}

		/// <summary>
		/// Shared instances compared by reference; their classes override nothing, so ToCondition
		/// and Clone on them throw NotSupportedException.
		/// </summary>
		public static readonly Filter Skip = new SkipFilter();
		public static readonly Filter PlaceHolder = new PlaceHolderFilter();


		/// <summary>
		/// Null means no filter: a &amp; null returns a itself, null &amp; null returns null, and
		/// only two non-null operands make an AndFilter.
		/// </summary>
		public static Filter operator &(Filter lhs, Filter rhs)
		{
			if (lhs == null) return rhs;
			else if (rhs == null) return lhs;
			else return new AndFilter(lhs, rhs);
		}

		/// <summary>
		/// Same null handling as &amp;, building an OrFilter.
		/// </summary>
		public static Filter operator |(Filter lhs, Filter rhs)
		{
			if (lhs == null) return rhs;
			else if (rhs == null) return lhs;
			else return new OrFilter(lhs, rhs);
		}

		/// <summary>
		/// Negating no filter stays no filter.
		/// </summary>
		public static Filter operator !(Filter filter)
		{
			if (filter == null) return null;
			else return new NotFilter(filter);
		}


		public virtual Condition ToCondition()
		{
			throw new NotSupportedException();
		}


		/// <summary>
		/// Most factories pass cultureKey, null by default, through SetCultureKey; the ContainsAll
		/// and ContainsAny overloads take none.
		/// </summary>
		public static Filter New(string propertyName, OperatorType opType, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, opType, value).SetCultureKey(cultureKey));
		}

		public static Filter Equal(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.Equal, value).SetCultureKey(cultureKey));
		}

		public static Filter Raw(string rawExpression, bool needCheckingInjection = true)
		{
			return (new RawExpressionFilter(rawExpression, needCheckingInjection));
		}

		public static Filter Raw(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection = true)
		{
			return (new RawExpressionFilter(rawExpression, parameters, needCheckingInjection));
		}


		/// <summary>
		/// With the default Raw mode the value is used as given, so the caller writes any
		/// wildcards.
		/// </summary>
		public static Filter Like(string propertyName, string value, string cultureKey = null, MatchMode mode = MatchMode.Raw)
		{
			string pattern = Filter.PrepareLikePattern(value, mode);
			return (new SimpleFilter(propertyName, OperatorType.Like, pattern).SetCultureKey(cultureKey));
		}



		public static Filter Contains(string propertyName, VALRELIOEnum value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.Contains, value).SetCultureKey(cultureKey));
		}

		public static Filter ContainsAll(string propertyName, DataDictList dictList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAll, dictList));
		}

		public static Filter ContainsAny(string propertyName, DataDictList dictList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAny, dictList));
		}

		public static Filter ContainsAll(string propertyName, StringList strList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAll, strList));
		}

		public static Filter ContainsAny(string propertyName, StringList strList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAny, strList));
		}

		public static Filter ContainsAll(string propertyName, IGTPEnumList enumList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAll, enumList));
		}

		public static Filter ContainsAny(string propertyName, IGTPEnumList enumList)
		{
			return (new SimpleFilter(propertyName, OperatorType.ContainsAny, enumList));
		}

		/// <summary>
		/// Null input gives null, and Raw returns the input unchanged. Other modes pass the input
		/// through Condition.PrepareLikePattern. RightLike or Like adds a leading %, and LeftLike
		/// or Like adds a trailing %, so Like yields % + prepared text + %. Any other mode adds no
		/// %, and the builder capacity is only a starting size.
		/// </summary>
		public static string PrepareLikePattern(string input, MatchMode mode)
		{
			string pattern = null;
			if (input != null)
			{
				if (mode == MatchMode.Raw)
				{
					return input;
				}

				StringBuilder builder = new StringBuilder(input.Length * 2);
				if (mode == MatchMode.RightLike || mode == MatchMode.Like)
				{
					builder.Append('%');
				}

				Condition.PrepareLikePattern(input, builder);

				if (mode == MatchMode.LeftLike || mode == MatchMode.Like)
				{
					builder.Append('%');
				}

				pattern = builder.ToString();
			}

			return pattern;
		}

		/// <summary>
		/// The value is turned into text before the null check in PrepareLikePattern, so it must
		/// not be null.
		/// </summary>
		public static Filter NotLike(string propertyName, Object value, string cultureKey = null, MatchMode mode = MatchMode.Raw)
		{
			string pattern = Filter.PrepareLikePattern(value.ToString(), mode);
			return new SimpleFilter(propertyName, OperatorType.NotLike, pattern).SetCultureKey(cultureKey);
		}


		public static Filter GreatEqual(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.GreatEqual, value).SetCultureKey(cultureKey));
		}

		public static Filter GreatThan(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.GreatThan, value).SetCultureKey(cultureKey));
		}

		public static Filter LessEqual(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.LessEqual, value).SetCultureKey(cultureKey));
		}

		public static Filter LessThan(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.LessThan, value).SetCultureKey(cultureKey));
		}

		public static Filter NotEqual(string propertyName, Object value, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.NotEqual, value).SetCultureKey(cultureKey));
		}

		/// <summary>
		/// IsNull and IsNotNull carry no value, passing null.
		/// </summary>
		public static Filter IsNull(string propertyName, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.IsNull, null).SetCultureKey(cultureKey));
		}

		public static Filter IsNotNull(string propertyName, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.IsNotNull, null).SetCultureKey(cultureKey));
		}

		public static GroupFilter Group(GroupFilterType groupType)
		{
			return (new GroupFilter(groupType));
		}

		public static Filter In(string propertyName, IEnumerable values, string cultureKey = null)
		{
			return (new SimpleFilter(propertyName, OperatorType.In, values).SetCultureKey(cultureKey));

		}

		public static Filter AlwaysFalse()
		{
			return (new AlwaysFalseFilter());
		}

		public static Filter AlwaysTrue()
		{
			return (new AlwaysTrueFilter());
		}

		private class PlaceHolderFilter : Filter
		{

		}

		private class SkipFilter : Filter
		{
		}

		/// <summary>
		/// Inclusive on both ends: Between("Age", 18, 30) combines GreatEqual 18 and LessEqual 30
		/// with &amp;.
		/// </summary>
		public static Filter Between(string propertyName, Object lower, Object higher, string cultureKey = null)
		{
			return (GreatEqual(propertyName, lower, cultureKey) & LessEqual(propertyName, higher, cultureKey));
		}

		/// <summary>
		/// Unlike Group(groupType), this overload also passes the filters to the GroupFilter
		/// constructor.
		/// </summary>
		public static GroupFilter Group(GroupFilterType groupType, params Filter[] filters)
		{
			return new GroupFilter(groupType, filters);
		}

		#region ISerializable Members

		/// <summary>
		/// The base holds no state, so deserialization reads nothing here.
		/// </summary>
		protected Filter(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Routes serialization to the virtual OnGetObjectData so subclasses add their own data;
		/// the base adds none.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			this.OnGetObjectData(info, context);
		}

		protected virtual void OnGetObjectData(SerializationInfo info, StreamingContext context)
		{

		}
		#endregion

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return (this.Clone());
		}

		/// <summary>
		/// 克隆自己
		/// </summary>
		/// <returns>克隆对象</returns>
		/// <remarks>子类应在此实现自己的Clone逻辑</remarks>
		public Filter Clone()
		{
			// Forwards to InnerClone, so a subclass without an override cannot be cloned and gets
			// NotSupportedException.
			return (this.InnerClone());
		}

		protected virtual Filter InnerClone()
		{
			throw new NotSupportedException();
		}
		#endregion
	}
	#endregion
}
