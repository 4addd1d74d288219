/*
 * Holds one resource string per supported culture, keyed by culture name, and gives back the
 * current culture's string when turned into text.
 */
using System;
using System.Linq;

using System.Text;
using System.Collections.ObjectModel;
using VALRELIO.Runtime.Resources;
using System.Globalization;
using VALRELIO.Runtime.Core;
using System.Diagnostics;

namespace VALRELIO.Runtime.Biz.Scripts
{
	public class MultilingualStringInfo : KeyedCollection<string, MultilingualStringPair>
	{
		public MultilingualStringInfo(string resourceId)
		{
			// Each supported culture adds one pair, and a repeated culture name makes Add throw
			// because the collection rejects duplicate keys.
			foreach (CultureInfo ci in SystemInfo.Instance.SupportedCultures)
			{
				this.Add(new MultilingualStringPair { CultureName = ci.Name, Value = ResourceBundleManager.GetString(resourceId, ci) });
			}
		}

		protected override string GetKeyForItem(MultilingualStringPair item)
		{
			return item.CultureName;
		}

		public override string ToString()
		{
			CultureInfo ci = SystemInfo.Instance.GetCurrentCulture();
			string cultureName = ci.Name;
			// Returns null, not a fallback string, when the current culture isn't among the stored
			// ones.
			if (!this.Contains(cultureName)) return null;

			return this[ci.Name].Value;
		}
	}

	[DebuggerDisplay("CultureName = {CultureName}, Value = {Value}")]
	public class MultilingualStringPair
	{
		public string CultureName
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}
	}
}
