/*
 * Engine reads the configured metadata path on every access. It builds a new MetadataEngine when
 * none exists yet or when the path differs from the cached engine's Path, so changing the
 * configured path causes a full reload. Reading _engine once into a local means the check and the
 * return use the same instance.
 */
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 当前配置的元数据引擎：第一次使用时读取配置文件指定目录中的模型文件，配置改变时重新读取。
    /// </summary>
    public static class MetadataEngineFactory
    {
        private static MetadataEngine _engine;

        public static IMetadataEngine Engine
        {
            get
            {
                string path = VALRELIOConfigurationManager.VALRELIOConfiguration.MetadataPath;
                MetadataEngine engine = _engine;
                if (engine == null || engine.Path != path)
                {
                    _engine = engine = new MetadataEngine(path);
                }
                return engine;
            }
        }
    }
}
