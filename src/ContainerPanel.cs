/*
 * Shows a container's contents in a floating panel in two forms: a zoomable texture rendered by a
 * ContainerScene, and a scrolling list of the contained objects. Initialize stores the scene and
 * container, restores any cached zoom and list state for that container, and builds the list.
 * PanelUpdate then runs every frame: it closes the panel when the player is too far away, maps the
 * mouse into texture and scene space to find the hovered object, moves the carried object's drop
 * point, routes clicks and scrolls the list. Mouse positions go from window space to texture space
 * through GetPosInContainerTexture, and into scene space by multiplying by 1.5 and dividing by
 * zoomFactor. CloseWindow writes the state into a static cache keyed by container id, and the next
 * Initialize for that container reads it back.
 */
using System;
using MathLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ClientUtil;
using static ShardsInputDevice;

public class ContainerPanel : FloatingPanel
{
    public GameObject ListViewParent;
    public GameObject OtherContainerButtonBankParent;
    public GameObject MyContainerButtonBankParent;
    public GameObject ListViewItemsParent;
    public GameObject ListViewItemElementPrefab;
    public Transform ListViewFrameTrans;

    public UILabel NameLabel;
    public UILabel ListViewWeightLabel;
    public UIScrollBar ListViewScrollBar;

    public GameObject CloseButton;

    public UIWidget ButtonBarHandle;

    /// <summary>
    /// Set once in Initialize; most methods dereference these without a null check, so Initialize
    /// must run before PanelUpdate.
    /// </summary>
    private ContainerScene containerSceneRef;
    private ContainerObject containerObjectRef;

    /// <summary>
    /// PanelUpdate computes canDrop and localDropPos each frame while something is carried, and
    /// HandleLeftClickUp reads them when the button is released.
    /// </summary>
    private bool canDrop = false;
    private Vector3 localDropPos;

    private bool isActiveWindow;

    /// <summary>
    /// Unzoomed size of the texture in window units, equal to the scene's texture size divided by
    /// 1.5; every texture bound multiplies it by zoomFactor.
    /// </summary>
    private Vector2 containerWindowSize;
    /// <summary>
    /// Reads and writes the hovered object on the application's input controller, so the hovered
    /// object is shared state rather than panel state.
    /// </summary>
    private ClientObject mouseOverObject { get { return GameObjectSingleton<ApplicationController>.Instance.InputController.MouseOverObject; } set { GameObjectSingleton<ApplicationController>.Instance.InputController.MouseOverObject = value; } }

    /// <summary>
    /// Object waiting to be picked up. A left press on an item or a list-row drag sets it; a pickup
    /// or any left-button release clears it.
    /// </summary>
    private DynamicObject dragObject;
    private Vector3 dragClickPos;
    private float lastPrimaryClickTime;
    public float dragDistance = 2f;

    /// <summary>
    /// Index of the first visible list row; PanelUpdate derives it from the scroll bar value.
    /// </summary>
    private int listViewStartIndex;
    private float listViewItemParentStartY;
    private int listViewItemCount;
    /// <summary>
    /// Pool of row elements; RebuildList reuses and extends it but never removes entries, so
    /// listViewItemCount says how many rows are in use.
    /// </summary>
    private List<ContainerListViewElement> listViewItems = new List<ContainerListViewElement>();

    private Transform buttonTrans;
    private Transform buttonBG;
    private UITexture containerTexture;

    private float zoomFactor = c_defaultZoomFactor;

    private float holdDelay = 0.3f; // Time to hold mouse button down to begin item pickup

    /// <summary>
    /// Static, so it outlives panel instances; entries are keyed by container ObjectId and written
    /// only in CloseWindow.
    /// </summary>
    private static Dictionary<ulong, CachedData> cachedData = new Dictionary<ulong, CachedData>();

    public enum ListViewSort { Alphabetical, Amount, Weight }
    private ListViewSort listViewSortType = ListViewSort.Alphabetical;

    // Cached states
    public class CachedData
    {
        public float ZoomFactor;
        public float ScrollPosition;
        public bool ListViewEnabled;
        public string ListViewFilter;
        public ListViewSort ListViewSort;
    }

    // Current States
    private bool isMouseOverButtonBar = false;
    /// <summary>
    /// "All" turns filtering off; any other value is parsed as an ObjectCategory name in
    /// RebuildList.
    /// </summary>
    private string listViewCategoryFilter = "All";

    // Constants
    private static readonly float c_minZoomFactor = 1f;
    private static readonly float c_maxZoomFactor = 1.5f;
    private static readonly float c_defaultZoomFactor = 1f;
    /// <summary>
    /// Each list row is 26 units tall and six rows are visible at once; scrolling and bar sizing
    /// both rely on these two values.
    /// </summary>
    private static readonly float c_listViewElementHeight = 26;
    private static readonly int c_listViewElementCount = 6;
    /// <summary>
    /// Largest player-to-container distance, in world units, before PanelUpdate closes the panel.
    /// </summary>
    private static readonly float c_maxContDistance = 5f;

    public ClientObject MouseOverObject { get { return mouseOverObject; } }

    public ulong ContainerId
    {
        get
        {
            if (containerObjectRef != null)
                return containerObjectRef.ObjectId;
            // 0 stands for "no container assigned".
            return 0;
        }
    }

    public ContainerScene ContainerSceneRef { get { return containerSceneRef; } }

    /// <summary>
    /// Fixed offset of the texture inside the window; GetPosInContainerTexture and
    /// WorldToScreenPoint apply it in opposite directions.
    /// </summary>
    public Vector2 ContainerTextureAnchor { get { return new Vector2(140, 0); } }

    /// <summary>
    /// Uses activeInHierarchy, so this also reports false while the panel itself is inactive.
    /// </summary>
    public bool IsListViewActive { get { return ListViewParent.activeInHierarchy; } }

    public void Initialize(ContainerScene _containerSceneRef, ContainerObject _containerObjectRef)
    {
        containerSceneRef = _containerSceneRef;
        containerObjectRef = _containerObjectRef;

        containerWindowSize = containerSceneRef.ContainerTextureSize / 1.5f;

        // A container opened for the first time has no cache entry and falls through to the
        // defaults below.
        CachedData cached = null;
        if (cachedData.ContainsKey(containerObjectRef.ObjectId))
        {
            cached = cachedData[containerObjectRef.ObjectId];
        }

        if(cached != null)
        {
            zoomFactor = cached.ZoomFactor;            
        }
        

        containerTexture = transform.Find("Texture").GetComponent<UITexture>();
        // Each panel gets its own material instance, so setting mainTexture below leaves the
        // loaded resource unchanged.
        containerTexture.material = Instantiate(Resources.Load("UITextureMat")) as Material;
        // Runs after the cached zoom is restored so that the texture is sized for that zoom.
        UpdateContainerTexturePosition();

        // Assign texture
        containerTexture.material.mainTexture = containerSceneRef.ContainerWindowTexture;

        // Initialize Label
        DynamicObject clientObj = _containerObjectRef.GetComponent<DynamicObject>();
        if (clientObj != null)
        {
            // The player's own containers (top-level owner is the player) get one button bank and
            // all other containers get the other; only the active bank is used later.
            if (ClientObjectManager.Instance.GetTopLevelObject(clientObj) == GameObjectSingleton<ApplicationController>.Instance.Player)
            {
                MyContainerButtonBankParent.SetActive(true);
                OtherContainerButtonBankParent.SetActive(false);
            }
            else
            {
                MyContainerButtonBankParent.SetActive(false);
                OtherContainerButtonBankParent.SetActive(true);
            }

            UpdateLabels(clientObj);
        }

        // Initialize ListView

        listViewItemParentStartY = ListViewItemsParent.transform.localPosition.y;

        if (cached != null)
        {
            if (cached.ListViewEnabled)
            {
                ListViewParent.SetActive(true);
                OnButtonBarMouseOver();
            }

            // Restores the filter and the scroll position. A cached list that was hidden stays
            // hidden, and the button bar is not shown for it.
            listViewCategoryFilter = cached.ListViewFilter;

            ListViewScrollBar.value = cached.ScrollPosition;
        }
        else
        {
            // Show by default
            ListViewParent.SetActive(true);
            // Show the button bar by default
            OnButtonBarMouseOver();
        }

        // Initialize ListView Element List
        RebuildList();
    }

    /// <summary>
    /// Converts a window position to texture space, with the origin at the texture's bottom-left.
    /// Example: window size (400,300), zoom 1, window position (140,-300) gives x = 200 + 0 = 200
    /// and y = 300 - 300 + 0 = 0, the middle of the bottom edge.
    /// </summary>
    public Vector3 GetPosInContainerTexture(Vector3 _posInWindow)
    {
        float x = (containerWindowSize.x * zoomFactor) / 2 + (_posInWindow.x - ContainerTextureAnchor.x);
        float y = ((containerWindowSize.y * zoomFactor) + _posInWindow.y + ContainerTextureAnchor.y);

        return new Vector3(x, y, 0);
    }

    public override bool IsMouseOverPanel(Vector3 _mousePosition)
    {
        Vector3 posInWindow = GetPosInWindow(_mousePosition);

        // Check if over list view
        Transform listViewTrans = ListViewFrameTrans;
        if (ListViewParent.activeInHierarchy)
        {
            // The list frame's localScale serves as its width and height, so this is a rectangle
            // test in window space.
            if (posInWindow.x >= listViewTrans.localPosition.x &&
            posInWindow.x < listViewTrans.localPosition.x + listViewTrans.localScale.x &&
            posInWindow.y >= listViewTrans.localPosition.y &&
            posInWindow.y < listViewTrans.localPosition.y + listViewTrans.localScale.y)
            {
                return true;
            }
        }

        if(IsMouseOverButtonHandle(posInWindow))
        {
            return true;
        }

        Vector3 posInContainer = GetPosInContainerTexture(posInWindow);

        // The point must lie inside the texture and also hit the container in scene space, which
        // is texture space times 1.5 divided by zoom.
        return (IsPosInContainerTexture(posInContainer) && containerSceneRef.IsMouseOverContainer(posInContainer * 1.5f / zoomFactor));
    }

    public bool IsMouseOverContainerTexture(Vector3 _mousePosition)
    {
        Vector3 posInWindow = GetPosInWindow(Input.mousePosition);
        Vector3 posInContainer = GetPosInContainerTexture(posInWindow);

        return IsPosInContainerTexture(posInContainer);
    }

    public override void PanelUpdate(FloatingPanel _activePanel)
    {
        base.PanelUpdate(_activePanel);

        isActiveWindow = (_activePanel == this);

        // Snapshot taken before this frame updates the hovered object, so HandleObjectMouseEvents
        // can detect enter and exit.
        ClientObject oldMouseOverObj = mouseOverObject;

        // Check container distance (if too far away, close)
        if (c_maxContDistance < Vector3.Distance(GameObjectSingleton<ApplicationController>.Instance.Player.transform.position, ClientObjectManager.Instance.GetTopLevelObject(containerObjectRef.GetComponent<DynamicObject>()).transform.position))
        {
            CloseWindow();
            return;
        }

        if (isActiveWindow)
        {
            // Check for zooming
            Vector3 posInWindow = GetPosInWindow(Input.mousePosition);
            Vector3 posInContainer = GetPosInContainerTexture(posInWindow);

            if (IsPosInContainerTexture(posInContainer))
            {
                // The scroll wheel zooms only while the mouse is over the texture; outside it the
                // hovered object is cleared.
                ChangeZoomFactor(Input.GetAxis("Mouse ScrollWheel"));
                mouseOverObject = containerSceneRef.GetMouseOverObject(posInContainer * 1.5f / zoomFactor);
            }
            else
            {
                mouseOverObject = null;
            }

            DynamicObject carryObj = ClientObjectManager.Instance.GetCarriedObject();
            if (carryObj != null)
            {
                // Update Drop Position
                Vector3 dropPos;
                InventoryObject invComp = carryObj.GetComponent<InventoryObject>();
                if (invComp != null)
                {
                    // Called every frame while an item is carried over the active panel.
                    invComp.OnEnterInventory(containerSceneRef);
                }

                // CarrySlot follows the computed position even when a drop there is not allowed.
                // localDropPos only changes on valid frames, so it keeps the last valid local
                // position.
                canDrop = GetDropPosition(posInContainer, carryObj, out dropPos);
                ClientObjectManager.Instance.CarrySlot.position = dropPos;

                if (canDrop)
                {
                    localDropPos = containerSceneRef.ConvertDropPosToLocal(ClientObjectManager.Instance.CarrySlot.position);
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                HandleLeftClick(posInContainer);
            }

            if (Input.GetMouseButtonUp(1))
            {
                HandleRightClickUp(posInContainer);
            }

            // Check Button Bar
            bool isMouseOverButtonHandle = IsMouseOverButtonHandle(posInWindow);
            // While the list view is open the button bar stays in its shown state and ignores
            // hover changes over the handle.
            if (isMouseOverButtonHandle != isMouseOverButtonBar && !ListViewParent.activeInHierarchy)
            {
                if(isMouseOverButtonHandle)
                {
                    OnButtonBarMouseOver();
                }
                else
                {
                    OnButtonBarMouseOut();
                }
                
                isMouseOverButtonBar = isMouseOverButtonHandle;
            }
        }
        else
        {
            // When another panel becomes active, the bar fades out unless the list view keeps it
            // shown, and the hover flag resets.
            if (isMouseOverButtonBar)
            {
                if(!ListViewParent.activeInHierarchy)
                {
                    OnButtonBarMouseOut();
                }
            }
            isMouseOverButtonBar = false;
        }
        // Checked even when this window is not active, so a release anywhere still clears the
        // pending drag and can drop a carried item.
        if (Input.GetMouseButtonUp(0))
        {
            HandleLeftClickUp(isActiveWindow);
        }

        HandleObjectMouseEvents(oldMouseOverObj);

        // Handle timed Drag

        if (dragObject != null)
        {
            if (Input.GetMouseButton(0))
            {
                // Pickup starts once the button has been held for holdDelay (0.3 s) or the mouse
                // has moved more than dragDistance (2 px) from the press point, whichever comes
                // first.
                if (Time.time >= lastPrimaryClickTime + holdDelay || Vector3.Distance(dragClickPos, Input.mousePosition) > dragDistance)
                {
                    GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(dragObject);
                    dragObject = null;
                }
            }
        }

        // Update Labels

        if (containerObjectRef != null)
        {
            DynamicObject clientObj = containerObjectRef.GetComponent<DynamicObject>();
            if (clientObj != null)
            {
                UpdateLabels(clientObj);
            }
        }

        // Check Scroll Bar
        if (listViewItemCount > 0)
        {
            // Example: 10 items with 6 visible gives maxStartIndex 4; a scroll value of 0.6 gives
            // floor(2.4) = 2, so rows 2 to 7 are shown.
            int maxStartIndex = Math.Max(0, listViewItemCount - c_listViewElementCount);

            // Update values based on scroll bar
            int newListViewStart = (int)Math.Floor(ListViewScrollBar.value * maxStartIndex);

            if (newListViewStart != listViewStartIndex)
            {
                listViewStartIndex = newListViewStart;

                UpdateListView();
            }
        }
        else
        {
            // With an empty list the bar fills its track and returns to the top.
            ListViewScrollBar.barSize = 1f;
            ListViewScrollBar.value = 0;
        }
    }

    public Vector3 WorldToScreenPoint(Vector3 _worldPos)
    {
        // Inverse of the UI scale; the 0.001 floor prevents division by zero.
        float gameScale = 1f / Mathf.Max(0.001f, GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale);

        Vector3 posInContainerSceneScreen = containerSceneRef.WorldToScreenPoint(_worldPos);

        // Reverses the texture mapping: scene space is divided by 1.5 and scaled by zoom and game
        // scale, and the anchor offset is re-applied before GetScreenPos.
        float x = ((posInContainerSceneScreen.x + (ContainerTextureAnchor.x - containerWindowSize.x/2)) * zoomFactor * gameScale) / 1.5f;
        float y = posInContainerSceneScreen.y * zoomFactor * gameScale / 1.5f;

        y += containerWindowSize.y * zoomFactor * gameScale;

        return GetScreenPos(new Vector3(x, y, posInContainerSceneScreen.z));
    }

    // Lists
    public void RebuildList()
    {
        int idx = 0;

        IEnumerable<DynamicObject> items = containerObjectRef.ContainedObjects.Where(item => {
            // Enum.Parse runs for every item, so a filter that is neither "All" nor an
            // ObjectCategory name throws while the query is enumerated.
            if (listViewCategoryFilter == "All") return true;
            ClientObject.ObjectCategory category = (ClientObject.ObjectCategory)(Enum.Parse(typeof(ClientObject.ObjectCategory), listViewCategoryFilter));
            return item.ClientObjComp.Category == category;
        });

        switch (listViewSortType)
        {
            case ListViewSort.Amount:
                // Sorts by the leading digits of the symbol-stripped name, largest first. Example:
                // "25 Gold" gives 25, and "Sword" has no leading digits, so it counts as 1.
                items = items.OrderByDescending(item => {
                    string amountString = new string(NGUIText.StripSymbols(item.DisplayName).TakeWhile(char.IsDigit).ToArray());
                    if (amountString == "")
                        return 1;
                    else
                        return int.Parse(amountString);
                });
                break;
            case ListViewSort.Weight:
                items = items.OrderByDescending(item => item.Weight);
                break;
            default:
                // Sorts by name with leading digits and spaces skipped, so "25 Gold" sorts as
                // "Gold"; a null name sorts as empty.
                items = items.OrderBy(item =>
                {
                    string item_nosymbols_nonum = new string(NGUIText.StripSymbols(item.DisplayName ?? "").SkipWhile( ch => {
                        return (char.IsDigit(ch))||(ch == ' ');
                    }).ToArray());

                    return item_nosymbols_nonum;
                });
                break;
        }

        foreach (DynamicObject item in items)
        {
            ContainerListViewElement itemElement;

            // Pooled rows are reused by index. New rows are positioned 26 units lower per index,
            // named by that index, and given scroll and drag-start handlers.
            if (listViewItems.Count > idx)
            {
                itemElement = listViewItems[idx];
            }
            else
            {
                GameObject go = NGUITools.AddChild(ListViewItemsParent, ListViewItemElementPrefab);

                UIEventListener ebutton = go.transform.Find("ItemButton").gameObject.GetComponent<UIEventListener>();
                if (!ebutton) ebutton = go.transform.Find("ItemButton").gameObject.AddComponent<UIEventListener>();

                ebutton.onScroll = OnScroll;
                ebutton.onDragStart = OnListItemDragStart;

                go.name = idx.ToString();
                go.transform.localPosition = new Vector3(go.transform.localPosition.x, -c_listViewElementHeight * idx, go.transform.localPosition.z);

                itemElement = go.GetComponent<ContainerListViewElement>();
                listViewItems.Add(itemElement);
            }

            itemElement.Initialize(idx, gameObject, item);
            idx++;
        }

        listViewItemCount = idx;

        // Bar size is 6 divided by the item count, clamped to 0 to 1. Example: 12 items give 0.5;
        // 0 items give infinity, which clamps to 1.
        ListViewScrollBar.barSize = Mathf.Min(1f, Mathf.Max(0f, (float)c_listViewElementCount / (float)listViewItemCount));

        // A hidden list is not laid out here; OnListViewToggleClicked calls UpdateListView when it
        // is shown again.
        if(IsListViewActive)
        {
            UpdateListView();
        }
    }

    /// <summary>
    /// Dragging a list row only sets the pending drag object; PanelUpdate performs the pickup while
    /// the left button stays down.
    /// </summary>
    private void OnListItemDragStart(GameObject go)
    {
        if (dragObject == null)
        {
            ContainerListViewElement listViewElement = go.GetComponentInParent<ContainerListViewElement>();
            if (listViewElement != null && listViewElement.GetDynamicObject() != null)
            {
                DynamicObject newDragObj = listViewElement.GetDynamicObject();
                dragObject = newDragObj;
            }
        }
    }

    public void UpdateListView()
    {
        // Moves the row parent up by 26 units per skipped row, so the row at listViewStartIndex
        // sits at the top. Example: start index 2 moves it up 52.
        ListViewItemsParent.transform.localPosition = new Vector3(ListViewItemsParent.transform.localPosition.x, listViewItemParentStartY + (listViewStartIndex * c_listViewElementHeight), ListViewItemsParent.transform.localPosition.z);

        for(int i = 0; i < listViewItems.Count; ++i)
        {
            ContainerListViewElement itemElement = listViewItems[i];

            if (i < listViewItemCount)
            {
                // Only the six rows from the start index that are in use are active; pooled rows
                // past listViewItemCount are hidden.
                if (i >= listViewStartIndex && i < (listViewStartIndex + c_listViewElementCount))
                {
                    if(!itemElement.gameObject.activeInHierarchy) itemElement.gameObject.SetActive(true);
                }
                else
                {
                    if (itemElement.gameObject.activeInHierarchy) itemElement.gameObject.SetActive(false);
                }
            }
            else
            {
                if (itemElement.gameObject.activeInHierarchy) itemElement.gameObject.SetActive(false);
            }
        }
    }

    // NGUI Events

    public void OnScroll(GameObject go, float scrollDelta)
    {
        // Each scroll step moves the bar by twice the delta, clamped to 0 to 1; PanelUpdate turns
        // the new value into a start row.
        ListViewScrollBar.value = Mathf.Clamp01(ListViewScrollBar.value - (scrollDelta * 2));
    }

    // End NGUI Events

    private bool IsPosInContainerTexture(Vector3 posInContainer)
    {
        // Bounds of the zoomed texture, with the lower edges included and the upper edges
        // excluded.
        return (posInContainer.x >= 0 && posInContainer.x < containerWindowSize.x * zoomFactor &&
            posInContainer.y >= 0 && posInContainer.y < containerWindowSize.y * zoomFactor);
    }

    private void UpdateLabels(DynamicObject containerClientObj)
    {
        NameLabel.text = NGUIText.StripSymbols(containerClientObj.DisplayName);

        int containerWeight = 0;

        // Iterate through contained objs
        int itemCount = 0;
        foreach (DynamicObject obj in containerObjectRef.ContainedObjects)
        {
            itemCount++;

            // Each weight is truncated to an integer before it is summed.
            containerWeight += (int)obj.Weight;
        }

        // The list is rebuilt here only when the container now holds fewer objects than the list
        // shows.
        if (itemCount < listViewItemCount) RebuildList();

        // Get MaxWeight if available

        double maxWeight = containerClientObj.GetObjectProperty<double>("MaxWeight");

        string weightString = "";

        // A MaxWeight of 0 is treated as no limit, and only the current weight is shown.
        if (maxWeight != 0)
        {
            // Build Weight String
            weightString = "Weight: " + containerWeight.ToString() + " / " + maxWeight.ToString();
        }
        else
        {
            weightString = "Weight: " + containerWeight.ToString();
        }

        // The item count line appears only when both NumItems and Capacity properties exist.
        if(containerClientObj.HasObjectProperty("NumItems") && containerClientObj.HasObjectProperty("Capacity"))
        {
            weightString += "\n" + "Contains: " + ((int)containerClientObj.GetObjectProperty<double>("NumItems")).ToString() + " / " + ((int)containerClientObj.GetObjectProperty<double>("Capacity")).ToString() + " Items";
        }

        ListViewWeightLabel.text = weightString;
    }

    private void HandleObjectMouseEvents(ClientObject _oldMouseOverObject)
    {
        // Exit and enter fire only when the hovered object changes, and never for permanent
        // objects.
        if (_oldMouseOverObject != null && _oldMouseOverObject.IsPermanent == false && mouseOverObject != _oldMouseOverObject)
        {
            _oldMouseOverObject.DynamicInst.HandleMouseExit();
        }

        if (mouseOverObject != null && mouseOverObject != _oldMouseOverObject && mouseOverObject.IsPermanent == false)
        {
            mouseOverObject.DynamicInst.HandleMouseEnter();
        }
    }

    private void ChangeZoomFactor(float delta)
    {
        // Clamped to the range 1 to 1.5. Example: 1.25 + 0.5 gives 1.5. The texture is relaid only
        // when the value actually changes.
        float newZoomFactor = Math.Max(c_minZoomFactor, Math.Min(c_maxZoomFactor, zoomFactor + delta));
        if (zoomFactor != newZoomFactor)
        {
            zoomFactor = newZoomFactor;

            UpdateContainerTexturePosition();
        }
    }

    private void HandleLeftClick(Vector3 _posInContainer)
    {
        // Presses are ignored while an object is carried; the release handler deals with the drop.
        if (ClientObjectManager.Instance.GetCarriedObject() == null)
        {
            // Start Dragging if over container
            if (IsPosInContainerTexture(_posInContainer) && mouseOverObject == null)
            {
                StartDragging();
            }
            // Handle object click if allowed
            else if (mouseOverObject != null && mouseOverObject.IsPermanent == false && mouseOverObject.DynamicInst.ContainerId == containerObjectRef.ObjectId)
            {
                dragObject = mouseOverObject.DynamicInst;
                dragClickPos = Input.mousePosition;
                lastPrimaryClickTime = Time.time;
            }
        }
    }

    private void HandleLeftClickUp(bool isActiveWindow)
    {
        DynamicObject carryObj = ClientObjectManager.Instance.GetCarriedObject();

        if (carryObj != null)
        {
            // With the mouse over an object, the carried item is sent as a drop onto that object.
            // Otherwise it is sent into this container at localDropPos, but only if the last
            // computed position was valid.
            if (isActiveWindow)
            {
                // Check if mouse over interactable
                if (mouseOverObject != null)
                {
                    GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carryObj.ObjectId, localDropPos, mouseOverObject.DynamicInst.ObjectId, false);
                }
                else
                {
                    if (canDrop)
                    {
                        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carryObj.ObjectId, localDropPos, containerObjectRef.ObjectId, true);
                    }
                }
            }
        }
        else if (mouseOverObject != null && mouseOverObject.IsPermanent == false && mouseOverObject.DynamicInst.ContainerId == containerObjectRef.ObjectId)
        {
            if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
            {
                mouseOverObject.DynamicInst.HandleMouseAltClick();
            }
            else
            {
                mouseOverObject.HandleClick();
            }
        }
        // Cleared on every release, so a quick click that did not meet the hold or move test never
        // starts a pickup.
        dragObject = null;
    }

    private void HandleRightClickUp(Vector3 _posInContainer)
    {
        if (mouseOverObject != null)
        {
            mouseOverObject.DynamicInst.HandleMouseAltClick();
        }
        else
        {
            // A right-click release on an empty part of the texture closes the window.
            if (IsPosInContainerTexture(_posInContainer))
            {
                CloseWindow();
            }
        }
    }

    private void HandleListViewDropAreaClick(GameObject _go)
    {
        DynamicObject carryObj = ClientObjectManager.Instance.GetCarriedObject();
        if (carryObj != null)
        {
            if (containerObjectRef != null)
            {
                // Sends the drop with a zero position, unlike the texture drop, which uses
                // localDropPos.
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carryObj.ObjectId, new Vector3(0, 0, 0), containerObjectRef.ObjectId, false);
            }
        }
    }

    public void OnCloseButtonClicked(GameObject _go)
    {
        CloseWindow();
    }

    public void OnPlusButtonClicked(GameObject _go)
    {
        // Steps of 0.25 within the 1 to 1.5 range give three zoom levels: 1, 1.25 and 1.5.
        ChangeZoomFactor(0.25f);
    }

    public void OnMinusButtonClicked(GameObject _go)
    {
        ChangeZoomFactor(-0.25f);
    }

    public void OnLootAllButtonClicked(GameObject _go)
    {
        // The container id is appended to the script command text.
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("lootall " + containerObjectRef.ObjectId, 0);
    }

    private void OnLootAllEnter(GameObject _go)
    {
        Tooltip.ShowText("Loot All", "", null);
    }

    private void OnLootAllExit(GameObject _go)
    {
        Tooltip.ShowText("", "", null);
    }

    private void OnHandlePressed(GameObject _go)
    {
        StartDragging();
    }

    public void OnListViewToggleClicked(GameObject _go)
    {
        if (ListViewParent.activeInHierarchy)
        {
            ListViewParent.SetActive(false);
        }
        else
        {
            ListViewParent.SetActive(true);
            // Rows are refreshed when shown because RebuildList skips layout while the list is
            // hidden.
            UpdateListView();
        }

        Transform expandTrans = null;
        if(MyContainerButtonBankParent.activeInHierarchy)
        {
            expandTrans = MyContainerButtonBankParent.transform.Find("ExpandButton");
        }
        else
        {
            expandTrans = OtherContainerButtonBankParent.transform.Find("ExpandButton");
        }

        // Flips the visible bank's expand button vertically on every toggle, so it mirrors the
        // list's open or closed state.
        expandTrans.localScale = new Vector3(expandTrans.localScale.x, expandTrans.localScale.y * -1, expandTrans.localScale.z);
    }

    public override void CloseWindow()
    {
        // Overwrites any earlier entry for this container; Initialize restores zoom, filter,
        // scroll position and list visibility from it.
        cachedData[containerObjectRef.ObjectId] = new CachedData() { ZoomFactor = zoomFactor, ListViewEnabled = IsListViewActive, ScrollPosition = ListViewScrollBar.value, ListViewSort = listViewSortType, ListViewFilter = listViewCategoryFilter };
        containerObjectRef.SetOpen(false);
        return;
    }

    private bool GetDropPosition(Vector3 _posInContainer, DynamicObject _dropObj, out Vector3 _dropPos)
    {
        // Converts texture space to scene space before asking the scene for a drop position.
        return containerSceneRef.GetDropPosition(_posInContainer * 1.5f / zoomFactor, _dropObj, out _dropPos);
    }

    private void UpdateContainerTexturePosition()
    {
        containerTexture.height = (int)(containerWindowSize.y * zoomFactor);
        containerTexture.width = (int)(containerWindowSize.x * zoomFactor);

        // With a bottom pivot at local y 0, the texture keeps its bottom edge fixed and grows
        // upward as zoom increases; the close button offset scales with zoom too.
        containerTexture.pivot = UIWidget.Pivot.Bottom;
        containerTexture.transform.localPosition = new Vector3(containerTexture.transform.localPosition.x, 0, containerTexture.transform.localPosition.z);

        if(CloseButton != null)
        {
            CloseButton.transform.localPosition = new Vector3(containerSceneRef.CloseButtonOffset.x * zoomFactor, containerSceneRef.CloseButtonOffset.y * zoomFactor);
        }
    }

    /// <summary>
    /// Mouse-over plays the visible bank's alpha tween in reverse and mouse-out plays it forward,
    /// so the two are mirror transitions.
    /// </summary>
    private void OnButtonBarMouseOver()
    {
        TweenAlpha tween = null;
        if(MyContainerButtonBankParent.activeInHierarchy)
        {
            tween = MyContainerButtonBankParent.GetComponent<TweenAlpha>();
        }
        else
        {
            tween = OtherContainerButtonBankParent.GetComponent<TweenAlpha>();
        }
        
        tween.PlayReverse();
    }

    private void OnButtonBarMouseOut()
    {
        TweenAlpha tween = null;
        if (MyContainerButtonBankParent.activeInHierarchy)
        {
            tween = MyContainerButtonBankParent.GetComponent<TweenAlpha>();
        }
        else
        {
            tween = OtherContainerButtonBankParent.GetComponent<TweenAlpha>();
        }

        tween.PlayForward();
    }

    private bool IsMouseOverButtonHandle(Vector3 posInWindow)
    {
        Vector3 pos = ButtonBarHandle.transform.localPosition;

        // The handle's local y is negated before the comparison, and the rectangle extends by the
        // widget's width and height.
        bool isMouseOverButtonHandle = posInWindow.x >= pos.x &&
            posInWindow.x < pos.x + ButtonBarHandle.width &&
            posInWindow.y >= -pos.y &&
            posInWindow.y < -pos.y + ButtonBarHandle.height;

        return isMouseOverButtonHandle;
    }
}
