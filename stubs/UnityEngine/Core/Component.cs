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
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t, false);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t, false);
        public Component GetComponentInParent(Type t, bool includeInactive) => m_GameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type t) => m_GameObject.GetComponentsInChildren(t, false);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type t) => m_GameObject.GetComponentsInParent(t, false);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => m_GameObject.GetComponentsInParent(t, includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName) => m_GameObject.SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => m_GameObject.SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, value, options);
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
