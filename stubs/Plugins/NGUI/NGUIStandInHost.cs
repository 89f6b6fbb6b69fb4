// Not part of NGUI: what a test or the Player uses to stand in for the user's pointer and keys on NGUI widgets, and to clear NGUI's static state between tests.
using UnityEngine;

public static class NGUIStandInHost
{
    // An object takes pointer events when it is active, its collider (if any) is enabled and its image button (if any) is enabled.
    public static bool CanReceive(GameObject go)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return false;
        }
        Collider col = go.GetComponent<Collider>();
        UIImageButton button = go.GetComponent<UIImageButton>();
        return (col == null || col.enabled) && (button == null || button.isEnabled);
    }

    // Moves the pointer onto go (null: off the UI), sending OnHover(false) to the old and OnHover(true) to the new object.
    public static void Hover(GameObject go)
    {
        UICamera.hoveredObject = go;
    }

    // Press and release with the given button (-1 left, -2 right): OnPress(true), selection, OnPress(false), OnClick.
    public static bool Click(GameObject go, int touchId = -1)
    {
        if (!Press(go, true, touchId))
        {
            return false;
        }
        Press(go, false, touchId);
        Send(go, touchId, "OnClick", null);
        return true;
    }

    public static bool Press(GameObject go, bool pressed, int touchId = -1)
    {
        if (!CanReceive(go))
        {
            return false;
        }
        Hover(go);
        Send(go, touchId, "OnPress", pressed);
        if (pressed)
        {
            UICamera.selectedObject = go;
        }
        return true;
    }

    // Press go, drag it by delta, release it over dropTarget (if any): OnDragStart, OnDrag(delta), OnDragEnd, OnPress(false), OnDrop(go) on the target.
    public static bool Drag(GameObject go, Vector2 delta, GameObject dropTarget = null, int touchId = -1)
    {
        if (!Press(go, true, touchId))
        {
            return false;
        }
        Send(go, touchId, "OnDragStart", null);
        Send(go, touchId, "OnDrag", delta);
        Send(go, touchId, "OnDragEnd", null);
        Send(go, touchId, "OnPress", false);
        if (dropTarget != null)
        {
            Hover(dropTarget);
            Send(dropTarget, touchId, "OnDrop", go);
        }
        return true;
    }

    public static bool Scroll(GameObject go, float delta)
    {
        if (!CanReceive(go))
        {
            return false;
        }
        Hover(go);
        Send(go, -1, "OnScroll", delta);
        return true;
    }

    // OnKey(key) to the selected object.
    public static void Key(KeyCode key)
    {
        UICamera.Notify(UICamera.selectedObject, "OnKey", key);
    }

    public static void Reset()
    {
        UICamera.ClearState();
        UIInput.selection = null;
        UIInput.current = null;
        UIPopupList.current = null;
        UIToggle.current = null;
        UIToggle.list.Clear();
        UISlider.current = null;
        UITweener.current = null;
        UIEventTrigger.current = null;
        UICamera.list.Clear();
        UILabel.ProcessTextExternal = null;
        Localization.loadFunction = null;
    }

    private static void Send(GameObject go, int touchId, string funcName, object arg)
    {
        UICamera.currentTouchID = touchId;
        UICamera.Notify(go, funcName, arg);
        UICamera.currentTouchID = -100;
    }
}
