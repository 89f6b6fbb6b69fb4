// Stand-in for NGUI's UICamera: the event state (touch id, hovered and selected object) and Notify, which delivers an event by name through SendMessage; it raycasts nothing,
// so the pointer leaves the hovered object when the mouse moves, and a press off the UI selects nothing.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static List<UICamera> list = new List<UICamera>();

    // -1 left, -2 right, -3 middle mouse button; -100 when no event is being handled.
    public static int currentTouchID = -100;

    private static GameObject mHover;
    private static GameObject mSelected;
    private static Vector3 mHoverMouse;

    public static GameObject hoveredObject
    {
        get { return mHover; }
        set
        {
            if (mHover == value)
            {
                return;
            }
            GameObject old = mHover;
            mHover = value;
            mHoverMouse = Input.mousePosition;
            Notify(old, "OnHover", false);
            Notify(mHover, "OnHover", true);
        }
    }

    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value)
            {
                return;
            }
            GameObject old = mSelected;
            mSelected = value;
            Notify(old, "OnSelect", false);
            Notify(mSelected, "OnSelect", true);
        }
    }

    public static bool isOverUI { get { return mHover != null; } }

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }

    internal static void ClearState()
    {
        mHover = null;
        mSelected = null;
        currentTouchID = -100;
    }

    private void OnEnable()
    {
        list.Add(this);
    }

    private void Update()
    {
        if (mHover != null && Input.mousePosition != mHoverMouse)
        {
            hoveredObject = null;
        }
        if (mHover == null && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)))
        {
            selectedObject = null;
        }
    }

    private void OnDisable()
    {
        list.Remove(this);
    }
}
