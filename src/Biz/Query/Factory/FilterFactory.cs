/*
 * Exposes the static Filter builders as instance methods through the IAdvanceFilterFactory
 * interface, so callers can build filters through a factory object. Every method except SubQuery
 * passes its arguments unchanged to the Filter method of the same name and returns that result.
 * SubQuery instead builds a SubQueryFilter whose inner criteria comes from
 * SubCriteria.FromCriteria.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Enums;

namespace VALRELIO.Runtime.Biz.Query.Factory
{
    internal class FilterFactory : IAdvanceFilterFactory
    {
        #region Factory Interface Methods

        /// <summary>
        /// cultureKey is used twice: once for the outer property compared against the subquery, and
        /// once for the property the subquery selects. A null or empty subQuerySelectPropertyName
        /// adds no selected property to the inner criteria.
        /// </summary>
        public Filter SubQuery(string propertyName, SubQueryOperatorType opType, Filter filter,
                               string subQuerySelectPropertyName, string persistentEntityName, string cultureKey = null)
        {
            return new SubQueryFilter
                       {
                           PropertyName = propertyName,
                           Operator = opType,
                           SubCriteria = SubCriteria.FromCriteria(filter, subQuerySelectPropertyName, persistentEntityName, cultureKey),
                           CultureKey = cultureKey
                       };
        }

        /// <summary>
        /// The operator is passed as an OperatorType value, so one method covers any comparison the
        /// enum offers.
        /// </summary>
        public Filter New(string propertyName, OperatorType opType, object value, string cultureKey = null)
        {
            return Filter.New(propertyName, opType, value, cultureKey);
        }

        public Filter Equal(string propertyName, object value, string cultureKey = null)
        {
            return Filter.Equal(propertyName, value, cultureKey);
        }

        /// <summary>
        /// needCheckingInjection defaults to true, so the injection check is requested unless a
        /// caller turns it off explicitly.
        /// </summary>
        public Filter Raw(string rawExpression, bool needCheckingInjection = true)
        {
            return Filter.Raw(rawExpression, needCheckingInjection);
        }

        /// <summary>
        /// Same as the overload above, but named parameters for the expression are passed along
        /// with it.
        /// </summary>
        public Filter Raw(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection = true)
        {
            return Filter.Raw(rawExpression, parameters, needCheckingInjection);
        }

        /// <summary>
        /// The default MatchMode.Raw is forwarded as is; this method does not alter value before
        /// passing it on.
        /// </summary>
        public Filter Like(string propertyName, string value, string cultureKey = null, MatchMode mode = MatchMode.Raw)
        {
            return Filter.Like(propertyName, value, cultureKey, mode);
        }

        /// <summary>
        /// Takes a VALRELIOEnum value rather than an object, unlike the other comparison builders
        /// here.
        /// </summary>
        public Filter Contains(string propertyName, VALRELIOEnum value, string cultureKey = null)
        {
            return Filter.Contains(propertyName, value, cultureKey);
        }

        /// <summary>
        /// The default match mode here is Raw, as for Like.
        /// </summary>
        public Filter NotLike(string propertyName, object value, string cultureKey = null,
                              MatchMode mode = MatchMode.Raw)
        {
            return Filter.NotLike(propertyName, value, cultureKey, mode);
        }

        public Filter GreatEqual(string propertyName, object value, string cultureKey = null)
        {
            return Filter.GreatEqual(propertyName, value, cultureKey);
        }

        public Filter GreatThan(string propertyName, object value, string cultureKey = null)
        {
            return Filter.GreatThan(propertyName, value, cultureKey);
        }

        public Filter LessEqual(string propertyName, object value, string cultureKey = null)
        {
            return Filter.LessEqual(propertyName, value, cultureKey);
        }

        public Filter LessThan(string propertyName, object value, string cultureKey = null)
        {
            return Filter.LessThan(propertyName, value, cultureKey);
        }

        public Filter NotEqual(string propertyName, object value, string cultureKey = null)
        {
            return Filter.NotEqual(propertyName, value, cultureKey);
        }

        public Filter IsNull(string propertyName, string cultureKey = null)
        {
            return Filter.IsNull(propertyName, cultureKey);
        }

        public Filter IsNotNull(string propertyName, string cultureKey = null)
        {
            return Filter.IsNotNull(propertyName, cultureKey);
        }

        /// <summary>
        /// This overload returns a group with no members, while the params overload below takes its
        /// members at creation.
        /// </summary>
        public GroupFilter Group(GroupFilterType groupType)
        {
            return Filter.Group(groupType);
        }

        public GroupFilter Group(GroupFilterType groupType, params Filter[] filters)
        {
            return Filter.Group(groupType, filters);
        }

        /// <summary>
        /// values is a non-generic IList, so any list type can be passed without conversion.
        /// </summary>
        public Filter In(string propertyName, IList values, string cultureKey = null)
        {
            return Filter.In(propertyName, values, cultureKey);
        }

        /// <summary>
        /// The two constant filters take no property name or culture key.
        /// </summary>
        public Filter AlwaysFalse()
        {
            return Filter.AlwaysFalse();
        }

        public Filter AlwaysTrue()
        {
            return Filter.AlwaysTrue();
        }

        /// <summary>
        /// Both bounds go through in order, lower first and then higher, with the culture key for
        /// the bounded property.
        /// </summary>
        public Filter Between(string propertyName, object lower, object higher, string cultureKey = null)
        {
            return Filter.Between(propertyName, lower, higher, cultureKey);
        }

        #endregion
    }
}
