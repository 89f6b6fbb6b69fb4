// Stand-in for NGUI's event receivers (UIEventListener, UIEventTrigger, UIButtonMessage) and EventDelegate: events arrive by name through SendMessage.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    public bool oneShot;
    private Callback mCallback;

    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (target == null || string.IsNullOrEmpty(methodName))
        {
            return false;
        }
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            // Only methods with no parameters are found. NGUI's EventDelegate can also call
            // methods that take parameters.
            MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (m != null)
            {
                m.Invoke(target, null);
                return true;
            }
        }
        return false;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            if (del != null)
            {
                del.Execute();
                if (del.oneShot)
                {
                    list.Remove(del);
                }
            }
        }
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VoidDelegate onDragStart;
    public VectorDelegate onDrag;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    private void OnSubmit() { if (onSubmit != null) onSubmit(gameObject); }
    private void OnClick() { if (onClick != null) onClick(gameObject); }
    private void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
    private void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
    private void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    private void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
    private void OnScroll(float delta) { if (onScroll != null) onScroll(gameObject, delta); }
    private void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
    private void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    private void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }
    private void OnDrop(GameObject go) { if (onDrop != null) onDrop(gameObject, go); }
    private void OnKey(KeyCode key) { if (onKey != null) onKey(gameObject, key); }
}

public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnHover(bool isOver) { Fire(isOver ? onHoverOver : onHoverOut); }
    private void OnPress(bool pressed) { Fire(pressed ? onPress : onRelease); }
    private void OnClick() { Fire(onClick); }

    private void Fire(List<EventDelegate> list)
    {
        if (current != null || !enabled)
        {
            return;
        }
        current = this;
        EventDelegate.Execute(list);
        current = null;
    }
}

public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;

    private void OnHover(bool isOver)
    {
        if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
        {
            Send();
        }
    }

    private void OnPress(bool isPressed)
    {
        if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
        {
            Send();
        }
    }

    private void OnClick()
    {
        if (trigger == Trigger.OnClick)
        {
            Send();
        }
    }

    private void OnDoubleClick()
    {
        if (trigger == Trigger.OnDoubleClick)
        {
            Send();
        }
    }

    private void Send()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject to = target != null ? target : gameObject;
        if (!includeChildren)
        {
            to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
            return;
        }
        foreach (Transform t in to.GetComponentsInChildren<Transform>())
        {
            t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
}
