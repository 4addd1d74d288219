namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 服务工厂接口
    /// </summary>
    internal interface IServiceFactory
    {
        /// <summary>
        /// 获取服务
        /// </summary>
        /// <param name="metadataName">服务名</param>
        /// <param name="config">服务配置项</param>
        /// <returns>服务实例</returns>
        IService GetService(string metadataName, ServiceConfig config);
    }
}
