namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 泛型服务调用接口(此接口为统一的服务调用入口，所有其他接口下的方法，采用统一的调用方式，将来容易做服务通讯)
    /// </summary>
    public interface IGenericServiceInvoker
    {
        /// <summary>
        /// 泛型服务调用方法
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="parameters">参数</param>
        /// <returns>调用结果</returns>
        object Invoke(string methodName, object[] parameters);
    }
}
