// Stand-in for Unity's script messaging: finds callbacks by name (private and inherited too) and calls them, logging exceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] FindMethods(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out MethodInfo[] cached))
                {
                    return cached;
                }
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                        {
                            found.Add(m);
                        }
                    }
                }
                MethodInfo[] result = found.ToArray();
                s_Methods[(type, name)] = result;
                return result;
            }
        }

        private static MethodInfo FindNoArgs(Type type, string name)
        {
            foreach (MethodInfo m in FindMethods(type, name))
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            return null;
        }

        private static bool TryBind(MethodInfo m, object value, out object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0)
            {
                args = null;
                return true;
            }
            Type pt = ps[0].ParameterType;
            if (value == null)
            {
                args = new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
                return true;
            }
            if (pt.IsInstanceOfType(value))
            {
                args = new[] { value };
                return true;
            }
            if (value is IConvertible && (pt.IsPrimitive || pt == typeof(decimal) || pt == typeof(string)))
            {
                try
                {
                    args = new[] { Convert.ChangeType(value, pt, System.Globalization.CultureInfo.InvariantCulture) };
                    return true;
                }
                catch (Exception)
                {
                }
            }
            args = null;
            return false;
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindNoArgs(mb.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = Invoke(m, mb, null);
                if (result is IEnumerator routine && mb.m_GameObject.m_ActiveInHierarchy && !mb.m_Destroyed)
                {
                    Coroutines.Start(mb, routine, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
        }

        internal static bool Send(Component target, string name, object value)
        {
            foreach (MethodInfo m in FindMethods(target.GetType(), name))
            {
                if (!TryBind(m, value, out object[] args))
                {
                    continue;
                }
                try
                {
                    object result = Invoke(m, target, args);
                    if (result is IEnumerator routine && target is MonoBehaviour mb && mb.m_GameObject.m_ActiveInHierarchy)
                    {
                        Coroutines.Start(mb, routine, null);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e, target);
                }
                return true;
            }
            return false;
        }

        internal static bool SendToObject(GameObject go, string name, object value)
        {
            if (go.m_Destroyed || !go.m_ActiveInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!c.m_Destroyed && Send(c, name, value))
                {
                    received = true;
                }
            }
            return received;
        }

        internal static bool InvokeByName(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindNoArgs(mb.GetType(), name);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = Invoke(m, mb, null);
                if (result is IEnumerator routine && mb.m_GameObject.m_ActiveInHierarchy)
                {
                    Coroutines.Start(mb, routine, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
            return true;
        }

        internal static IEnumerator InvokeForEnumerator(MonoBehaviour mb, string name, object value)
        {
            foreach (MethodInfo m in FindMethods(mb.GetType(), name))
            {
                if (!typeof(IEnumerator).IsAssignableFrom(m.ReturnType) || !TryBind(m, value, out object[] args))
                {
                    continue;
                }
                return (IEnumerator)Invoke(m, mb, args);
            }
            return null;
        }
    }
}
