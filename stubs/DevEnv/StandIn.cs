// Stands in for Visual Studio: hands out an interface of EnvDTE, EnvDTE80 or CommandBars whose calls go to
// the member of the same name on a plain object of this host (get_X and set_X to its property X).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DevEnv
{
    public class StandIn : RealProxy, IRemotingTypeInfo
    {
        private readonly Type type;
        private readonly object target;

        private StandIn(Type type, object target) : base(type)
        {
            this.type = type;
            this.target = target;
        }

        public static T Of<T>(object target)
        {
            return (T)Of(typeof(T), target);
        }

        public static object Of(Type type, object target)
        {
            return new StandIn(type, target).GetTransparentProxy();
        }

        /// <summary>The object behind an interface handed out here, else the value itself.</summary>
        public static object Unwrap(object value)
        {
            StandIn standIn = RemotingServices.IsTransparentProxy(value) ? RemotingServices.GetRealProxy(value) as StandIn : null;
            return standIn == null ? value : standIn.target;
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            MethodInfo member = target.GetType().GetMethod(call.MethodName);
            if (member == null)
            {
                return new ReturnMessage(new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName), call);
            }
            object[] args = call.Args.Select(Unwrap).ToArray();
            try
            {
                object result = member.Invoke(target, args);
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                if (result != null && returnType.IsInterface && !returnType.IsInstanceOfType(result))
                {
                    result = Of(returnType, result);
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }

        public string TypeName { get; set; }

        /// <summary>As a COM object answers by interface id: DTE and _DTE, for example, share one.</summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsAssignableFrom(type) || type.GetInterfaces().Concat(new[] { type }).Any(i => i.GUID == fromType.GUID);
        }
    }
}
