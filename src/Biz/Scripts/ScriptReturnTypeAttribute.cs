/*
 * Attribute for a single script function's return value that records the result's metadata name
 * and its drill-down dimension, as GetChild does with dimension "Key"; both come from the
 * constructor and stay settable.
 */
using System;

namespace VALRELIO.Runtime.Biz.Scripts
{
	/// <summary>返回类型属性。指定动态方法返回类型</summary>
	[AttributeUsage(AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
	public class ScriptReturnTypeAttribute : Attribute
	{
		private string _metadataName;
		private string _dimension;

		/// <summary>元数据名称</summary>
		public string MetadataName
		{
			get { return _metadataName; }
			set { _metadataName = value; }
		}

		/// <summary>数据下钻路径。如果下钻路径为“主表.字段1.字段2”则需要设置为“字段1.字段2”</summary>
		public string Dimension
		{
			get { return _dimension; }
			set { _dimension = value; }
		}

        public ScriptReturnTypeAttribute(string metadataName, string dimension)
		{
			_metadataName = metadataName;
			_dimension = dimension;
		}

	}
}
