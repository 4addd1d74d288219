/*
 * Holds a filter whose property names may contain '$' placeholders and resolves them once.
 * ToFilter replaces each '$' with a given property path, walking group and logic filters down to
 * simple filters, and also rewrites the recorded PropertyNames. The rewrite changes the stored
 * filter in place and then clears the partial flag. Later ToFilter calls therefore return the same
 * filter unchanged, whatever name they pass.
 */
using System.Collections.Generic;
using System.Text;

namespace VALRELIO.Runtime.Biz.Query
{
    public class PartialFilter
    {
        private bool _isPartial;

        internal Filter Filter { get; set; }
        /// <summary>
        /// record property name if the filter is deserialized from json from web server
        /// </summary>
        public List<string> PropertyNames { get; private set; }

        public PartialFilter(PartialFilter paritalFilter)
        {
            // The filter is cloned and the name list copied, so resolving the copy leaves the
            // source untouched.
            Filter = paritalFilter.Filter.Clone();
            _isPartial = paritalFilter._isPartial;
            PropertyNames = new List<string>(paritalFilter.PropertyNames);
        }

        public PartialFilter(Filter filter)
        {
            Filter = filter;
            _isPartial = true;
            PropertyNames = new List<string>();
        }

        public Filter ToFilter(string propertyName)
        {
            // Only the first call rewrites; a later call with another property name still gets the
            // names from the first call.
            if (_isPartial)
            {
                ProcessFilter(Filter, propertyName);
                _isPartial = false;
                var propertyNames = PropertyNames;
                for (int i = 0; i < propertyNames.Count; i++)
                {
                    propertyNames[i] = ProcessPropertyName(propertyNames[i], propertyName);
                }
            }
            return Filter;
        }

        public Filter ToFilter()
        {
            return ToFilter(null);
        }

        /// <summary>
        /// Filters of any other type are left as they are; the return value is the same object that
        /// was passed in.
        /// </summary>
        private static Filter ProcessFilter(Filter filter, string propertyName)
        {
            if (filter is SimpleFilter)
                ProcessSimpleFilter(((SimpleFilter)filter), propertyName);
            else if (filter is LogicFilter)
                ProcessLogicFilter(((LogicFilter)filter), propertyName);
            else if (filter is GroupFilter)
                ProcessGroupFilter(((GroupFilter)filter), propertyName);

            return filter;
        }

        private static void ProcessGroupFilter(GroupFilter filter, string propertyName)
        {
            foreach (var childFilter in filter.Filters)
                ProcessFilter(childFilter, propertyName);
        }

        private static void ProcessLogicFilter(LogicFilter filter, string propertyName)
        {
            ProcessFilter(filter.Left, propertyName);
            ProcessFilter(filter.Right, propertyName);
        }

        private static void ProcessSimpleFilter(SimpleFilter filter, string propertyName)
        {
            filter.PropertyName = ProcessPropertyName(filter.PropertyName, propertyName);
        }

        /// <summary>
        /// Each '$' is replaced by the target name. With no target, the '$' is dropped and a '.'
        /// right after it is skipped too. "$.Code" with "Customer" gives "Customer.Code", and with
        /// null gives "Code".
        /// </summary>
        private static string ProcessPropertyName(string rawPropName, string targetPropertyName)
        {
            var sb = new StringBuilder(50);
            bool isProNullOrEmpty = string.IsNullOrEmpty(targetPropertyName);
            for (int i = 0; i < rawPropName.Length; i++)
            {
                char c = rawPropName[i];
                if (c == '$')
                {
                    if (!isProNullOrEmpty)
                    {
                        sb.Append(targetPropertyName);
                    }
                    else if (rawPropName[i + 1] == '.')
                        i++;
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
