/*
 * Maps each comparison operator to the SQL text placed between operands. Each string carries its
 * own surrounding spaces, so it can be concatenated straight into a clause.
 */
using System;

namespace VALRELIO.Runtime.Biz.Query.Extensions
{
    static class OperatorTypeExtensions
    {
        public static string ToSqlString(this OperatorType type)
        {
            switch (type)
            {
                case OperatorType.Equal:
                    return " = ";
                case OperatorType.GreatEqual:
                    return " >= ";
                case OperatorType.GreatThan:
                    return " > ";
                case OperatorType.IsNotNull:
                    // The two null tests are complete on their own and take no right-hand operand
                    // text.
                    return " is not null ";
                case OperatorType.IsNull:
                    return " is null ";
                case OperatorType.LessEqual:
                    return " <= ";
                case OperatorType.LessThan:
                    return " < ";
                case OperatorType.Like:
                    return " like ";
                case OperatorType.NotEqual:
                    return " <> ";
                case OperatorType.NotLike:
                    return " not like ";
                default:
                    // Any value not listed above throws InvalidOperationException.
                    throw new InvalidOperationException();
            }
        }
    }
}
