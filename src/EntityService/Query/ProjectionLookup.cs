/*
 * Records included and excluded property names and answers, per property, whether Select reads it.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 投影方式：Include、Property 选取属性，Exclude 排除属性。
    /// </summary>
    public enum ProjectionMode
    {
        Include,
        Exclude,
        Property
    }

    /// <summary>
    /// 查询实体时选取的属性。有选取的属性时只取这些属性（和主键），否则取全部非大字段属性，再去掉排除的属性。
    /// </summary>
    public class ProjectionLookup
    {
        private readonly List<string> _included = new List<string>();
        private readonly List<string> _excluded = new List<string>();

        /// <summary>
        /// Include and Property both add to the included list; only Exclude adds to the excluded
        /// one.
        /// </summary>
        public void AddProjection(ProjectionMode mode, string relationPath, string propertyName)
        {
            (mode == ProjectionMode.Exclude ? _excluded : _included).Add(propertyName);
        }

        internal bool Selects(string propertyName, bool isKey, bool isLob)
        {
            if (_included.Count > 0)
            {
                // With any included name, only those and the key are read, Text properties too
                // when named.
                return isKey || _included.Contains(propertyName);
            }
            // Otherwise Text properties are never read, and the key is kept even if excluded.
            return !isLob && (isKey || !_excluded.Contains(propertyName));
        }
    }
}
