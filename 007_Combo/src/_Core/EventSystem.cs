/*
 * Keeps a process-wide table from event type to handlers and calls them synchronously on the
 * thread that invokes the event. Register reflects over the listener's class hierarchy through
 * BoundMethods and files each method under its exact parameter type. Invoke looks up only
 * typeof(T), so a handler that takes a base event type never receives a derived event. Handlers
 * run in registration order, and the table lock is held only while the table is read or changed,
 * never while a handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace _Core
{
    /// <summary>
    /// Synchronous event bus: Register files each [BindEvent] method of a listener under its single
    /// parameter type, and Invoke calls every handler filed under the event's type.
    /// </summary>
    public static class EventSystem
    {
        [AttributeUsage(AttributeTargets.Method)]
        public class BindEventAttribute : Attribute
        {
        }

        private class Handler
        {
            public object listener;
            public MethodInfo method;
        }

        private static readonly Dictionary<Type, List<Handler>> handlers = new Dictionary<Type, List<Handler>>();

        public static void Register(object listener)
        {
            lock (handlers)
            {
                // A null listener throws NullReferenceException at GetType, before anything is
                // filed.
                foreach (var method in BoundMethods(listener.GetType()))
                {
                    var eventType = method.GetParameters()[0].ParameterType;
                    if (!handlers.TryGetValue(eventType, out var list))
                    {
                        list = new List<Handler>();
                        handlers[eventType] = list;
                    }
                    // Registering the same listener twice keeps one entry per method.
                    if (!list.Any(h => ReferenceEquals(h.listener, listener) && h.method == method))
                    {
                        list.Add(new Handler { listener = listener, method = method });
                    }
                }
            }
        }

        public static void UnRegister(object listener)
        {
            lock (handlers)
            {
                foreach (var list in handlers.Values)
                {
                    // Lists emptied here stay in the table, and an unknown listener changes
                    // nothing. A handler removed during dispatch still runs for that event, since
                    // Invoke iterates its copy.
                    list.RemoveAll(h => ReferenceEquals(h.listener, listener));
                }
            }
        }

        public static void Invoke<T>(T evt) where T : Event<T>, new()
        {
            List<Handler> targets;
            lock (handlers)
            {
                // A copy, so handlers may register or unregister while the event is dispatched.
                if (!handlers.TryGetValue(typeof(T), out var list)) return;
                targets = new List<Handler>(list);
            }
            foreach (var handler in targets)
            {
                try
                {
                    handler.method.Invoke(handler.listener, new object[] { evt });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    // Rethrowing the inner exception keeps its own stack trace. The exception
                    // leaves Invoke, so the remaining handlers for this event are not called.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// Instance methods of any visibility, inherited ones included; an override counts once.
        /// </summary>
        private static IEnumerable<MethodInfo> BoundMethods(Type type)
        {
            var seen = new HashSet<MethodInfo>();
            for (var t = type; t != null; t = t.BaseType)
            {
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var method in t.GetMethods(flags))
                {
                    // An override's base definition is the method it overrides. The derived class
                    // is walked first, so the override is kept and the base declaration is
                    // skipped.
                    if (!seen.Add(method.GetBaseDefinition())) continue;
                    var parameters = method.GetParameters();
                    // With inherit true, an override without [BindEvent] still counts when the
                    // declaration it overrides carries it.
                    if (parameters.Length == 1 && typeof(Event).IsAssignableFrom(parameters[0].ParameterType)
                        && Attribute.IsDefined(method, typeof(BindEventAttribute), true))
                    {
                        yield return method;
                    }
                }
            }
        }
    }
}
