// Stand-in for Unity's GameObject: components, active state, tags, layers, Find and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_ActiveInHierarchy;
        internal bool m_IsAsset;
        internal SceneData m_Scene;
        internal string m_Name;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            m_IsAsset = EngineLoop.s_CreatingAssets > 0;
            m_Transform = (Transform)EngineLoop.CreateComponent(this, typeof(Transform));
            m_Components.Add(m_Transform);
            if (!m_IsAsset)
            {
                m_Scene = SceneManager.CreationScene;
                EngineLoop.Register(this);
                m_ActiveInHierarchy = true;
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy;

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active
        {
            get => m_ActiveInHierarchy;
            set => SetActive(value);
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            EngineLoop.RefreshActive(this);
        }

        [Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in EngineLoop.Subtree(m_Transform))
            {
                t.m_GameObject.m_ActiveSelf = state;
            }
            EngineLoop.RefreshActive(this);
        }

        public string tag
        {
            get => m_Tag;
            // This stub accepts any string as a tag, and null or empty becomes "Untagged". Unity
            // throws when the tag is not defined in the Tag Manager.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get
            {
                SceneData data = m_Transform.root.m_GameObject.m_Scene;
                return data == null ? default : new Scene(data.handle);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => EngineLoop.AddComponent(this, componentType);

        private static bool Matches(Component c, Type type) => type.IsInstanceOfType(c);

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (Matches(c, type))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if (c.GetType().Name == type || c.GetType().FullName == type)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (Transform t in EngineLoop.Subtree(m_Transform))
            {
                if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy)
                {
                    continue;
                }
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy)
                {
                    continue;
                }
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Transform t in EngineLoop.Subtree(m_Transform))
            {
                if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.m_GameObject.m_Components)
                {
                    if (c is T tc)
                    {
                        results.Add(tc);
                    }
                }
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in EngineLoop.Subtree(m_Transform))
            {
                received |= Messages.SendToObject(t.m_GameObject, methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in EngineLoop.LiveObjects())
                {
                    if (go.m_ActiveInHierarchy && go.m_Name == name)
                    {
                        return go;
                    }
                }
                return null;
            }
            bool fromRoot = name[0] == '/';
            string path = fromRoot ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in EngineLoop.LiveObjects())
            {
                if (go.m_Name != first || (fromRoot && go.m_Transform.m_Parent != null))
                {
                    continue;
                }
                Transform found = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
                if (found != null && found.m_GameObject.m_ActiveInHierarchy)
                {
                    return found.m_GameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// An undefined tag just gives an empty array in this stub, while Unity throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineLoop.LiveObjects())
            {
                if (go.m_ActiveInHierarchy && go.m_Tag == tag)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }
    }
}
