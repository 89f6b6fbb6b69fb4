/*
 * Builds a button that cycles through sprite sets on each click. Initialize sizes the label, the
 * background and the collider within inherited limits, picks the starting index from the requested
 * state, and aims the click messages at this object and all other triggers at the parent window.
 * UpdateSprite copies the normal, hover and pressed sprites at the current index into the
 * UIImageButton. OnButtonClicked advances the index, wrapping at the length of the default sprite
 * list, redraws, and forwards the click to the parent window.
 */
using UnityEngine;
using System.Linq;
using System;

public class DynamicWindowToggleButton : DynamicWindowDefaultButton
{
	// set by parent dynamicWindow
	public string[] StateSpritesDefault;
	public string[] StateSpritesHover;
	public string[] StateSpritesPressed;
	public string[] StateSpritesDisabled;

	/// <summary>
	/// The index into every sprite list; the default list sets the number of states.
	/// </summary>
	private int toggleIndex = 0;
	private UIImageButton imageButtonComp;
	private DynamicWindow parent;

	public void UpdateSprite()
	{
		if (imageButtonComp != null)
		{
			// Lists shorter than the current index leave that sprite as it was.
			if (StateSpritesDefault.Length > toggleIndex)
			{
				imageButtonComp.normalSprite = StateSpritesDefault[toggleIndex];
			}

			if (StateSpritesHover != null && StateSpritesHover.Length > toggleIndex)
			{
				imageButtonComp.hoverSprite = StateSpritesHover[toggleIndex];
			}

			if (StateSpritesPressed != null && StateSpritesPressed.Length > toggleIndex)
			{
				imageButtonComp.pressedSprite = StateSpritesPressed[toggleIndex];
			}
			else if (StateSpritesHover != null && StateSpritesHover.Length > toggleIndex)
			{
				imageButtonComp.pressedSprite = StateSpritesHover[toggleIndex];
			}

			imageButtonComp.UpdateImage();
		}

	}

	public override void Initialize(float _width,
	                                float _height,
	                                int _depth,
	                                string _buttonText,
	                                string _buttonType,
	                                string _buttonState,
	                                string[] _customSprites,
	                                DynamicWindow _parent)					
	{
		parent = _parent;
		BoxCollider boxCollider = this.GetComponent<Collider>() as BoxCollider;
		
		Transform backgroundTrans = transform.Find("Background");
		if (backgroundTrans != null)
		{
			backgroundTrans.GetComponent<UISprite>().depth = _depth;
		}
		
		UILabel buttonTextComponent = null;
		if (transform.Find("Label") != null)
		{
			buttonTextComponent = transform.Find("Label").GetComponent<UILabel>();
			if (buttonTextComponent != null)
			{
				buttonTextComponent.text = (_buttonText != null) ? _buttonText : "";
				buttonTextComponent.depth = _depth;
				if (resizeLabel && _width != 0 && _height != 0)
				{
					buttonTextComponent.transform.localPosition = new Vector3(_width / 2, -_height / 2, buttonTextComponent.transform.localPosition.z);
				}
				// Auto-width: when neither the inherited DefaultWidth nor the request gives a
				// width, it becomes the label width plus AutoWidthPadding.
				if (DefaultWidth == 0 && _width == 0 && _buttonText != null && _buttonText != "")
				{
					_width = buttonTextComponent.width + AutoWidthPadding;
				}
			}
		}
		else if (_width == 0)
		{
			// Without a label, a width of 0 falls back to MinWidth.
			_width = MinWidth;
		}
		if (_height == 0)
		{
			_height = DefaultHeight;
		}
		
		
		//Resize background on hotspot transform.
		float limitedWidth = Math.Max(MinWidth, (Math.Min(MaxWidth, _width)));
		float limitedHeight = Math.Max(MinHeight, (Math.Min(MaxHeight, _height)));
		
		Vector3 scale = backgroundTrans.localScale;
		if( _buttonType == "Selection")
		{
			//For selection buttons, only allow squares - resize to size of height
			if (buttonTextComponent != null)
			{
				//If there's a label, re-center it on the toggle button.
				buttonTextComponent.transform.localPosition = new Vector3(buttonTextComponent.transform.localPosition.x, -limitedHeight / 2, buttonTextComponent.transform.localPosition.z);
			}
			
			UIWidget sizeContainer = backgroundTrans.GetComponent<UIWidget>();
			if (sizeContainer == null)
			{
				//Crap, we're still relying on localScale!
				
				Debug.Log("WARNING: Using depreciated NGUI localScale.");
				backgroundTrans.localScale = new Vector3(limitedHeight, limitedHeight, 1);
			}
			else
			{
				// Selection buttons are squares whose side is the clamped height.
				sizeContainer.height = (int)limitedHeight;
				sizeContainer.width = (int)limitedHeight;
			}
		}
		else if( ResizeSprite)
		{
			UIWidget sizeContainer = backgroundTrans.GetComponent<UIWidget>();
			if (sizeContainer == null)
			{
				Debug.Log("WARNING: Using depreciated NGUI localScale.");
				backgroundTrans.localScale = new Vector3(limitedWidth, limitedHeight, 1);
			}
			else
			{
				sizeContainer.height = (int)limitedHeight;
				sizeContainer.width = (int)limitedWidth;
			}
		}
		
		//Center button text component.
		if (CenterText && buttonTextComponent != null)
		{
			buttonTextComponent.transform.localPosition = new Vector3(limitedWidth / 2, buttonTextComponent.transform.localPosition.y, buttonTextComponent.transform.localPosition.z);
		}
		
		if (ResizeCollider)
		{
			boxCollider.size = new Vector3(limitedWidth, limitedHeight, 0);
			// The collider covers the button's rectangle, hanging down and right from its origin,
			// and sits half a unit in front on z.
			boxCollider.center = new Vector3(limitedWidth / 2, -(limitedHeight / 2), -0.5f);
		}
		
		
		imageButtonComp = this.GetComponent<UIImageButton>();
		
		// The starting state is the first default sprite name that contains the state text: with
		// ["off", "on"] and "on", the index is 1. When nothing matches, the index stays 0.
		string initialState = StateSpritesDefault.FirstOrDefault(item => item.Contains(_buttonState));
		if (initialState != null) 
		{
			toggleIndex = Array.IndexOf(StateSpritesDefault, initialState);
		}
		UpdateSprite();

		UIButtonMessage[] messageObjs = transform.GetComponentsInChildren<UIButtonMessage>();
		foreach(UIButtonMessage message in messageObjs)
		{
			// Click messages are aimed at this button's own object; all other triggers go to the
			// parent window.
			if(message.trigger == UIButtonMessage.Trigger.OnClick){
				message.target = gameObject;
			} else {
				message.target = _parent.gameObject;
			}
		}
	}

	private void OnButtonClicked(GameObject go)
	{
		// The index wraps to the first state after the last: with 3 states, index 2 becomes 0.
		toggleIndex = (toggleIndex + 1) % StateSpritesDefault.Length;
		UpdateSprite();

		parent.OnButtonClicked(go);
	}
}
