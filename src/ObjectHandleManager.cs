/*
 * Keeps floating name-handle panels for mobiles and world objects as children of this object, and
 * keeps them on screen each frame. Update compares the requested HandleFlags with those last
 * applied and watches which container panel is active. A change destroys every child, and
 * RecreateHandles then builds new panels from ClientObjectManager's objects; otherwise
 * RepositionHandles re-projects the existing ones. Every placement goes through PlacePanel, which
 * converts the screen point to UI units and pushes overlapping panels upward. The static instance
 * is only set in Start, so Instance is null until then.
 */
using UnityEngine;
using System;

public class ObjectHandleManager : MonoBehaviour
{
    /// <summary>
    /// Seconds, summed from Time.deltaTime, that the pointer must stay off any container and off
    /// the UI before a closed container triggers a rebuild.
    /// </summary>
    private static float c_CONTAINER_HANDLE_HIDE_DELAY = 0.5f;

    private static ObjectHandleManager instance = null;

    public GameObject MobileHandlePrefab;
    public GameObject GameObjectHandlePrefab;

    [Flags]
    public enum HandleFlags
    {
        None = 0,
        GameObjects = 1,
        Mobiles = 1 << 1
    }

    private HandleFlags handleFlags = HandleFlags.None;
    /// <summary>
    /// Flags in force at the last rebuild; Update compares against them to detect a change made
    /// through CurHandles.
    /// </summary>
    private HandleFlags lastHandleFlags = HandleFlags.None;

    /// <summary>
    /// Container the current handles were built for; null means world objects.
    /// </summary>
    ContainerPanel mouseOverContainer = null;
    /// <summary>
    /// Time accumulated with no active container and the pointer off the UI; reset to zero
    /// otherwise.
    /// </summary>
    float containerDelayCounter = 0f;

    public HandleFlags CurHandles
    {
        get
        { return handleFlags; }
        set
        { handleFlags = value; }
    }

    public static ObjectHandleManager Instance
    {
        get { return instance; }
    }

    // Use this for initialization
    public void Start ()
    {
        instance = this;
    }
	
	// Update is called once per frame
	public void Update ()
    {
        // Nothing runs until the input controller exists, since the active panel comes from it.
        if (InputController.Instance == null)
        {
            return;
        }

        bool forceRefresh = false;

        ContainerPanel container = InputController.Instance.ActivePanel as ContainerPanel;

        if (container == null && !UICamera.isOverUI)
        {
            containerDelayCounter += Time.deltaTime;
        }
        else
        {
            containerDelayCounter = 0f;
        }

        // Going from no container to one, or to a different container, refreshes at once. Losing a
        // container waits until containerDelayCounter passes the delay with the pointer off the
        // UI, e.g. after 0.6 s the refresh fires; while waiting, mouseOverContainer keeps the old
        // container.
        if (mouseOverContainer != container)
        {
            //Small delay before refreshing if closing a container
            if (mouseOverContainer == null || container != null ||
                (container == null && !UICamera.isOverUI && containerDelayCounter > c_CONTAINER_HANDLE_HIDE_DELAY))
            {
                forceRefresh = true;

                mouseOverContainer = container;
            }
        }

        //If handle flags changed or we need to force refresh due to a container change
        if (handleFlags != lastHandleFlags || forceRefresh)
        {
            // Destroying is skipped when nothing was shown; RecreateHandles clears again on its
            // own.
            if (lastHandleFlags != HandleFlags.None)
            {
                HideHandles();
            }

            // A forced refresh rebuilds even when the flags are None, in which case
            // RecreateHandles only clears.
            if (handleFlags != HandleFlags.None || forceRefresh)
            {
                RecreateHandles();
            }

            lastHandleFlags = handleFlags;
        }
        else if (handleFlags != HandleFlags.None)
        {
            // With no change, existing panels follow their objects every frame.
            RepositionHandles();
        }
    }

    /// <summary>
    /// True when any child handle panel reports the pointer over it; children without an
    /// ObjectHandlePanel are ignored.
    /// </summary>
    public bool IsMouseOverHandle()
    { 
        foreach (Transform child in transform)
        {
            ObjectHandlePanel panel = child.GetComponent<ObjectHandlePanel>();

            if (panel != null && panel.IsMouseOver)
            {
                return true;
            }
        }

        return false;
    }

    void RecreateHandles()
    {
        HideHandles();

        // Panels are built only when some flag is set and no container is active.
        if (handleFlags != HandleFlags.None && mouseOverContainer == null)
        {
            MobileInstance player = ApplicationController.Instance.Player;
            DynamicObject carriedObject = ClientObjectManager.Instance.GetCarriedObject();

            foreach (DynamicObject curObject in ClientObjectManager.Instance.AllObjects)
            {
                GameObject handlePrefab = null;
                Vector3 handlePos = Vector3.zero;

                MobileInstance mobile = curObject as MobileInstance;

                // Dead mobiles skip this branch and are filtered as ordinary objects below,
                // getting the object prefab.
                if ((mobile != null) && !mobile.IsDead)
                {
                    // The local player never gets a handle; the bit test checks the Mobiles flag.
                    if (mobile == player || (handleFlags & HandleFlags.Mobiles) != HandleFlags.Mobiles)
                    {
                        continue;
                    }

                    handlePos = Camera.main.WorldToScreenPoint(mobile.OverheadAnchor.position);
                    handlePrefab = MobileHandlePrefab;
                }
                else if ((handleFlags & HandleFlags.GameObjects) != HandleFlags.GameObjects ||
                    string.IsNullOrEmpty(curObject.DisplayName) ||
                    curObject.ClientObjComp.HideObjectHandle ||
                    curObject == carriedObject ||
                    ( mouseOverContainer == null && curObject.ContainerId != 0 ) ||
                    ( mouseOverContainer != null && curObject.ContainerId != mouseOverContainer.ContainerId ) ||
                    ( ClientObjectManager.Instance.ShowNoDraws == false && curObject.GetComponent<NoDraw>() != null ) )
                {
                    // Skipped when the GameObjects flag is off, there is no display name, its
                    // client object hides handles, it is being carried, it sits in a container
                    // other than the active one (any container when none is active), or it is a
                    // NoDraw object while ShowNoDraws is off.
                    continue;
                }
                else
                {
                    if (mouseOverContainer != null)
                    {    
                        handlePos = mouseOverContainer.WorldToScreenPoint(curObject.transform.position);
                    }
                    else
                    {
                        handlePos = Camera.main.WorldToScreenPoint(curObject.transform.position);
                    }
                    //Need to move object up a bit for the pivot to not overlap the object at all times
                    handlePos = new Vector3(handlePos.x, handlePos.y + 20f, 0f);
                    handlePrefab = GameObjectHandlePrefab;
                }

                // Each panel is added as a child, so HideHandles, IsMouseOverHandle and PlacePanel
                // find it by walking this transform.
                GameObject handleRaw = NGUITools.AddChild(this.gameObject, handlePrefab);
                ObjectHandlePanel handlePanel = handleRaw.GetComponent<ObjectHandlePanel>();

                handlePanel.Initialize(curObject);

                PlacePanel(handlePanel, handlePos);
            }
        }
    }

    void RepositionHandles()
    {
        // Positions are zeroed first so last frame's upward stacking does not carry over. Panels
        // not yet placed in this pass sit at the origin and still take part in the overlap checks
        // there.
        foreach (Transform oldPos in transform)
        {
            oldPos.localPosition = Vector3.zero;
        }

        foreach (Transform child in transform)
        {
            ObjectHandlePanel panel = child.GetComponent<ObjectHandlePanel>();
            DynamicObject parentObj = panel.ParentObj;

            //Destroy old handles (containers may close)
            if (parentObj == null)
            {
                // Handles whose object has been destroyed are removed here. Unity's Destroy takes
                // effect at the end of the frame.
                Destroy(panel.gameObject);

                continue;
            }

            Vector3 handlePos = Vector3.zero;
            MobileInstance mobile = parentObj.GetComponent<MobileInstance>();

            // Mobiles follow their overhead anchor; anything else follows its own position raised
            // 20 pixels, as in RecreateHandles.
            if (mobile)
            {
                handlePos = Camera.main.WorldToScreenPoint(mobile.OverheadAnchor.position);
            }
            else
            {
                if (mouseOverContainer != null)
                {
                    handlePos = mouseOverContainer.WorldToScreenPoint(parentObj.transform.position);
                }
                else
                {
                    handlePos = Camera.main.WorldToScreenPoint(parentObj.transform.position);
                }
                //Need to move object up a bit for the pivot to not overlap the object at all times
                handlePos = new Vector3(handlePos.x, handlePos.y + 20f, 0f);
            }

            PlacePanel(panel, handlePos);
        }
    }

    /// <summary>
    /// Destroy is deferred, so these children remain under the transform until the frame ends.
    /// </summary>
    void HideHandles()
    {
        //Delete all child objects
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    void PlacePanel(ObjectHandlePanel _panelComp, Vector3 _panelPos)
    {
        // Scale is floored at 0.001 so a zero or negative UIScale cannot collapse every panel onto
        // one point.
        float uiScale = Mathf.Max(0.001f, ApplicationController.Instance.GameUI.UIScale);
        // Screen y counts up from the bottom, and this turns it into a negative offset from the
        // top edge in UI units; e.g. height 1080, y 900 and scale 1 give -180.
        float panelY = Mathf.Floor(-(Screen.height - _panelPos.y) * uiScale);

        _panelComp.transform.localPosition = new Vector3(Mathf.Floor(_panelPos.x * uiScale), panelY, 0f);

        bool repositioned = true;

        // At most 20 passes. Each pass stops after one move and starts over, and the loop ends on
        // a pass that finds no overlap.
        for (float spaceQuery = 20; repositioned && spaceQuery > 0; --spaceQuery)
        {
            repositioned = false;

            foreach (Transform child in transform)
            {
                //Don't check self for collisions
                if (child == _panelComp.transform)
                {
                    continue;
                }

                ObjectHandlePanel collider = child.GetComponent<ObjectHandlePanel>();

                if (Intersects(collider.Extents, _panelComp.Extents))
                {
                    // Moves the panel to sit just above the one it hits, keeping x. For a collider
                    // at y -180 with both panels 40 high, this gives -180 + 20 + 20 + 1 = -139;
                    // the extra 1 clears the strict test in Intersects.
                    _panelComp.transform.localPosition = new Vector3(_panelComp.transform.localPosition.x,
                        collider.transform.localPosition.y + (_panelComp.Extents.height / 2) + (collider.Extents.height / 2) + 1, 0f);
                    repositioned = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The comparisons are strict, so rectangles that only share an edge do not count as
    /// overlapping.
    /// </summary>
    bool Intersects(Rect a, Rect b)
    {
        return (a.xMin < b.xMax && a.xMax > b.xMin && a.yMax > b.yMin && a.yMin < b.yMax);
    }
}
