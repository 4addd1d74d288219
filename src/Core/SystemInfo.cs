/*
 * Reads the configured culture settings: the current culture key and the supported culture names,
 * turned into CultureInfo objects. Each property reads the configuration again on every access, so
 * the shared Instance holds no state of its own.
 */
using System.Globalization;
using System.Linq;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 系统的语言设置，来自配置文件的 cultures 元素（current：当前语言，supported：支持的语言，以逗号分隔）。
    /// 语言键是语言名，如 "zh"、"en"。
    /// </summary>
    public class SystemInfo
    {
        public static readonly SystemInfo Instance = new SystemInfo();

        public string CurrentCultureKey
        {
            get { return VALRELIOConfigurationManager.VALRELIOConfiguration.CurrentCulture; }
        }

        public CultureInfo[] SupportedCultures
        {
            get { return VALRELIOConfigurationManager.VALRELIOConfiguration.SupportedCultures.Select(c => new CultureInfo(c)).ToArray(); }
        }

        public CultureInfo GetCurrentCulture()
        {
            return new CultureInfo(CurrentCultureKey);
        }
    }
}
