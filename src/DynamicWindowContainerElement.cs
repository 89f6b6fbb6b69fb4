/*
 * Shows a container's separately rendered scene inside a window texture and turns mouse input over
 * it into container interaction. Initialize sizes the texture and starts a coroutine that waits
 * for the container object, then binds its scene texture and derives the scale factors.
 * ElementUpdate is driven externally; it maps the mouse into texture space, updates the global
 * mouse-over object, positions the carry slot, and dispatches clicks. A left press on an item of
 * this container arms a drag, which becomes a pickup once the mouse moves far enough.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class DynamicWindowContainerElement : MonoBehaviour 
{

	public Transform FrameTrans;
	public DynamicWindow myWindow;
	
	private ContainerScene containerSceneRef;
	private ContainerObject containerObjectRef;
	/// <summary>
	/// Mouse-over state lives on the global input controller, so writes here are seen by every
	/// other reader of it.
	/// </summary>
	private ClientObject mouseOverObject
	{
		get
		{
			return GameObjectSingleton<ApplicationController>.Instance.InputController.MouseOverObject;
		}
		set
		{
			GameObjectSingleton<ApplicationController>.Instance.InputController.MouseOverObject = value;
		}
	}
	
	/// <summary>
	/// The distance, in screen pixels, that the mouse must move with the left button held before a
	/// pressed item is picked up.
	/// </summary>
	public float dragDistance = 2f;
	
	private bool canDrop;
	private Vector3 localDropPos;
	
	private UITexture containerTexture;
	private Vector2 containerElementSize;		// Measures the outer bounds of the element (around the frame), in world units
	/// <summary>
	/// The ratio of scene texture size to displayed texture size on each axis. For example, 600
	/// scene pixels shown in a 300-wide texture gives 2.
	/// </summary>
	private Vector2 containerElementScale;

	private DynamicObject dragObject;
	private Vector3 dragClickPos;

	public ClientObject MouseOverObject
	{
		get { return mouseOverObject; }
	}

	public ulong ContainerId
	{
		get { return containerObjectRef != null ? containerObjectRef.ObjectId : 0; }
	}


	public ContainerScene ContainerSceneRef
	{
		get { return containerSceneRef; }
	}

    // Anchor location of the texture
    public Vector2 ContainerTextureAnchor
    {
        get { return new Vector2(140,0); }
    }

	public void Initialize(ulong _targetId, float _width, float _height, DynamicWindow window, int _depth)
	{
		myWindow = window;
		
		Transform containerTextureTransform = transform.Find("Texture");
		containerTexture = containerTextureTransform.GetComponent<UITexture>();
		containerTexture.width = (int)_width;
		containerTexture.height = (int)_height;

		StartCoroutine(WaitForContainer(_targetId, _depth));
	}
	
	// Sets up the widget once the ContainerScene for the desired container has been loaded
	public IEnumerator WaitForContainer(ulong _targetId, int _depth)
	{

		GameObject containerGameObj = null;
		// Retries every 0.1 seconds, with no timeout, until an object with this id exists.
		while (containerGameObj == null)
		{
			containerGameObj = ClientObjectManager.Instance.GetObjectById(_targetId);
			if (containerGameObj == null)
			{
				yield return new WaitForSeconds (0.1f);
			}
		}
		
		containerObjectRef = containerGameObj.GetComponent<ContainerObject>();
		// Without a ContainerObject the references stay null, so ElementUpdate does nothing and
		// ContainerId reports 0.
		if (containerObjectRef != null)
		{
			containerSceneRef = containerObjectRef.GetContainerScene();
			
			containerElementSize = containerSceneRef.ContainerTextureSize / 1.5f;
			containerElementScale = new Vector2(containerSceneRef.ContainerTextureSize.x / containerTexture.width, containerSceneRef.ContainerTextureSize.y / containerTexture.height);
			
			containerTexture.material = UnityEngine.Object.Instantiate(Resources.Load("UITextureMat")) as Material;
			containerTexture.material.mainTexture = containerSceneRef.ContainerWindowTexture;
			
			containerTexture.depth = _depth;
		}
		
		yield break;
		
	}
	
	public bool IsMouseOverElement()
	{
		Vector3 posInWindow = myWindow.GetPosInWindow(Input.mousePosition);
		Vector3 posInContainer = GetPosInContainerTexture(posInWindow);
		return IsPosOverElement(posInContainer);
	}
	
	public void ElementUpdate()
	{
		if (containerObjectRef != null)
		{
			ClientObject oldMouseOverObject = mouseOverObject;
			
			Vector3 posInWindow = myWindow.GetPosInWindow(Input.mousePosition);
			Vector3 posInContainer = GetPosInContainerTexture(posInWindow);
			
			// Both values are cleared every frame, so a drop is possible only while the pointer is
			// over the element in the current frame.
			canDrop = false;
			mouseOverObject = null;
			if (IsPosOverElement(posInContainer))
			{
				mouseOverObject = containerSceneRef.GetMouseOverObject(posInContainer);

				DynamicObject carriedObject = ClientObjectManager.Instance.GetCarriedObject();
				if (carriedObject != null)
				{
					// Set up InventoryObject in case the carried item belongs to this inventory
					InventoryObject carriedInvObject = carriedObject.GetComponent<InventoryObject>();
					if (carriedInvObject != null)
					{
						carriedInvObject.OnEnterInventory(containerSceneRef);
					}
					
					Vector3 dropPos;
					canDrop = GetDropPosition(posInContainer, carriedObject, out dropPos);
					
					// The carry slot moves to whatever position the scene returned, even when the
					// drop is not allowed.
					ClientObjectManager.Instance.CarrySlot.position = dropPos;
					
					if (canDrop)
					{
						localDropPos = containerSceneRef.ConvertDropPosToLocal(ClientObjectManager.Instance.CarrySlot.position);
					}
				}
			}
			
			// Handle click messages
			if (Input.GetMouseButtonDown(0))
			{
				HandleLeftClick(posInContainer);
			}
			if (Input.GetMouseButtonDown(1))
			{
				HandleRightClick();
			}
			
			if (Input.GetMouseButtonUp(1))
			{
				HandleRightClickUp();
			}
			if (Input.GetMouseButtonUp(0))
			{
				HandleLeftClickUp(true);
			}
			
			HandleObjectMouseEvents(oldMouseOverObject);
			
			// With dragDistance 2, moving 3 pixels from the press point while holding the button
			// picks the item up and disarms the drag.
			if (dragObject != null && Input.GetMouseButton(0) && Vector3.Distance(dragClickPos, Input.mousePosition) > dragDistance)
			{
				GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(dragObject);
				dragObject = null;
			}
		}
	}
	
	public Vector3 WorldToScreenPoint(Vector3 _worldPos)
	{
        Vector3 posInContainer = containerSceneRef.WorldToScreenPoint(_worldPos);


        // Converts the scene's screen position to UI space by dividing by the 1.5 scale and
        // flipping y against the screen height. It then offsets by the element's size and local
        // position.
        float x = (posInContainer.x / 1.5f/*UI Scale factor*/);
        float y = Screen.height - (posInContainer.y / 1.5f/*UI Scale factor*/);

        y += containerElementSize.y;		// Left-Bottom corner of pane
        
        float posX = x + transform.localPosition.x;		// Bottom left corner of Texture 
        y += transform.localPosition.y;
		
        return new Vector3(posX, y, posInContainer.z);      // The pos in the container texture

	}

    // Converts a position in the window to an absolute position in the container window texture
	private Vector3 GetPosInContainerTexture(Vector3 _posInWindow)
	{
        // Window y grows downward while the element's local y is negative downward, hence the
        // addition. For example, window point (200, 50) with the element at (140, -10) and scale 2
        // gives (120, 80).
        return new Vector2((_posInWindow.x - transform.localPosition.x) * containerElementScale.x,
						   (_posInWindow.y + transform.localPosition.y) * containerElementScale.y);
	}
	
	private bool IsPosOverElement(Vector3 _posInContainer)
	{
		if (containerSceneRef == null)
		{
			return false;
		}
		// The bounds are half-open, so a point exactly at the texture width or height counts as
		// outside.
		return (_posInContainer.x >= 0 && _posInContainer.x < containerSceneRef.ContainerTextureSize.x &&
						_posInContainer.y >= 0 && _posInContainer.y < containerSceneRef.ContainerTextureSize.y);
	}
	
	private void HandleObjectMouseEvents(ClientObject _oldMouseOverObject)
	{
		//if MouseOverObject different, HandleMouseEnter/Exit on old/new objects
		if (_oldMouseOverObject != null && mouseOverObject != _oldMouseOverObject && _oldMouseOverObject.DynamicInst != null)
		{
			Debug.Log("EXIT " + _oldMouseOverObject.DynamicInst.DisplayName);
			_oldMouseOverObject.DynamicInst.HandleMouseExit();
		}
		if (mouseOverObject != null && mouseOverObject != _oldMouseOverObject)
		{
			Debug.Log("ENTER " + mouseOverObject.DynamicInst.DisplayName);
			mouseOverObject.DynamicInst.HandleMouseEnter();
		}
	}

	private void HandleLeftClick(Vector3 _posInContainer)
	{
		if (ClientObjectManager.Instance.GetCarriedObject() == null)
		{
			// A press on empty space inside the element drags the window itself. A press on an
			// item that belongs to this container only arms a drag.
			if (IsPosOverElement(_posInContainer) && mouseOverObject == null)
			{
				myWindow.ForceDrag();
			}
			else if (mouseOverObject != null && mouseOverObject.DynamicInst.ContainerId == containerObjectRef.ObjectId)
			{
				dragObject = mouseOverObject.DynamicInst;
				dragClickPos = Input.mousePosition;
			}
		}
	}

	private void HandleLeftClickUp(bool isActiveWindow)
	{
		DynamicObject carriedObject = ClientObjectManager.Instance.GetCarriedObject();
		if (carriedObject != null)
		{
			if (isActiveWindow)
			{
				// Dropping onto an item targets that item. Otherwise the drop goes into the
				// container at the last valid position, and nothing is sent when neither case
				// applies.
				if (mouseOverObject != null)
				{
					GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, localDropPos, mouseOverObject.DynamicInst.ObjectId, false);
				}
				else if (canDrop)
				{
					GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, localDropPos, containerObjectRef.ObjectId, false);
				}
			}
		}
		else if (mouseOverObject != null && mouseOverObject.DynamicInst.ContainerId == containerObjectRef.ObjectId)
		{
			// A release before the drag threshold counts as a click on the item. With Left Alt
			// held in the default control scheme, it becomes an alt click instead.
			if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
			{
				mouseOverObject.DynamicInst.HandleMouseAltClick();
			}
			else
			{
				mouseOverObject.HandleClick();
			}
		}
		dragObject = null;
	}

	private void HandleRightClick()
	{
		if (mouseOverObject != null)
		{
			mouseOverObject.DynamicInst.HandleMouseAltClick();
		}
	}

	private void HandleRightClickUp()
	{
	}

    // Calculates if the carried item can be dropped into the container window
	private bool GetDropPosition(Vector3 _posInContainer, DynamicObject _dropObj, out Vector3 _dropPos)
	{
		return containerSceneRef.GetDropPosition(_posInContainer, _dropObj, out _dropPos);
	}
}
