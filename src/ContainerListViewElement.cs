using System;
using UnityEngine;

/// <summary>
/// Shows one item in a container list: its name and a tinted, hued icon chosen by the object's
/// client id. Update refreshes the name each frame and rebuilds the icon only when the client id,
/// colour or hue changes. The click and hover handlers forward to the object for UI callbacks.
/// </summary>
public class ContainerListViewElement : MonoBehaviour
{
	public UILabel ItemName;

	public GameObject ItemParent;

	public UITexture ItemIcon;

	public int ItemIndex;

	private GameObject parent;

	private DynamicObject objRef;

	private Color lastColor;

	/// <summary>
	/// -1 ensures the first Update with an object rebuilds the icon.
	/// </summary>
	private int lastClientId = -1;

	private int lastHue = -1;

	public ulong ObjectId
	{
		get
		{
			if (this.objRef != null)
			{
				return this.objRef.ObjectId;
			}
			// 0 stands for no object held.
			return 0uL;
		}
	}

	public void Initialize(int _itemIndex, GameObject _parent, DynamicObject _obj)
	{
		this.parent = _parent;
		this.objRef = _obj;
		this.ItemIndex = _itemIndex;
		// Called at once so the name and icon appear without waiting a frame.
		this.Update();
	}

	public void Update()
	{
		if (this.objRef != null)
		{
			this.ItemParent.SetActive(true);
			this.ItemName.text = NGUIText.StripSymbols(this.objRef.DisplayName);
			int clientId = this.objRef.ClientObjComp.ClientId;
			Color color = this.objRef.Color;
			int hue = this.objRef.Hue;
			if (this.lastClientId != clientId || this.lastColor != color || this.lastHue != hue)
			{
				this.UpdateSprite(clientId, color, hue);
				this.lastClientId = clientId;
				this.lastColor = color;
				this.lastHue = hue;
				return;
			}
		}
		else
		{
			this.ItemParent.SetActive(true);
			this.ItemName.text = "";
		}
	}

	public DynamicObject GetDynamicObject()
	{
		return this.objRef;
	}

	public void HandleClick(GameObject _go)
	{
		if (this.objRef != null)
		{
			// Under NGUI, -1 is the left mouse button and -2 the right.
			if (UICamera.currentTouchID == -1)
			{
				DynamicObject carriedObject = ClientObjectManager.Instance.GetCarriedObject();
				if (carriedObject != null)
				{
					// When an object is being carried, a left click asks to drop it at this item's
					// position onto this item instead of clicking the item.
					GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestDrop(carriedObject.ObjectId, new Vector3?(this.objRef.transform.localPosition), this.objRef.ObjectId, false);
				}
				else if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
				{
					this.objRef.HandleMouseAltClick();
				}
				else
				{
					this.objRef.HandleClick();
				}
			}
			else if (UICamera.currentTouchID == -2)
			{
				this.objRef.HandleMouseAltClick();
			}
		}
	}

	public void OnMouseOver(GameObject _go)
	{
		if (this.objRef != null)
		{
			this.objRef.HandleMouseEnter();
		}
	}

	public void OnMouseOut(GameObject _go)
	{
		if (this.objRef != null)
		{
			this.objRef.HandleMouseExit();
		}
	}

	private void UpdateSprite(int _clientId, Color _color, int _hue)
	{
		Texture2D spriteTextureForClientId = GameUI.GetSpriteTextureForClientId((uint)_clientId, false);
		if (spriteTextureForClientId != null)
		{
			this.ItemIcon.color = _color;
			this.ItemIcon.mainTexture = spriteTextureForClientId;
			this.ItemIcon.depth = 1;
			// The mask texture, if one exists, and the hue are applied to the material on each
			// render together with the main texture.
			Texture2D textureMask = GameUI.GetSpriteTextureForClientId((uint)_clientId, true);
			UITexture icon = this.ItemIcon;
			icon.onRender = (UIDrawCall.OnRenderCallback)Delegate.Combine(icon.onRender, new UIDrawCall.OnRenderCallback(delegate(Material mat)
			{
				if (textureMask != null)
				{
					mat.SetTexture("_Mask", textureMask);
				}
				mat.SetTexture("_MainTex", spriteTextureForClientId);
				mat.SetInt("_Hue", _hue);
			}));
		}
	}
}
