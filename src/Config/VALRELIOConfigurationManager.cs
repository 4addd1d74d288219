/*
 * Holds the active configuration for the whole process. RuntimeListenerManager.Start sets it, and
 * VALRELIODbProviderFactory.GetDbProvider reads it.
 */
namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 持有当前运行期加载的配置文件。
    /// </summary>
    public static class VALRELIOConfigurationManager
    {
        public static VALRELIOConfiguration VALRELIOConfiguration { get; set; }
    }
}
