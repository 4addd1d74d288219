/*
 * Keeps lists of script function descriptions in a Hashtable held by the cache, grouped by catalog
 * and metadata name. ScriptFunctionInitializer adds to the lists handed out here, and readers get
 * those same live lists. Clear drops the whole table, so the next call that may create one starts
 * empty.
 */
using System.Collections.Generic;

using System.Collections;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Cache;

namespace VALRELIO.Runtime.Biz.Scripts
{
	public static class ScriptFunctionInfoUtils
	{
		const string SCRIPT_FUNCTION_CACHE = "VALRELIO.Runtime.Scripts.Functions";
		const string SCRIPT_FUNCTION_CACHE_KEY = SCRIPT_FUNCTION_CACHE + ".ScriptFunctionInfoUtils";

		/// <summary>
		/// Double-checked creation: the table is read without a lock, then read again under a lock
		/// on the cache, so concurrent first calls store a single Hashtable. With createIfNotExist
		/// false, a missing table yields null.
		/// </summary>
		private static IDictionary GetScriptCacheObject(bool createIfNotExist)
		{
			ICache cache = CacheFactory.GetInstance(SCRIPT_FUNCTION_CACHE);
			IDictionary table = (IDictionary)cache.TryGet(SCRIPT_FUNCTION_CACHE_KEY);

			if (table == null && createIfNotExist)
			{
				lock (cache)
				{
					table = (IDictionary)cache.TryGet(SCRIPT_FUNCTION_CACHE_KEY);
					if (table == null)
					{
						table = new Hashtable();
						cache.Set(SCRIPT_FUNCTION_CACHE_KEY, table);
					}
				}
			}

			return table;
		}

		/// <summary>
		/// 丢弃已列出的函数说明。
		/// </summary>
		internal static void Clear()
		{
			// Stores null instead of removing the entry, and GetScriptCacheObject treats that the
			// same as a missing table.
			CacheFactory.GetInstance(SCRIPT_FUNCTION_CACHE).Set(SCRIPT_FUNCTION_CACHE_KEY, null);
		}

		/// <summary>
		/// 根据目录名称，元数据名称，所在元数据属性名获取过滤引擎信息
		/// </summary>
		/// <param name="catalogName">目录名称</param>
		/// <param name="metadataName">所在元数据名称</param>
		/// <param name="dimension">属性路径</param>
		/// <returns>满足条件的过滤引擎信息</returns>
		public static IList<ScriptDescriptionInfo> GetScriptFunctions(string catalogName, string metadataName, string dimension)
		{
			return GetScriptFunctions(catalogName, metadataName, dimension, true);
		}

		internal static IList<ScriptDescriptionInfo> GetScriptFunctions(string catalogName, string metadataName, string dimension, bool createIfNotExist)
		{
			IDictionary table = GetScriptCacheObject(createIfNotExist);
			// Reached only when createIfNotExist is false and no table exists yet.
			if (table == null) return null;

			ScriptFunctionCacheKey key = new ScriptFunctionCacheKey(catalogName, metadataName, dimension);

			IList<ScriptDescriptionInfo> target = (IList<ScriptDescriptionInfo>)table[key];
			if (target == null)
			{
				if (createIfNotExist)
				{
					// Checked again under the table's lock, so concurrent first calls for the same
					// key share one list.
					lock (table)
					{
						target = (IList<ScriptDescriptionInfo>)table[key];
						if (target == null)
						{
							target = new List<ScriptDescriptionInfo>();
							table.Add(key, target);
						}
					}
				}
			}

			return target;
		}

		private class ScriptFunctionCacheKey
		{
			public string Dimension { get; set; }
			public string CatalogName { get; set; }
			public string MetadataName { get; set; }

			public ScriptFunctionCacheKey(string catalogName, string metadataName, string dimension)
			{
				// Null parts become empty strings, so null and "" name the same entry and
				// GetHashCode never calls into a null.
				this.CatalogName = catalogName ?? "";
				this.MetadataName = metadataName ?? "";
				this.Dimension = dimension ?? "";
			}


			public override int GetHashCode()
			{
				// Multiplication binds before XOR, so this is (29 * catalog hash) ^ metadata hash.
				// Dimension is left out to match Equals.
				return 29 * this.CatalogName.GetHashCode() ^ this.MetadataName.GetHashCode();
			}

			/// <summary>
			/// Two keys that differ only in Dimension compare equal and so share one list.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (!(obj is ScriptFunctionCacheKey)) return false;
				ScriptFunctionCacheKey other = (ScriptFunctionCacheKey)obj;

				//不再判断Dimension属性
				return other.CatalogName == this.CatalogName && other.MetadataName == this.MetadataName;
			}
		}
	}
}
