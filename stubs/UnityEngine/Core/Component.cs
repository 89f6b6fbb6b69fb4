// Stand-in for Unity's Component and Behaviour: the owner object, enabled state and the lookups forwarded to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;

        public Component()
        {
            m_GameObject = EngineLoop.s_PendingOwner;
        }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        /// <summary>
        /// Unity's Component also offers GetComponentInChildren&lt;T&gt;(bool includeInactive);
        /// only this form, which passes false, exists here.
        /// </summary>
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => m_GameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => m_GameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, parameter, options);
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb)
                {
                    EngineLoop.EnabledChanged(mb);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && (object)m_GameObject != null && m_GameObject.m_ActiveInHierarchy;
    }
}
