/*
 * Shows a character as a live 3D render inside a UI texture and lets the mouse work with its
 * equipment. Initialize fixes the size, depth and mobile id. Update looks the mobile up every
 * frame and, once it has a model root, TryInitMobile builds a private render texture, material and
 * equipment scene through CreateEquipmentScene. When the mobile disappears, Update calls OnDestroy
 * to release them and clears loadedMobile so they are rebuilt when it returns. While the parent
 * window is active, Update picks the object under the cursor and handles hover, click, drag to
 * pick up, drop or equip, and right-drag rotation.
 */
using System;
using UnityEngine;

public class DynamicWindowPortraitElement : MonoBehaviour
{

	//
	// 3D Rendering Animation!
	//
	//	The Idea:
	// 	 - Use a seperate 'render scene' (equipmentscene prefab) to render a Character (model + equipment) into a render-texture
	// 	 - A portrait/paper-dolls is simply a UITexture with this render-texture applied to it
	//
	//	The rendering of the character animation and equipment is just the same process as used for the model viewer
	//	The metal is that, unlike all the other UI, this is *3D rendered* (not as a picture)
	//	The texture of the character is updated every frame
	//

	public float dragDistance = 2f;

	public UISprite Silhouette;

	public GameObject EquipmentScenePrefab;

	public ulong mobileRefId;

	private GameObject equipmentSceneGo;
	private RenderTexture renderTexture;
	private bool zoomHead;
	private float width;
	private float height;

	private UIPanel panel;

	private bool loadedMobile;

	private int myDepth;

	ulong _mobileRefId;
	private EquipmentScene equipmentScene;
	private UITexture characterTexture;

	private DynamicWindow parentRef;
	private DynamicObject mouseOverEquipmentObject;

	private ulong unequipObject;
	private Vector3 unequipPos;
	
	private bool isRotating;
	private float rotatePos;
	private float rotateTime;

	private MobileInstance mobileRef;
	private Material characterMaterial;

	private bool switchedOn = true;

	private bool showEquipment;
	private string portraitType;

	/// <summary>
	/// Head portraits (empty or "head" type) default to 220x220 and clamp each side to 50..256;
	/// every other type defaults to 200x300 and clamps to 108..1024. A zero side means use the
	/// default, so a full-body request of 0x2000 ends up 200x1024.
	/// </summary>
	public void Initialize(float _width, float _height, int depth, ulong _mobileRefId, DynamicWindow _parentRef, string _portraitType="", bool _showEquipment=true)
	{
		showEquipment = _showEquipment;
		portraitType = _portraitType;
		if (_portraitType == "" || _portraitType == "head")
		{
			if (_width == 0) _width = 220;
			if (_height == 0) _height = 220;
			
			width = (float)Math.Max(50, Math.Min(256, _width));
			height = (float)Math.Max(50, Math.Min(256, _height));
			zoomHead = true;
		}
		else
		{
			if (_width == 0) _width = 200;
			if (_height == 0) _height = 300;
			
			width = (float)Math.Max(108, Math.Min(1024, _width));
			height = (float)Math.Max(108, Math.Min(1024, _height));
			zoomHead = false;
		}

		myDepth = depth;
		parentRef = _parentRef;
		mobileRefId = _mobileRefId;

		if (zoomHead)
		{
			// The silhouette is placed at -height and moved forward by depth * 0.01, the same z
			// rule the character texture uses in TryInitMobile.
			Silhouette.transform.localPosition = new Vector3(Silhouette.transform.localPosition.x, -height, depth * -0.01f);
			Silhouette.width = (int) width;
			Silhouette.height = (int) height;
			Silhouette.gameObject.SetActive(true);
		}

		base.transform.Find("CharacterTexture").GetComponent<UIWidget>().depth = depth;
	}

	/// <summary>
	/// Does nothing until Update has resolved mobileRef. loadedMobile is set in both branches, so a
	/// mobile without a model root is not retried until the switch-off path in Update clears the
	/// flag.
	/// </summary>
	public void TryInitMobile()
	{
		if (mobileRef != null)
		{
			if(mobileRef.ModelRoot){
				characterTexture = base.transform.Find("CharacterTexture").GetComponent<UITexture>();
				// Instantiating the loaded material gives this portrait its own copy, so assigning
				// the render texture touches only this element; OnDestroy destroys that copy.
				characterTexture.material = characterMaterial = Instantiate(Resources.Load("UITextureMat")) as Material;
				characterTexture.transform.localPosition =  new Vector3(characterTexture.transform.localPosition.x, characterTexture.transform.localPosition.y, myDepth * -0.01f);
				
				characterTexture.width = (int) width;
				characterTexture.height = (int) height;
				
				// The render texture matches the clamped element size, with a 24-bit depth buffer.
				renderTexture = new RenderTexture((int) width, (int) height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
				characterTexture.material.mainTexture = renderTexture;

				Silhouette.gameObject.SetActive(false);

				CreateEquipmentScene(mobileRef);
			}
			else{
				Silhouette.gameObject.SetActive(true);
			}

			loadedMobile = true;
		}
	}
	
	private void CreateEquipmentScene(MobileInstance _mobileRef)
	{
		// The scene is named after the mobile's object id and parented under the shared
		// render-scene parent at the origin.
		equipmentSceneGo = Instantiate(EquipmentScenePrefab, Vector3.zero, new Quaternion());
		equipmentSceneGo.name = "PortraitScene" + _mobileRef.ObjectId;
		equipmentSceneGo.transform.parent = ClientObjectManager.Instance.GetRenderSceneParent();
		equipmentSceneGo.transform.localPosition = Vector3.zero;
		equipmentScene = equipmentSceneGo.GetComponent<EquipmentScene>();

		// Essential to set this before initialize...
		equipmentScene.EquipmentTextureSize = new Vector2(width, height);
		equipmentScene.Initialize(_mobileRef, zoomHead, showEquipment, false);
		equipmentScene.CharacterWindowTexture = renderTexture;

		// Registering in portraitScenes before RefreshShaderProperties includes this scene in the
		// refresh; OnDestroy removes it again.
		mobileRef.portraitScenes.Add(equipmentScene);
		mobileRef.RefreshShaderProperties();
	}

	private void Update()
	{
		// Re-fetched every frame, so mobileRef becomes null as soon as the object manager no
		// longer knows the id, which drives the switch-off branch below.
		mobileRef = ClientObjectManager.Instance.GetMobileObjectById(mobileRefId);
		if (mobileRef && !loadedMobile)
		{
			TryInitMobile();
		}
		panel = gameObject.GetComponentInChildren<UIPanel>();
		if (mobileRef == null && switchedOn) //Player is dead
		{
			if (zoomHead) {
				Silhouette.gameObject.SetActive(true);
			}
			panel.enabled = false;
			switchedOn = false;
			// OnDestroy is called directly here to free the scene, texture and material, and
			// loadedMobile is cleared so TryInitMobile rebuilds them if the mobile comes back.
			OnDestroy();
			loadedMobile = false;
			isRotating = false;
			Debug.Log("Switched off portrait scene.");
			return;
		}
		else if (mobileRef != null && !switchedOn) //Player is resurrected
		{
			Silhouette.gameObject.SetActive(false);
			panel.enabled = true;
			Debug.Log("Switched on portrait scene.");
			switchedOn = true;
		}
		// Picking and clicks only run once the scene exists and the parent window is active;
		// rotation and pending pick-up below still run regardless.
		if (loadedMobile && equipmentScene != null && parentRef != null && parentRef.IsActive)
		{
			var posInWindow = parentRef.GetPosInWindow(Input.mousePosition);
			var mouseOverOldEquipmentObject = mouseOverEquipmentObject;
			mouseOverEquipmentObject = equipmentScene.DoCharacterPick(GetPosInCharacterTexture(posInWindow));

			if (mouseOverEquipmentObject != null)
			{
				var equipSlot = mouseOverEquipmentObject.GetEquipSlot();
				// For the "Mortal" access level, hovering a body-part slot counts as hovering the
				// mobile itself, which the click, drop and alt-click checks below all exclude.
				if (GameObjectSingleton<ApplicationController>.Instance.AccessLevel == "Mortal" && equipSlot != null && equipSlot.Contains("BodyPart")) {
					mouseOverEquipmentObject = mobileRef;
				}
			}

			var posInCharacterTexture = IsPosInElement(posInWindow);
			// If the user is interacting with the model texture, pause the model's animation
			equipmentScene.AnimPaused = posInCharacterTexture;
			HandleObjectMouseEvents(mouseOverOldEquipmentObject);
			
			if (Input.GetMouseButtonDown(0) && mouseOverEquipmentObject != null && ClientObjectManager.Instance.GetCarriedObject() == null && mouseOverEquipmentObject != (DynamicObject)mobileRef)
			{
				// Regular click to equip or pickup object that's been clicked on
				if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
				{
					mouseOverEquipmentObject.HandleMouseAltClick();
				}
				else if (mouseOverEquipmentObject.GetEquipSlot() != "Backpack")
				{
					// Objects without double-click behaviour remember their id and press position
					// so the drag check further down can pick them up.
					if (!mouseOverEquipmentObject.CanDoubleClick())
					{
						unequipObject = mouseOverEquipmentObject.ObjectId;
						unequipPos = Input.mousePosition;
					}
					mouseOverEquipmentObject.HandleClick();
				}
			}
			// Start rotating model
			if(Input.GetMouseButtonDown(1) && posInCharacterTexture)
			{
				Tooltip.ShowText("", "");
				isRotating = true;
				rotatePos = Input.mousePosition.x;
				rotateTime = Time.time;
			}
			
			
			//What happens on mouse up
			if (Input.GetMouseButtonUp(0))
			{
				// On left release with an object carried, it is only dropped when the hovered UI
				// is not a window button; it goes into a hovered container, otherwise it is
				// equipped onto the mobile. With nothing carried, the release runs the hovered
				// item's click action.
				var carriedObject = ClientObjectManager.Instance.GetCarriedObject();
				if (carriedObject != null)
				{
					// dropping something
					if (UICamera.hoveredObject == null || 
					    (UICamera.hoveredObject.GetComponent<UIEventTrigger>() == null && UICamera.hoveredObject.GetComponent<UIButtonMessage>() == null)) //If we're not clicking on a windows button
					{
						// dropping something over an object?
						if (mouseOverEquipmentObject != null && mouseOverEquipmentObject != (DynamicObject)mobileRef && mouseOverEquipmentObject.IsContainer())
						{
							//Drop it inside the container
							GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, null, mouseOverEquipmentObject.ObjectId, false);
						}
						else
						{
							GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestEquip(carriedObject.ObjectId, mobileRef.ObjectId);
						}
					}
				}
				else
				{
					if (mouseOverEquipmentObject != null && mouseOverEquipmentObject != (DynamicObject)mobileRef)
					{
						mouseOverEquipmentObject.DoClickAction(false);
					}
				}
			}
			// If right click and no movement made, doubleclick or right click will be triggered. 
			if (Input.GetMouseButtonUp(1) && mouseOverEquipmentObject != null && Time.time - rotateTime < 0.5f && mouseOverEquipmentObject != (DynamicObject)mobileRef) 
			{
				// A right release within 0.5 s of the last right press inside the element counts
				// as an alt click; longer holds are treated as rotation only.
				mouseOverEquipmentObject.HandleMouseAltClick();
			}
		}

		// Rotation continues while the right button is held, even outside the element; each frame
		// passes the horizontal change since the last frame, so moving from x 300 to 312 rotates
		// by 12.
		if (isRotating)
		{
			if (Input.GetMouseButton(1))
			{
				float posDiff = Input.mousePosition.x - rotatePos;
				rotatePos = Input.mousePosition.x;
				equipmentScene.Rotate(posDiff);
			}
			else
			{
				isRotating = false;
			}
		}

		// An id of 0 means no pending pick-up. While the left button stays down, moving more than
		// dragDistance (default 2 px) from the press point picks the object up; releasing first
		// cancels it.
		if (unequipObject != 0)
		{
			if (Input.GetMouseButton(0))
			{
				if (Vector3.Distance(Input.mousePosition, unequipPos) > dragDistance)
				{
					var clickObj = ClientObjectManager.Instance.GetDynamicObjectById(unequipObject);
					GameObjectSingleton<ApplicationController>.Instance.Player.DoPickup(clickObj);
					unequipObject = 0;
				}
			}
			else
			{
				unequipObject = 0;
			}
		}
	}

	/// <summary>
	/// Runs on Unity destruction and from Update's switch-off path. The texture and material fields
	/// are nulled after destroying, so later calls skip them.
	/// </summary>
	public void OnDestroy()
	{
		if (equipmentScene != null)
		{
			equipmentScene.Shutdown();
			if(mobileRef != null)
				mobileRef.portraitScenes.Remove(equipmentScene);
			Destroy(equipmentScene.gameObject);
		}
		if (renderTexture != null)
		{
			Destroy(renderTexture);
			renderTexture = null;
		}
		if (characterMaterial != null)
		{
			Destroy(characterMaterial);
			characterMaterial = null;
		}
	}

	/// <summary>
	/// Same offset as IsPosInElement but without the bounds check; for example, window position
	/// (120, 40) with the element at local (100, -30) gives (20, 10).
	/// </summary>
	private Vector2 GetPosInCharacterTexture(Vector3 _posInWindow)
	{
		//position in the element
		var posInElement = new Vector2(_posInWindow.x - transform.localPosition.x, _posInWindow.y + transform.localPosition.y);
		return posInElement;
	}

	private bool IsPosInElement(Vector3 _posInWindow)
	{
		//position in the element
		var posInElement = new Vector2(_posInWindow.x - transform.localPosition.x, _posInWindow.y + transform.localPosition.y);
		// Check if the mouse is in bounds
		return (posInElement.x >= 0f && posInElement.x <= width && posInElement.y >= 0f && posInElement.y <= height);
	}

	/// <summary>
	/// The exit for the old object is sent before the enter for the new one; nothing is sent while
	/// the hovered object stays the same.
	/// </summary>
	private void HandleObjectMouseEvents(DynamicObject _oldMouseOverObject)
	{
		//exit old one
		if (_oldMouseOverObject != null && mouseOverEquipmentObject != _oldMouseOverObject)
		{
			_oldMouseOverObject.HandleMouseExit();
		}
		//enter new one
		if (mouseOverEquipmentObject != null && mouseOverEquipmentObject != _oldMouseOverObject)
		{
			mouseOverEquipmentObject.HandleMouseEnter();
		}
	}
}
