/*
 * BasicDataType lists the value kinds a model property can have, parsed by name from its type
 * attribute. DataType pairs one kind with a collection flag and an enum type name.
 * BasicRuntimeType maps the kind to the .NET type of a single value.
 */
using System;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 属性的基本数据类型。
    /// </summary>
    public enum BasicDataType
    {
        Byte,
        Short,
        Int,
        Long,
        Decimal,
        Boolean,
        DateTime,
        String,
        Text,
        DataDict,
        VALRELIOEnum,
        Enum
    }

    /// <summary>
    /// 属性的数据类型：基本类型、是否集合，枚举的类型名。
    /// </summary>
    public class DataType
    {
        public DataType(BasicDataType basicType, bool isCollection, string fullTypeName)
        {
            BasicType = basicType;
            IsCollection = isCollection;
            FullTypeName = fullTypeName;
        }

        public BasicDataType BasicType { get; private set; }

        /// <summary>
        /// For a collection, BasicType and BasicRuntimeType still describe one element.
        /// </summary>
        public bool IsCollection { get; private set; }

        /// <summary>
        /// 枚举属性的枚举类型名。
        /// </summary>
        public string FullTypeName { get; private set; }

        /// <summary>
        /// 单个值的运行期类型。
        /// </summary>
        public Type BasicRuntimeType
        {
            get
            {
                // String and Text fall to the default and map to string. Both enum kinds map to
                // VALRELIOEnum, so FullTypeName, not the runtime type, tells one enum from
                // another.
                switch (BasicType)
                {
                    case BasicDataType.Byte: return typeof(byte);
                    case BasicDataType.Short: return typeof(short);
                    case BasicDataType.Int: return typeof(int);
                    case BasicDataType.Long: return typeof(long);
                    case BasicDataType.Decimal: return typeof(decimal);
                    case BasicDataType.Boolean: return typeof(bool);
                    case BasicDataType.DateTime: return typeof(DateTime);
                    case BasicDataType.DataDict: return typeof(DataDict);
                    case BasicDataType.VALRELIOEnum:
                    case BasicDataType.Enum: return typeof(VALRELIOEnum);
                    default: return typeof(string);
                }
            }
        }
    }
}
