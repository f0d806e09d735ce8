// Stand-in for UnboundLib.Networking: [UnboundRPC] static methods run here (RPC) or for nobody else (RPC_Others, offline).
using System;
using System.Linq;
using System.Reflection;

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute
    {
        public string EventID;
        public UnboundRPC() { }
        public UnboundRPC(string eventID) { EventID = eventID; }
    }

    public static class NetworkingManager
    {
        private const BindingFlags Any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static void RPC(Type targetType, string methodName, params object[] data)
        {
            data ??= new object[] { null };
            var method = Find(targetType, methodName, data);
            if (method == null) return;
            try { method.Invoke(null, Args(method, data)); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // Offline there are no other clients; a missing handler is still reported.
        public static void RPC_Others(Type targetType, string methodName, params object[] data) => Find(targetType, methodName, data ?? new object[] { null });

        // The [UnboundRPC] method of that name (preferring one taking as many arguments as sent); a missing one is logged as an error.
        private static MethodInfo Find(Type targetType, string methodName, object[] data)
        {
            var method = targetType.GetMethods(Any)
                .Where(m => m.Name == methodName && m.GetCustomAttribute<UnboundRPC>() != null)
                .OrderByDescending(m => m.GetParameters().Length == data.Length)
                .FirstOrDefault();
            if (method == null) UnityEngine.Debug.LogError("[UnboundLib] no [UnboundRPC] method " + targetType.FullName + "." + methodName);
            return method;
        }

        // Converts numbers to the parameter types (an int sent to a float parameter) and fills optional ones.
        internal static object[] Args(MethodBase method, object[] data)
        {
            var ps = method.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i >= data.Length) { args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null; continue; }
                object v = data[i];
                Type t = ps[i].ParameterType;
                if (v != null && !t.IsInstanceOfType(v) && v is IConvertible && (t.IsPrimitive || t.IsEnum))
                    v = t.IsEnum ? Enum.ToObject(t, v) : Convert.ChangeType(v, t);
                args[i] = v;
            }
            return args;
        }
    }
}
