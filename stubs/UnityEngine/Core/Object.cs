// Stand-in for Unity's Object: identity, destroyed-as-null equality, Instantiate, Destroy and the Find functions.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_NextInstanceId;

        private int m_InstanceID;
        private string m_ObjectName;
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
        }

        public string name
        {
            get
            {
                GameObject go = this as GameObject ?? (this as Component)?.m_GameObject;
                return (object)go != null ? go.m_Name : m_ObjectName;
            }
            set
            {
                GameObject go = this as GameObject ?? (this as Component)?.m_GameObject;
                if ((object)go != null)
                {
                    go.m_Name = value;
                }
                else
                {
                    m_ObjectName = value;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            Object otherAsObject = other as Object;
            if ((object)otherAsObject == null && other != null)
            {
                return false;
            }
            return CompareBaseObjects(this, otherAsObject);
        }

        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        internal bool IsAlive => !m_Destroyed;

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (rhsNull)
            {
                return !lhs.IsAlive;
            }
            if (lhsNull)
            {
                return !rhs.IsAlive;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);
        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            return copy;
        }

        private static void CheckOriginal(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
        }

        public static Object Instantiate(Object original)
        {
            CheckOriginal(original);
            return Cloner.Instantiate(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            CheckOriginal(original);
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            CheckOriginal(original);
            return Cloner.Instantiate(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, so assets and scene objects are destroyed alike.
        /// Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if ((object)obj == null)
            {
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if ((object)go == null || go.m_Destroyed)
            {
                return;
            }
            // A child object makes its root persist here without any warning. Unity logs a warning
            // that DontDestroyOnLoad only works for root GameObjects or components on root
            // GameObjects.
            GameObject root = go.transform.root.gameObject;
            root.m_Scene = SceneManagement.SceneManager.s_DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindObjects(type, false))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.FindObjects(typeof(T), includeInactive))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        public static Object[] FindSceneObjectsOfType(Type type) => TypedArray(type, EngineLoop.FindObjects(type, false));

        private static Object[] TypedArray(Type type, IEnumerable<Object> objects)
        {
            List<Object> list = new List<Object>(objects);
            Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Object[] result = (Object[])Array.CreateInstance(elementType, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = list[i];
            }
            return result;
        }
    }
}
