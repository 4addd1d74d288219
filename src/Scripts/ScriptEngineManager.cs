/*
 * A registry shared through the static Manager. InitScriptConfig scans loaded assemblies and
 * replaces Manager's function list. Engines are created on demand by name and cached, and each
 * engine reads the function list, resolver and parameter preparation from its manager at every
 * run. Changes made after an engine exists therefore apply to its next run. Contexts come from
 * CreateContext, the only kind the engine accepts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Scripts.Extended;
using VALRELIO.Runtime.Scripts.Functions;

namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 脚本（JavaScript）引擎的管理：按名称取得引擎，注册脚本函数，准备脚本参数。
    /// </summary>
    public class ScriptEngineManager
    {
        public static readonly ScriptEngineManager Manager = new ScriptEngineManager();

        private const string DefaultEngineName = "default";
        private readonly ConcurrentDictionary<string, IScriptEngine> _engines = new ConcurrentDictionary<string, IScriptEngine>();
        /// <summary>
        /// The list is replaced as a whole rather than changed in place, so a run that has already
        /// read it keeps a consistent set.
        /// </summary>
        private List<ScriptFunction> _functions = new List<ScriptFunction>();

        /// <summary>
        /// 脚本中对象的补充属性和方法。
        /// </summary>
        public IObjectExtendedResolver Resolver { get; set; }

        /// <summary>
        /// 参数交给脚本之前的转换，如实体换成实体包装。
        /// </summary>
        public Func<object, object> ParameterPrepareMethod { get; set; }

        /// <summary>
        /// 已注册的脚本函数。
        /// </summary>
        internal IList<ScriptFunction> Functions
        {
            get { return _functions; }
        }

        /// <summary>
        /// 注册已加载程序集中 [ScriptFunctions] 类里标记了 [Script] 的静态方法，每个都交给
        /// ScriptFunctionUtils.RegisterScriptFunctionDelegate。
        /// </summary>
        public static void InitScriptConfig()
        {
            var functions = new List<ScriptFunction>();
            // Dynamic assemblies are skipped, and only types that carry ScriptFunctionsAttribute
            // directly are taken.
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => RuntimeResolver.ResolveRuntimeTypes(a, t => t.IsDefined(typeof(ScriptFunctionsAttribute), false))))
            {
                var catalog = (ScriptFunctionsAttribute)Attribute.GetCustomAttribute(type, typeof(ScriptFunctionsAttribute));
                // Only static methods declared on the type itself are listed, public or not;
                // inherited statics are left out without FlattenHierarchy.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    var script = (ScriptAttribute)Attribute.GetCustomAttribute(method, typeof(ScriptAttribute));
                    if (script == null)
                    {
                        continue;
                    }
                    functions.Add(new ScriptFunction { Catalog = catalog.Name, Name = script.FunctionName, Method = method });
                    if (ScriptFunctionUtils.RegisterScriptFunctionDelegate != null)
                    {
                        ScriptFunctionUtils.RegisterScriptFunctionDelegate(method, script);
                    }
                }
            }
            // Only the static Manager receives the functions, even if other instances exist.
            Manager._functions = functions;
        }

        /// <summary>
        /// 给定名称的引擎；没有时 create 为 true 则创建，否则返回 null。
        /// </summary>
        public IScriptEngine GetScriptEngine(string name, bool create)
        {
            IScriptEngine engine;
            // Without create, a missing name returns null, because TryGetValue leaves engine at
            // its default.
            if (_engines.TryGetValue(name, out engine) || !create)
            {
                return engine;
            }
            // GetOrAdd makes concurrent callers share one engine per name, even if more than one
            // gets constructed.
            return _engines.GetOrAdd(name, n => new JintScriptEngine(this));
        }

        public IScriptEngine GetDefaultEngine()
        {
            return GetScriptEngine(DefaultEngineName, true);
        }

        public IScriptContext CreateContext()
        {
            return new ScriptContext();
        }

        /// <summary>
        /// 丢弃引擎和已注册的函数。
        /// </summary>
        public void Clear()
        {
            _engines.Clear();
            // Resolver and ParameterPrepareMethod are left as they are.
            _functions = new List<ScriptFunction>();
        }

        internal object PrepareParameter(object value)
        {
            return ParameterPrepareMethod == null ? value : ParameterPrepareMethod(value);
        }
    }

    /// <summary>
    /// 一个脚本函数：所属对象名（空为全局）、函数名和方法。
    /// </summary>
    internal class ScriptFunction
    {
        public string Catalog;
        public string Name;
        public MethodInfo Method;
    }

    /// <summary>
    /// 脚本引擎。
    /// </summary>
    public interface IScriptEngine
    {
        /// <summary>
        /// 在上下文的参数下运行脚本，返回脚本最后一个语句的值。
        /// </summary>
        object Run(IScriptContext context, string script);
    }

    /// <summary>
    /// 脚本运行的参数。
    /// </summary>
    public interface IScriptContext
    {
        void SetParameter(string name, object value);
    }

    internal class ScriptContext : IScriptContext
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public IDictionary<string, object> Parameters
        {
            get { return _parameters; }
        }

        public void SetParameter(string name, object value)
        {
            // Setting a name again replaces its value, so the script sees the last one set.
            _parameters[name] = value;
        }
    }
}
