/*
 * Runs each script on a fresh Jint engine, so no state carries over between runs. Registered
 * functions without a catalog become globals; the rest become methods of one global object per
 * catalog. Functions sharing a name become one function that picks among their methods by argument
 * count. Context parameters, after the manager's preparation step, are then set as globals. Every
 * CLR object Jint wraps goes through Wrap to gain the resolver's extra members, and values coming
 * back are converted by ToClr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;
using VALRELIO.Runtime.Scripts.Extended;

namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 在 Jint 上运行 JavaScript：注册的脚本函数是全局函数或其对象的方法，上下文的参数是全局变量，
    /// 对象的补充属性和方法由 Resolver 给出。
    /// </summary>
    internal class JintScriptEngine : IScriptEngine
    {
        private readonly ScriptEngineManager _manager;

        public JintScriptEngine(ScriptEngineManager manager)
        {
            _manager = manager;
        }

        public object Run(IScriptContext context, string script)
        {
            var engine = new Engine(options => options.SetWrapObjectHandler(Wrap));
            foreach (var catalog in _manager.Functions.GroupBy(f => f.Catalog ?? ""))
            {
                JsObject holder = catalog.Key == "" ? null : new JsObject(engine);
                foreach (var function in catalog.GroupBy(f => f.Name))
                {
                    var clrFunction = CreateFunction(engine, function.Key, function.Select(f => f.Method).ToList(), null);
                    if (holder == null) engine.SetValue(function.Key, clrFunction); else holder.Set(function.Key, clrFunction);
                }
                if (holder != null)
                {
                    engine.SetValue(catalog.Key, holder);
                }
            }
            // Parameters are set after the functions, so a parameter named like a function or
            // catalog replaces it for this run.
            foreach (var parameter in ((ScriptContext)context).Parameters)
            {
                engine.SetValue(parameter.Key, JsValue.FromObject(engine, _manager.PrepareParameter(parameter.Value)));
            }
            return ToClr(engine.Evaluate(script), typeof(object));
        }

        private ObjectInstance Wrap(Engine engine, object target, Type type)
        {
            IObjectExtendedResolver resolver = _manager.Resolver;
            // Members are resolved from the object's runtime type, not from the declared type Jint
            // passes in.
            IList<IExtendedAccessor> properties = resolver == null ? null : resolver.ResolveProperty(target.GetType());
            IDictionary<string, IList<MethodInfo>> methods = resolver == null ? null : resolver.ResolveMethod(target.GetType());
            ObjectInstance inner = ObjectWrapper.Create(engine, target, type);
            if (properties == null && methods == null)
            {
                return inner;
            }
            return new ExtendedObject(engine, inner, target, properties, methods);
        }

        /// <summary>
        /// 调用给定方法之一（按参数个数选择）的脚本函数；参数转为方法参数的类型。
        /// </summary>
        private static ClrFunction CreateFunction(Engine engine, string name, IList<MethodInfo> methods, object target)
        {
            return new ClrFunction(engine, name, (thisObj, args) =>
            {
                // An exact parameter count wins; otherwise the first method in list order with
                // more parameters is used, and if none has enough, First throws
                // InvalidOperationException.
                MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length)
                    ?? methods.First(m => m.GetParameters().Length >= args.Length);
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Missing trailing arguments take the parameter's default value or null; for
                    // f(a, b = 2) called with one argument, values is [a, 2].
                    values[i] = i < args.Length ? ToClr(args[i], parameters[i].ParameterType)
                        : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                }
                try
                {
                    return JsValue.FromObject(engine, method.Invoke(target, values));
                }
                catch (TargetInvocationException e)
                {
                    // The method's own exception is rethrown in place of the reflection wrapper,
                    // so callers see the original exception type.
                    throw e.InnerException;
                }
            });
        }

        /// <summary>
        /// 脚本的值转为给定类型的值；日期为本地时间。
        /// </summary>
        internal static object ToClr(JsValue value, Type type)
        {
            object result = value.ToObject();
            if (result is DateTime)
            {
                result = ((DateTime)result).ToLocalTime();
            }
            if (result == null || type.IsInstanceOfType(result))
            {
                // A null result for a value type becomes its default, such as 0 for int; for a
                // reference type it stays null.
                return result == null && type.IsValueType ? Activator.CreateInstance(type) : result;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Nullable targets convert to their underlying type. Enums go through Int64, so a
            // number 2 becomes the enum value 2. Other types use Convert.ChangeType, which throws
            // when no conversion exists.
            return type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(result)) : Convert.ChangeType(result, type);
        }

        /// <summary>
        /// 带补充属性和方法的对象，其余成员交给 Jint 的对象包装。
        /// </summary>
        private class ExtendedObject : ObjectInstance, IObjectWrapper
        {
            private readonly ObjectInstance _inner;
            private readonly Dictionary<string, IExtendedAccessor> _properties;
            private readonly Dictionary<string, ClrFunction> _methods;

            public ExtendedObject(Engine engine, ObjectInstance inner, object target, IList<IExtendedAccessor> properties,
                IDictionary<string, IList<MethodInfo>> methods) : base(engine)
            {
                _inner = inner;
                Target = target;
                // Duplicate property names make ToDictionary throw; methods become functions bound
                // to the target once, when the wrapper is built.
                _properties = (properties ?? new IExtendedAccessor[0]).ToDictionary(p => p.PropertyName);
                _methods = (methods ?? new Dictionary<string, IList<MethodInfo>>())
                    .ToDictionary(m => m.Key, m => CreateFunction(engine, m.Key, m.Value, target));
            }

            /// <summary>
            /// Exposed through IObjectWrapper so that Jint hands the original CLR object back when
            /// the value leaves the script.
            /// </summary>
            public object Target { get; private set; }

            public override JsValue Get(JsValue property, JsValue receiver)
            {
                string name = property.ToString();
                IExtendedAccessor accessor;
                ClrFunction method;
                // Extra properties take precedence over extra methods, which take precedence over
                // the wrapped object's own members of the same name.
                if (_properties.TryGetValue(name, out accessor))
                {
                    return JsValue.FromObject(Engine, accessor.Get(Target));
                }
                return _methods.TryGetValue(name, out method) ? method : _inner.Get(property, receiver);
            }

            public override bool Set(JsValue property, JsValue value, JsValue receiver)
            {
                IExtendedAccessor accessor;
                if (_properties.TryGetValue(property.ToString(), out accessor))
                {
                    // The script value is converted to the accessor's declared type before it is
                    // stored; other names are written through the inner wrapper.
                    accessor.Set(Target, ToClr(value, accessor.PropertyType));
                    return true;
                }
                return _inner.Set(property, value, receiver);
            }

            public override bool HasProperty(JsValue property)
            {
                string name = property.ToString();
                return _properties.ContainsKey(name) || _methods.ContainsKey(name) || _inner.HasProperty(property);
            }

            public override PropertyDescriptor GetOwnProperty(JsValue property)
            {
                string name = property.ToString();
                if (_properties.ContainsKey(name) || _methods.ContainsKey(name))
                {
                    // Extra members are reported with their current value, writable but neither
                    // enumerable nor configurable.
                    return new PropertyDescriptor(Get(property, this), PropertyFlag.AllForbidden | PropertyFlag.Writable);
                }
                return _inner.GetOwnProperty(property);
            }
        }
    }
}
