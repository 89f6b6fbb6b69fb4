// Stand-in for Unity's native engine side: the object registry, activation, destruction and the player loop.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        [ThreadStatic] internal static GameObject s_PendingOwner;
        internal static int s_CreatingAssets;

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        internal static bool s_QuitDone;

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> LiveObjects()
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                GameObject go = s_Objects[i];
                if (!go.m_Destroyed && !go.m_IsAsset)
                {
                    yield return go;
                }
            }
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = s_PendingOwner;
            s_PendingOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                s_PendingOwner = previous;
            }
            c.m_GameObject = go;
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (go.m_Destroyed)
            {
                Debug.LogError("Cannot add a component to a destroyed GameObject");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type) && go.m_Transform != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.m_Name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (required != null && (object)go.GetComponent(required) == null && !required.IsAbstract)
                    {
                        AddComponent(go, required);
                    }
                }
            }
            Component c = CreateComponent(go, type);
            Serialization.ApplyDefaults(c);
            go.m_Components.Add(c);
            if (go.m_ActiveInHierarchy)
            {
                ActivateComponent(c);
            }
            return c;
        }

        internal static List<Transform> Subtree(Transform root)
        {
            List<Transform> list = new List<Transform>();
            Collect(root, list);
            return list;
        }

        private static void Collect(Transform t, List<Transform> list)
        {
            list.Add(t);
            for (int i = 0; i < t.m_Children.Count; i++)
            {
                Collect(t.m_Children[i], list);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactive && !go.m_ActiveInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void RefreshActive(GameObject go)
        {
            List<GameObject> changed = new List<GameObject>();
            foreach (Transform t in Subtree(go.m_Transform))
            {
                GameObject g = t.m_GameObject;
                bool parentActive = t.m_Parent == null || t.m_Parent.m_GameObject.m_ActiveInHierarchy;
                bool now = !g.m_IsAsset && !g.m_Destroyed && g.m_ActiveSelf && parentActive;
                if (now != g.m_ActiveInHierarchy)
                {
                    g.m_ActiveInHierarchy = now;
                    changed.Add(g);
                }
            }
            foreach (GameObject g in changed)
            {
                if (g.m_Destroyed)
                {
                    continue;
                }
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (g.m_ActiveInHierarchy)
                    {
                        ActivateComponent(c);
                    }
                    else
                    {
                        DeactivateComponent(c, true);
                    }
                }
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !mb.m_GameObject.m_ActiveInHierarchy)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.CallLifecycle(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.m_ActiveInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Messages.CallLifecycle(mb, "OnEnable");
            }
        }

        private static void DeactivateComponent(Component c, bool objectDeactivated)
        {
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (objectDeactivated)
            {
                Coroutines.StopAll(mb);
            }
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Awoken || !mb.m_GameObject.m_ActiveInHierarchy)
            {
                return;
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messages.CallLifecycle(mb, "OnEnable");
            }
            else if (!mb.m_Enabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<Transform> subtree = Subtree(go.m_Transform);
            List<GameObject> disabled = new List<GameObject>();
            foreach (Transform t in subtree)
            {
                if (t.m_GameObject.m_ActiveInHierarchy)
                {
                    t.m_GameObject.m_ActiveInHierarchy = false;
                    disabled.Add(t.m_GameObject);
                }
            }
            foreach (GameObject g in disabled)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    DeactivateComponent(c, true);
                }
            }
            foreach (Transform t in subtree)
            {
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    {
                        Messages.CallLifecycle(mb, "OnDestroy");
                    }
                }
            }
            foreach (Transform t in subtree)
            {
                GameObject g = t.m_GameObject;
                foreach (Component c in g.m_Components)
                {
                    ReleaseComponent(c);
                }
                g.m_Destroyed = true;
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                DeactivateComponent(mb, false);
                if (mb.m_Awoken)
                {
                    Messages.CallLifecycle(mb, "OnDestroy");
                }
            }
            c.m_GameObject?.m_Components.Remove(c);
            ReleaseComponent(c);
        }

        private static void ReleaseComponent(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_DestroyQueue.Count - 1; i >= 0; i--)
                {
                    if (s_DestroyQueue[i].obj.m_Destroyed)
                    {
                        s_DestroyQueue.RemoveAt(i);
                    }
                    else if (s_DestroyQueue[i].time <= Time.time)
                    {
                        due.Insert(0, s_DestroyQueue[i].obj);
                        s_DestroyQueue.RemoveAt(i);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object o in due)
                {
                    try
                    {
                        DestroyNow(o);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static MonoBehaviour[] Behaviours() => s_Behaviours.ToArray();

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (!mb.m_Destroyed && mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled)
                    {
                        mb.m_Started = true;
                        any = true;
                        Messages.CallLifecycle(mb, "Start");
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        private static void RunPhase(string name)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    Messages.CallLifecycle(mb, name);
                }
            }
        }

        internal static void RunFrame()
        {
            if (s_QuitDone)
            {
                return;
            }
            Application.s_MainThreadId = Environment.CurrentManagedThreadId;
            Time.BeginFrame();
            Input.BeginFrame();
            SceneManager.ProcessPending();
            AsyncOperation.ProcessPending();
            RunStarts();
            // FixedUpdate runs exactly once per frame in this stub. Unity runs it zero or more
            // times per frame, depending on the fixed timestep and elapsed time.
            Time.s_InFixedStep = true;
            try
            {
                RunPhase("FixedUpdate");
            }
            finally
            {
                Time.s_InFixedStep = false;
            }
            Coroutines.Resume(Coroutines.Phase.FixedUpdate);
            RunStarts();
            RunPhase("Update");
            Invokes.Run();
            Coroutines.Resume(Coroutines.Phase.Update);
            RunPhase("LateUpdate");
            // OnGUI is called once per frame here. Unity can call it several times per frame, once
            // for each GUI event such as Layout and Repaint.
            RunPhase("OnGUI");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            if (Application.s_QuitRequested)
            {
                Quit();
            }
            Compact();
        }

        private static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_Destroyed && mb.m_GameObject.m_ActiveInHierarchy)
                {
                    Messages.CallLifecycle(mb, "OnApplicationQuit");
                }
            }
            DestroyAll();
            s_QuitDone = true;
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    try
                    {
                        DestroyNow(go);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            Compact();
        }

        internal static void DestroyScene(SceneData scene)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && !go.m_IsAsset && go.m_Transform.m_Parent == null && go.m_Scene == scene)
                {
                    try
                    {
                        DestroyNow(go);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void Compact()
        {
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
        }

        internal static void Reset()
        {
            DestroyAll();
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_CreatingAssets = 0;
            s_QuitDone = false;
            Coroutines.Clear();
            Invokes.Clear();
            AsyncOperation.ClearPending();
            Resources.ClearCache();
            Application.s_QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            SceneManager.Reset();
        }
    }
}
