/*
 * Turns one imported cell value into the runtime value of a target entity property, choosing the
 * conversion by the property's basic data type. GetValue handles scalar types with
 * Convert.ChangeType and sends data dictionaries and enums to helpers. Each helper picks a list or
 * single form by whether the property is a collection. Any failure inside GetValue is rethrown as
 * the same runtime exception, carrying the row index, column name, value and target runtime type.
 */
using System;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.DataImport
{
    class ConvertType
    {
        const string ERRORNO = "TYPE_CONVERSION_FAILURE";

        /// <summary>
        /// A null value or an unsupported basic type ends in the catch block, so callers always get
        /// VALRELIORuntimeException with ERRORNO, never the inner exception.
        /// </summary>
        public static object GetValue(object value, IPropertyInfo propertyInfo, int rowIndex, string colName)
        {
            DataType dataType = propertyInfo.DataType;

            try
            {
                switch (dataType.BasicType)
                {
                    case BasicDataType.Byte:
                    case BasicDataType.Short:
                    case BasicDataType.Int:
                    case BasicDataType.Long:
                    case BasicDataType.Decimal:
                    case BasicDataType.Boolean:
                    case BasicDataType.DateTime:
                    case BasicDataType.Text:
                        // Convert.ChangeType parses a string into the runtime type, so text that
                        // does not fit it, such as letters for a numeric type, throws and is
                        // rewrapped below.
                        return Convert.ChangeType(value, dataType.BasicRuntimeType);
                    case BasicDataType.String:
                        // For a collection string property the whole text goes to
                        // StringList.ValueOf; otherwise it is converted like the scalar types.
                        return dataType.IsCollection ? StringList.ValueOf(value.ToString()) : Convert.ChangeType(value, dataType.BasicRuntimeType);

                    case BasicDataType.DataDict:
                        return ConvertToDataDict(value, propertyInfo);

                    case BasicDataType.VALRELIOEnum:
                        return ConvertToVALRELIOEnum(value, propertyInfo);
                }

                throw new NotSupportedException();
            }
            catch
            {
                throw new VALRELIORuntimeException(ERRORNO, rowIndex, colName, value, dataType.BasicRuntimeType);
            }
        }

        private static object ConvertToDataDict(object value, IPropertyInfo propertyInfo)
        {
            string valueString = value.ToString();

            if (CollectionInfo.IsCollectionProperty(propertyInfo))
            {
                var separators = new string[] { "," };
                // Splits on commas and builds a matching list of positions, so "a,b,c" gives
                // splitString "0,1,2", which is passed with the original text to
                // DataDictList.ValueOf.
                string[] splitArray = valueString.Split(separators[0].ToCharArray());
                string splitString = string.Empty;
                for (int i = 0; i < splitArray.Length; i++)
                {
                    if (i > 0)
                    {
                        splitString += separators[0];
                    }
                    splitString += i;
                }

                return DataDictList.ValueOf(splitString, valueString);
            }

            // A single dictionary value gets "0", the same first position the list form uses,
            // together with the full text.
            return DataDict.ValueOf("0", valueString);
        }

        private static object ConvertToVALRELIOEnum(object value, IPropertyInfo propertyInfo)
        {
            string valueString = value.ToString();

            if (CollectionInfo.IsCollectionProperty(propertyInfo))
            {
                return EnumFactory.ParseList(propertyInfo.DataType.FullTypeName, valueString);
            }

            return EnumFactory.Parse(propertyInfo.DataType.FullTypeName, valueString);
        }
    }
}
