/*
 * Two attributes that mark script functions for registration; neither is inherited, so a subclass
 * must carry its own attribute to be found.
 */
using System;

namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 标记脚本函数：类中以给定名称注册的静态方法。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ScriptAttribute : Attribute
    {
        public ScriptAttribute(string functionName)
        {
            // Functions sharing a FunctionName within one catalog become overloads of a single
            // script function.
            FunctionName = functionName;
        }

        public string FunctionName { get; private set; }
    }

    /// <summary>
    /// 标记脚本函数类。名称为空时函数是全局函数，否则是脚本中该名称的对象的方法（如 filterEngine.CurrentWeek()）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ScriptFunctionsAttribute : Attribute
    {
        public ScriptFunctionsAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
