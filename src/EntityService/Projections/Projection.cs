/*
 * Names either a property, rendered as its column for an optional culture, or expression text
 * written as given; each factory sets only one of the two.
 */
namespace VALRELIO.Runtime.EntityService.Projections
{
    /// <summary>
    /// 查询的投影：一个属性，或一段表达式。
    /// </summary>
    public class Projection
    {
        private Projection(string propertyName, string cultureKey, string expression)
        {
            PropertyName = propertyName;
            CultureKey = cultureKey;
            Expression = expression;
        }

        public string PropertyName { get; private set; }

        public string CultureKey { get; private set; }

        public string Expression { get; private set; }

        public static Projection New(string propertyName, string cultureKey = null)
        {
            return new Projection(propertyName, cultureKey, null);
        }

        public static Projection NewExpression(string expression)
        {
            return new Projection(null, null, expression);
        }

        internal string ToGSql(GSqlContext context)
        {
            // A null PropertyName selects the expression, which goes into the statement unchanged.
            return PropertyName == null ? Expression : context.Column(PropertyName, CultureKey);
        }
    }
}
