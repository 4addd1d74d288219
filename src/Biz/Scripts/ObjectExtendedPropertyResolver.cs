/*
 * Lets scripts reach entity metadata properties that have no matching CLR property, and gives
 * entity list wrappers one extra method. ResolveProperty maps each such property's metadata data
 * type to a script-visible type. It wraps the result in an ExtendedAccessor, which reads and
 * writes through the entity's name indexer. ResolveMethod answers only for EntityListWrapper. Both
 * methods return null for any type they don't handle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.Scripts.Extended;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Biz.Scripts.Wrappers;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.DataObject.Entity.Collections;
using VALRELIO.Runtime.DataObject.Entity;

using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Biz.Scripts
{
	class ObjectExtendedPropertyResolver : IObjectExtendedResolver
	{
		#region IObjectExtendedResolver 成员

		public IList<IExtendedAccessor> ResolveProperty(Type type)
		{
			if (typeof(IEntity).IsAssignableFrom(type))
			{
				IEntityInfo entityInfo = MetadataHelper.Instance.GetEntityInfo(type);
				IPropertyInfo[] properties = entityInfo.GetAllProperties();

				IList<IExtendedAccessor> result = new List<IExtendedAccessor>(properties.Length);
				for (int i = 0; i < properties.Length; i++)
				{
					IPropertyInfo pi = properties[i];
					string propertyName = pi.Name;
					//已经包含属性了
					PropertyInfo realPropertyInfo = type.GetProperty(propertyName);
					// Properties already declared on the CLR type are left to normal reflection,
					// so only metadata-only properties get accessors.
					if (realPropertyInfo != null) continue;

					DataType dataType = pi.DataType;
					Type propertyType;
					// Order matters: a link property becomes an entity or entity list before its
					// data type is checked. A multilingual property becomes MultilingualString
					// before the DataDict and String checks, so a multilingual string never maps
					// to plain string.
					if (pi is ILinkPropertyInfo)
					{
						propertyType = dataType.IsCollection ? typeof(IEntityList) : typeof(IEntity);
					}
					else if (dataType.BasicType == BasicDataType.Enum)
					{
						propertyType = dataType.IsCollection ? typeof(VALRELIOEnumList<>) : typeof(VALRELIOEnum);
					}
					else if (pi.IsMultilingual)
					{
						propertyType = typeof(MultilingualString);
					}
					else if (dataType.BasicType == BasicDataType.DataDict)
					{
						propertyType = dataType.IsCollection ? typeof(DataDictList) : typeof(DataDict);
					}
					else if (dataType.BasicType == BasicDataType.String)
					{
						propertyType = dataType.IsCollection ? typeof(StringList) : dataType.BasicRuntimeType;
					}
					else
					{
						propertyType = dataType.BasicRuntimeType;
					}

					result.Add(new ExtendedAccessor(propertyName, propertyType, type));
				}

				return result;
			}

			return null;
		}

		#region Extended Method

		private static IList<MethodInfo> _listExtendMethods;

		static ObjectExtendedPropertyResolver()
		{
			_listExtendMethods = new List<MethodInfo>()
				{
					typeof(EntityListWrapper).GetMethod("___")
				};
		}

		public IDictionary<string, IList<MethodInfo>> ResolveMethod(Type type)
		{
			// The type must match exactly, so a subclass of EntityListWrapper gets null. The
			// single entry maps "$" to the shared static method list.
			if (typeof(EntityListWrapper) == type)
			{
				IDictionary<string, IList<MethodInfo>> result = new Dictionary<string, IList<MethodInfo>>();
				result.Add("$", _listExtendMethods);

				return result;
			}

			return null;
		}

		#endregion

		#endregion

		[System.Diagnostics.DebuggerDisplay("PropertyName: {PropertyName}")]
		internal class ExtendedAccessor : IExtendedAccessor
		{
			private string _propertyName;
			private Type _propertyType = null;
			private Type _declaringType;

			public ExtendedAccessor(string propertyName, Type propertyType, Type declaringType)
			{
				this._propertyName = propertyName;
				this._propertyType = propertyType;
				this._declaringType = declaringType;
			}

			public string PropertyName
			{
				get { return this._propertyName; }
			}

			public Type PropertyType
			{
				get
				{
					return this._propertyType;
				}
				set
				{
					this._propertyType = value;
				}
			}

			/// <summary>
			/// The target must be an IEntity, or the cast throws InvalidCastException.
			/// </summary>
			public object Get(object target)
			{
				IEntity entity = (IEntity)target;

				return entity[this._propertyName];
			}

			public void Set(object target, object value)
			{
				IEntity entity = (IEntity)target;

				entity[this._propertyName] = value;
			}


			public Type DeclaringType
			{
				get
				{
					return this._declaringType;

				}
				set
				{
					this._declaringType = value;
				}
			}
		}
	}
}
