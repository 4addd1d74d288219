/*
 * Marks a method as a described script function. Besides the function name held by
 * ScriptAttribute, it carries resource ids for the alias, the summary and each parameter's texts,
 * the catalogs to list the function in, and a reference metadata name.
 */
using System;
using VALRELIO.Runtime.Scripts;

namespace VALRELIO.Runtime.Biz.Scripts
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class ScriptDescriptionAttribute : ScriptAttribute
	{
		#region Fields

		private string _referenceMetadataName;
		private string _aliasResourceId;
		private string[] _catalogNames;
		private string _summaryResourceId;
		/// <summary>
		/// Parameters, ParameterDescriptionResourceIds and ParameterAliasResourceIds are each read
		/// on their own, and their lengths are never compared.
		/// </summary>
		private string[] _parameters;
		private string[] _parameterDescriptionResourceIds;
		private string[] _parameterAliasResourceIds;

		#endregion

		#region Properties

		public string ReferenceMetadataName
		{
			get { return _referenceMetadataName; }
			set { _referenceMetadataName = value; }
		}

		public string AliasResourceId
		{
			get { return _aliasResourceId; }
		}

		public string[] CatalogNames
		{
			get { return _catalogNames; }
		}

		public string SummaryResourceId
		{
			get { return _summaryResourceId; }
			set { _summaryResourceId = value; }
		}

		public string[] Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		public string[] ParameterDescriptionResourceIds
		{
			get { return _parameterDescriptionResourceIds; }
			set { _parameterDescriptionResourceIds = value; }
		}

		public string[] ParameterAliasResourceIds
		{
			get { return _parameterAliasResourceIds; }
			set { _parameterAliasResourceIds = value; }
		}

		#endregion

		/// <summary>
		/// The alias resource id and the catalog names come only from the constructor, while the
		/// other values are set as named attribute arguments. A null catalog list makes
		/// ScriptFunctionInitializer register nothing.
		/// </summary>
		public ScriptDescriptionAttribute(string functionName, string aliasResourceId, string[] catalogNames)
			: base(functionName)
		{
			_aliasResourceId = aliasResourceId;
			_catalogNames = catalogNames;
		}
	}
}
