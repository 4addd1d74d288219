/*
 * Defines an attribute that gives a service method an alias name, and a SimpleEntity whose entity
 * type name is its own full class name.
 */
using System;
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.Service
{
	/// <summary>
	/// 自定义操作方法名名称属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class OperationAttribute : Attribute
	{
		private string _aliasName;

		public OperationAttribute(string aliasName)
		{
			this._aliasName = aliasName;
		}
		
		public string AliasName
		{
			get { return _aliasName; }
			set { _aliasName = value; }
		}
	}

	public class NamedSqlParameters : SimpleEntity
	{
		/// <summary>
		/// Passing the class's full name ties this entity's type name to the class itself.
		/// </summary>
		public NamedSqlParameters() : base(typeof(NamedSqlParameters).FullName) { }
	}
}
