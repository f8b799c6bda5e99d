using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// An object of interface T for what a test does not run for real (the host's operations and
    /// notifications, 004's barcode helper and lock watcher): a member given in Answers returns
    /// what it computes; any other returns nothing (an interface result is another such object).
    /// Every call is recorded.
    /// </summary>
    public sealed class HostDouble<T> : RealProxy
    {
        public HostDouble() : base(typeof(T))
        {
        }

        public Dictionary<string, Func<object[], object>> Answers { get; } = new Dictionary<string, Func<object[], object>>();

        public ConcurrentQueue<(string Member, object[] Args)> Calls { get; } = new ConcurrentQueue<(string, object[])>();

        public T Object => (T)GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Enqueue((call.MethodName, call.Args));
            var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            var result = Answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args) : Nothing(returnType);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private static object Nothing(Type type) =>
            type == typeof(void) ? null
            : type.IsValueType ? Activator.CreateInstance(type)
            : type.IsInterface ? ((RealProxy)Activator.CreateInstance(typeof(HostDouble<>).MakeGenericType(type))).GetTransparentProxy()
            : null;
    }
}
