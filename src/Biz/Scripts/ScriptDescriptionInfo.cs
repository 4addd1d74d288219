/*
 * Turns a ScriptDescriptionAttribute into a serializable description of one script function. Each
 * resource id becomes a MultilingualStringInfo holding one text per supported culture.
 * ScriptFunctionInitializer creates one instance per catalog and fills IsFilter, MetadataName and
 * Dimension only for functions that return a PartialFilter.
 */
using System;
using System.Linq;

using System.Diagnostics;

namespace VALRELIO.Runtime.Biz.Scripts
{
	[Serializable]
	[DebuggerDisplay("{FunctionName}")]
	public class ScriptDescriptionInfo
	{
		#region Fields

		private string _functionName;
		/// <summary>
		/// Stays false unless ScriptFunctionInitializer sees a PartialFilter return type, and
		/// MetadataName and Dimension are set only in that case.
		/// </summary>
		private bool _isFilter;
		private string _metadataName;
		private string _dimension;
		private MultilingualStringInfo _alias;
		private MultilingualStringInfo _summary;
		private string[] _parameters;
		private MultilingualStringInfo[] _parameterDescriptions;
		private MultilingualStringInfo[] _parameterAliases;

		#endregion

		#region Properties

		public string FunctionName
		{
			get { return _functionName; }
			set { _functionName = value; }
		}

		public bool IsFilter
		{
			get { return _isFilter; }
			set { _isFilter = value; }
		}

		public string MetadataName 
		{
			get { return _metadataName; }
			set { _metadataName = value; }
		}

		public string Dimension 
		{
			get { return _dimension; }
			set { _dimension = value; }
		}

		public MultilingualStringInfo Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}

		public MultilingualStringInfo Summary
		{
			get { return _summary; }
			set { _summary = value; }
		}

		public string[] Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		public MultilingualStringInfo[] ParameterDescriptions
		{
			get { return _parameterDescriptions; }
			set { _parameterDescriptions = value; }
		}

		public MultilingualStringInfo[] ParameterAliases
		{
			get { return _parameterAliases; }
			set { _parameterAliases = value; }
		}

		#endregion

		public ScriptDescriptionInfo(ScriptDescriptionAttribute descAttribute)
		{
			_functionName = descAttribute.FunctionName;

			// The attribute's array is shared, not copied, so a change made through either one is
			// seen by both.
			_parameters = descAttribute.Parameters;

			//from resource id
			_alias = new MultilingualStringInfo(descAttribute.AliasResourceId);

			// The alias and the summary are always built, even when the attribute set no summary
			// resource id.
			_summary = new MultilingualStringInfo(descAttribute.SummaryResourceId);

			string[] paramAliasResIds = descAttribute.ParameterAliasResourceIds;

			// A null or empty id array leaves the matching field null rather than an empty array.
			// Otherwise entry i is built from resource id i, so two ids give two entries in the
			// same order.
			if (paramAliasResIds != null && paramAliasResIds.Length > 0)
			{
				_parameterAliases = new MultilingualStringInfo[paramAliasResIds.Length];

				for (int i = 0; i < paramAliasResIds.Length; i++)
				{
					_parameterAliases[i] = new MultilingualStringInfo(paramAliasResIds[i]);
				}
			}

			string[] paramDescResIds = descAttribute.ParameterDescriptionResourceIds;
			if (paramDescResIds != null && paramDescResIds.Length > 0)
			{
				_parameterDescriptions = new MultilingualStringInfo[paramDescResIds.Length];
				for (int i = 0; i < paramDescResIds.Length; i++)
				{
					_parameterDescriptions[i] = new MultilingualStringInfo(paramDescResIds[i]);
				}
			}
		}
	}
}
