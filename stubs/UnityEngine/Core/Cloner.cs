// Stand-in for Unity's serialization as Instantiate and AddComponent use it: field copying with reference remapping, and default values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> s_Copied = new Dictionary<Type, FieldInfo[]>();

        private static bool IsStandInAssembly(Assembly a)
        {
            string n = a.GetName().Name;
            return n == "UnityEngine" || n == "Plugins";
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && ((t.Attributes & TypeAttributes.Serializable) != 0 || IsEngineValueClass(t)) && t != typeof(string) && !t.IsArray
                && !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t));
        }

        private static readonly string[] s_EngineValueClasses = { "AnimationCurve", "Gradient", "UnityEventBase", "UnityEvent", "GUIStyle", "RectOffset", "GUIContent" };

        private static bool IsEngineValueClass(Type t)
        {
            for (; t != null && t.Assembly == typeof(Object).Assembly; t = t.BaseType)
            {
                if (Array.IndexOf(s_EngineValueClasses, t.Name) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsSerializableType(Type t, bool element, bool lenient)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsValueType)
            {
                // With lenient set, any struct passes; Unity serializes only engine structs and
                // structs marked Serializable.
                return lenient || (t.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal) || (t.Attributes & TypeAttributes.Serializable) != 0;
            }
            if (t.IsArray)
            {
                return !element && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true, lenient);
            }
            if (IsListType(t))
            {
                return !element && IsSerializableType(t.GetGenericArguments()[0], true, lenient);
            }
            return IsSerializableClass(t);
        }

        private static bool UnitySerializes(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(f.FieldType, false, false);
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Serialized)
            {
                if (s_Serialized.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (UnitySerializes(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                FieldInfo[] result = list.ToArray();
                s_Serialized[type] = result;
                return result;
            }
        }

        private static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_Copied)
            {
                if (s_Copied.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    bool standIn = IsStandInAssembly(t.Assembly);
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (f.IsStatic || f.IsLiteral)
                        {
                            continue;
                        }
                        if (standIn ? (!f.IsInitOnly && IsSerializableType(f.FieldType, false, true)) : UnitySerializes(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                FieldInfo[] result = list.ToArray();
                s_Copied[type] = result;
                return result;
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void ApplyDefaults(object target) => ApplyDefaults(target, 0);

        private static void ApplyDefaults(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.FieldType.IsValueType)
                {
                    continue;
                }
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string))
                {
                    value = "";
                }
                else if (t.IsArray)
                {
                    value = Array.CreateInstance(t.GetElementType(), 0);
                }
                else if (IsListType(t))
                {
                    value = Activator.CreateInstance(t);
                }
                else if (IsSerializableClass(t) && depth < MaxDepth)
                {
                    value = NewInstance(t);
                    ApplyDefaults(value, depth + 1);
                }
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        internal static Object CopyAsset(Object source)
        {
            Object copy = source.ShallowCopy();
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (FieldInfo f in CopiedFields(source.GetType()))
            {
                f.SetValue(copy, CopyValue(f.GetValue(source), map, 0));
            }
            return copy;
        }

        internal static void CopyComponent(Component source, Component target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopiedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (depth > MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            if (t.IsValueType)
            {
                return HasReferences(t) ? CopyFields(value, RuntimeHelpers.GetUninitializedObject(t), AllFields(t), map, depth) : value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsListType(t))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                foreach (object item in source)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (IsSerializableClass(t))
            {
                FieldInfo[] fields = IsStandInAssembly(t.Assembly) ? CopiedFields(t) : SerializedFields(t);
                return CopyFields(value, NewInstance(t), fields, map, depth + 1);
            }
            return value;
        }

        private static object CopyFields(object source, object target, FieldInfo[] fields, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in fields)
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
            return target;
        }

        private static FieldInfo[] AllFields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        private static readonly Dictionary<Type, bool> s_HasReferences = new Dictionary<Type, bool>();

        private static bool HasReferences(Type t)
        {
            lock (s_HasReferences)
            {
                if (s_HasReferences.TryGetValue(t, out bool cached))
                {
                    return cached;
                }
            }
            bool result = false;
            foreach (FieldInfo f in AllFields(t))
            {
                Type ft = f.FieldType;
                if (!ft.IsPrimitive && !ft.IsEnum && (!ft.IsValueType || HasReferences(ft)))
                {
                    result = true;
                    break;
                }
            }
            lock (s_HasReferences)
            {
                s_HasReferences[t] = result;
            }
            return result;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if ((object)sourceRoot == null)
            {
                ConstructorInfo copyCtor = original.GetType().GetConstructor(new[] { original.GetType() });
                Object copy = copyCtor != null ? (Object)copyCtor.Invoke(new object[] { original }) : Serialization.CopyAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component source, Component target)> pairs = new List<(Component, Component)>();
            GameObject root;
            EngineLoop.s_CreatingAssets++;
            try
            {
                root = CloneTree(sourceRoot.m_Transform, map, pairs);
            }
            finally
            {
                EngineLoop.s_CreatingAssets--;
            }
            foreach ((Component source, Component target) in pairs)
            {
                Serialization.CopyComponent(source, target, map);
            }
            root.m_Name = sourceRoot.m_Name + "(Clone)";
            Transform rt = root.m_Transform;
            Transform st = sourceRoot.m_Transform;
            if (position.HasValue)
            {
                rt.localPosition = position.Value;
                rt.localRotation = rotation.Value;
                rt.localScale = st.localScale;
            }
            else
            {
                rt.localPosition = st.localPosition;
                rt.localRotation = st.localRotation;
                rt.localScale = st.localScale;
            }
            foreach (Transform t in EngineLoop.Subtree(rt))
            {
                GameObject g = t.m_GameObject;
                g.m_IsAsset = false;
                EngineLoop.Register(g);
            }
            root.m_Scene = SceneManagement.SceneManager.CreationScene;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (worldSpace)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            EngineLoop.RefreshActive(root);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CloneTree(Transform source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject sg = source.m_GameObject;
            GameObject g = new GameObject(sg.m_Name);
            g.m_ActiveSelf = sg.m_ActiveSelf;
            g.tag = sg.tag;
            g.layer = sg.layer;
            g.isStatic = sg.isStatic;
            g.hideFlags = sg.hideFlags;
            map[sg] = g;
            map[source] = g.m_Transform;
            Transform t = g.m_Transform;
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            foreach (Component c in sg.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = EngineLoop.CreateComponent(g, c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                copy.hideFlags = c.hideFlags;
                g.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.m_Children)
            {
                GameObject childCopy = CloneTree(child, map, pairs);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }
            return g;
        }
    }
}
