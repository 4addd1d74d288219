// Stand-in for Spring.NET's AOP proxy factory and the AOP Alliance interfaces (Spring.Aop.Framework,
// AopAlliance), which no registry serves: only the members that the project calls. The proxies
// are made by Castle DynamicProxy; the advices run in the order added, and Proceed() calls the next.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AopAlliance.Aop;
using AopAlliance.Intercept;
using Castle.DynamicProxy;

namespace AopAlliance.Aop
{
    /// <summary>Advice that can be put on a proxy.</summary>
    public interface IAdvice
    {
    }
}

namespace AopAlliance.Intercept
{
    /// <summary>A call on a proxy, handed along the chain of interceptors.</summary>
    public interface IMethodInvocation
    {
        MethodInfo Method { get; }

        object[] Arguments { get; }

        /// <summary>Runs the next interceptor of the chain and gives its result.</summary>
        object Proceed();
    }

    /// <summary>Advice that wraps a method call.</summary>
    public interface IMethodInterceptor : IAdvice
    {
        object Invoke(IMethodInvocation invocation);
    }
}

namespace Spring.Aop.Framework
{
    /// <summary>Builds a proxy that implements the added interfaces and runs the added advices.</summary>
    public class ProxyFactory
    {
        private static readonly ProxyGenerator _generator = new ProxyGenerator();
        private readonly List<Type> _interfaces = new List<Type>();
        private readonly List<IMethodInterceptor> _advices = new List<IMethodInterceptor>();

        public void AddInterface(Type intf)
        {
            if (!_interfaces.Contains(intf))
            {
                _interfaces.Add(intf);
            }
        }

        public void AddAdvice(IAdvice advice)
        {
            _advices.Add((IMethodInterceptor)advice);
        }

        public void AddAdvice(int position, IAdvice advice)
        {
            _advices.Insert(position, (IMethodInterceptor)advice);
        }

        public object GetProxy()
        {
            return _generator.CreateInterfaceProxyWithoutTarget(_interfaces[0], _interfaces.Skip(1).ToArray(), new Chain(_advices.ToArray()));
        }

        public static object GetProxy(Type intf, IMethodInterceptor interceptor)
        {
            var factory = new ProxyFactory();
            factory.AddInterface(intf);
            factory.AddAdvice(interceptor);
            return factory.GetProxy();
        }

        private class Chain : IInterceptor
        {
            private readonly IMethodInterceptor[] _advices;

            public Chain(IMethodInterceptor[] advices)
            {
                _advices = advices;
            }

            public void Intercept(IInvocation invocation)
            {
                invocation.ReturnValue = new Invocation(_advices, invocation, 0).Proceed();
            }
        }

        private class Invocation : IMethodInvocation
        {
            private readonly IMethodInterceptor[] _advices;
            private readonly IInvocation _invocation;
            private readonly int _index;

            public Invocation(IMethodInterceptor[] advices, IInvocation invocation, int index)
            {
                _advices = advices;
                _invocation = invocation;
                _index = index;
            }

            public MethodInfo Method
            {
                get { return _invocation.Method; }
            }

            public object[] Arguments
            {
                get { return _invocation.Arguments; }
            }

            public object Proceed()
            {
                if (_index >= _advices.Length)
                {
                    throw new InvalidOperationException("No interceptor left to proceed to: " + Method.Name);
                }
                return _advices[_index].Invoke(new Invocation(_advices, _invocation, _index + 1));
            }
        }
    }
}
