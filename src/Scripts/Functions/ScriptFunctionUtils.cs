/*
 * Holds an optional callback that script function registration invokes once for each registered
 * method.
 */
using System;
using System.Reflection;

namespace VALRELIO.Runtime.Scripts.Functions
{
    public static class ScriptFunctionUtils
    {
        /// <summary>
        /// 注册每个脚本函数时调用，参数是函数的方法和它的 ScriptAttribute。
        /// </summary>
        public static Action<MethodInfo, ScriptAttribute> RegisterScriptFunctionDelegate { get; set; }
    }
}
