/*
 * Handles a script function's registration. For a method marked with ScriptDescriptionAttribute,
 * it adds one description per listed catalog to the shared lists in ScriptFunctionInfoUtils. Those
 * lists are keyed by the metadata name from the return value's first ScriptReturnTypeAttribute.
 */
using System.Reflection;
using VALRELIO.Runtime.Scripts;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Biz.Scripts
{
	/// <summary>
	/// 初始化脚本函数
	/// </summary>
	static class ScriptFunctionInitializer
	{
		public static void RegisterScriptFunctionCallback(MethodInfo mi, ScriptAttribute scriptAttribute)
		{
			//这段代码只能放在这个项目集里
			if (scriptAttribute is ScriptDescriptionAttribute)
			{
				// The type must match exactly, so a subclass of PartialFilter doesn't count as a
				// filter.
				bool isFilter = (mi.ReturnType == typeof(Query.PartialFilter));
				object[] attrs = mi.ReturnTypeCustomAttributes.GetCustomAttributes(typeof(ScriptReturnTypeAttribute), false);
				ScriptReturnTypeAttribute retAttribute = null;
				if (attrs != null && attrs.Length > 0)
				{
					retAttribute = attrs[0] as ScriptReturnTypeAttribute;
				}

				string metadataName = null;
				string dimension = null;
				if (retAttribute != null)
				{
					metadataName = retAttribute.MetadataName;
					dimension = retAttribute.Dimension;
				}

				ScriptDescriptionAttribute descAttribute = scriptAttribute as ScriptDescriptionAttribute;
				if (descAttribute.CatalogNames == null) return;

				foreach (string catalogName in descAttribute.CatalogNames)
				{
					var list = ScriptFunctionInfoUtils.GetScriptFunctions(catalogName, metadataName, dimension);

					// A fresh description is built for each catalog, so catalogs "A" and "B" get
					// two separate objects and resources are read twice.
					var info = new ScriptDescriptionInfo(descAttribute);
					if (isFilter)
					{
						info.IsFilter = true;
						info.MetadataName = metadataName;
						info.Dimension = dimension;
					}

					list.Add(info);
				}
			}
		}
	}
}
