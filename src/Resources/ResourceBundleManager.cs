/*
 * Resolves a "::bundle|key" identifier to localized text by finding a loaded assembly that embeds
 * the bundle and asking a ResourceManager for the key.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace VALRELIO.Runtime.Resources
{
    /// <summary>
    /// 资源包中的文本。资源编号形如 "::包名|键"，包是已加载程序集中嵌入的 包名.resources。
    /// </summary>
    public static class ResourceBundleManager
    {
        /// <summary>
        /// 给定语言的文本；资源编号的格式不对、找不到包或键时返回 null。
        /// </summary>
        public static string GetString(string resourceId, CultureInfo culture)
        {
            if (resourceId == null || !resourceId.StartsWith("::") || resourceId.IndexOf('|') < 0)
            {
                return null;
            }
            // The id is cut at its first '|': "::App.Strings|Title" looks for
            // "App.Strings.resources", and the first non-dynamic assembly that embeds it is used.
            string bundle = resourceId.Substring(2, resourceId.IndexOf('|') - 2);
            string key = resourceId.Substring(resourceId.IndexOf('|') + 1);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .FirstOrDefault(a => a.GetManifestResourceNames().Contains(bundle + ".resources"));
            return assembly == null ? null : new ResourceManager(bundle, assembly).GetString(key, culture);
        }
    }
}
