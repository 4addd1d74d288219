using System;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置错误。
    /// </summary>
    [Serializable]
    public class VALRELIOConfigurationException : VALRELIORuntimeException
    {
        public VALRELIOConfigurationException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        protected override string ErrorCodePrefix
        {
            get { return "CONFIG"; }
        }
    }
}
