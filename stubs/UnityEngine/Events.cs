// Stand-in for UnityEngine.Events: persistent calls loaded with an asset (target, method name,
// optional constant argument) and listeners added in code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object arg;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();

        protected void Call(object[] eventArgs)
        {
            foreach (PersistentCall call in calls.ToList())
            {
                if (!call.target) continue;
                MethodInfo[] methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == call.method).ToArray();
                MethodInfo method;
                object[] args;
                if (call.arg != null)
                {
                    method = methods.First(m => m.GetParameters().Length == 1);
                    args = [Convert.ChangeType(call.arg, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture)];
                }
                else
                {
                    // With no constant argument, the call gets the event's argument only if a
                    // one-parameter overload accepts it, and otherwise falls back to a
                    // parameterless overload. In Unity each persistent call stores its own mode
                    // instead.
                    method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && eventArgs.Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(eventArgs[0]));
                    args = method != null ? eventArgs : [];
                    method ??= methods.First(m => m.GetParameters().Length == 0);
                }
                method.Invoke(call.target, args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            Call([]);
            foreach (Action listener in listeners.ToList()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            Call([arg0]);
            foreach (Action<T0> listener in listeners.ToList()) listener(arg0);
        }
    }
}
