using AopAlliance.Aop;
using Spring.Aop;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// 切入点创建工厂
    /// </summary>
    public interface IAdviceFactory
    {
        /// <summary>
        /// 创建AOP拦截
        /// </summary>
        /// <param name="target">目标类型</param>
        IAdvice CreateAdvice(object target);
    }
}
