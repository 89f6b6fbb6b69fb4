/*
 * Sets up a toggle-style check control. It layers the background, checkmark and label by depth,
 * sizes the box collider from clamped dimensions, and sets the initial toggle from the state
 * string. Its toggle callback reports a click to the parent window only when the value differs
 * from the starting one.
 */
using System;
using UnityEngine;

public class DynamicWindowCheckButton : MonoBehaviour {
	
	public bool ResizeSprite = true;
	public bool ResizeCollider = true;
	
	public float DefaultWidth;
	public float DefaultHeight = 35;
	
	public float AutoWidthPadding = 40;
	
	public float MinWidth = 20;
	public float MaxWidth = 500;
	public float MinHeight = 20;
	public float MaxHeight = 500;

    public bool resizeLabel = true;

	private DynamicWindow parent;
	private bool startChecked;
	
	public virtual void Initialize(float _width, float _height, int _depth, string _buttonText, string _buttonState, DynamicWindow _parent)
	{
		parent = _parent;
		
		UIToggle toggleSprite = gameObject.GetComponent<UIToggle>();
		BoxCollider boxCollider = gameObject.GetComponent<Collider>() as BoxCollider;
		
		Transform backgroundSpriteTrans = transform.Find("Background");

		UILabel labelSprite = null;
		Transform labelSpriteTrans = transform.Find("Label");
		if (labelSpriteTrans != null)
		{
			labelSprite = labelSpriteTrans.GetComponent<UILabel>();
		}
		
		if (backgroundSpriteTrans != null)
		{
			UISprite backgroundSprite = backgroundSpriteTrans.GetComponent<UISprite>();
			backgroundSprite.depth = _depth;
		}

		UISprite checkmarkSprite = transform.Find("Checkmark").GetComponent<UISprite>();
		checkmarkSprite.depth = _depth + 1;

		
		if (labelSprite != null)
		{
			// With a label, a zero width is not replaced by DefaultWidth and is clamped up to
			// MinWidth. Without a label, zero means DefaultWidth.
			labelSprite.text = _buttonText != null ? _buttonText : "";
			labelSprite.depth = _depth + 1;
		}

        else
        {
            if (_width == 0)
                _width = DefaultWidth;
        }
		
		if (_height == 0)
			_height = DefaultHeight;
		
		float width = System.Math.Max(MinWidth, System.Math.Min(MaxWidth, _width));
		float height = System.Math.Max(MinHeight, System.Math.Min(MaxHeight, _height));

		if (ResizeCollider)
		{
			boxCollider.size = new Vector3(width, height, 0);
			// The collider is anchored at the top-left corner. A 100 by 35 control gets its center
			// at (50, -17.5, -0.5).
			boxCollider.center = new Vector3(width/2, -(height/2), -0.5f);
		}

		if (toggleSprite != null)
		{
			// Only the exact state "pressed" starts checked, and that starting value is remembered
			// for OnChecked.
			if (_buttonState == "pressed")
			{
				toggleSprite.value = true;
				startChecked = true;
			}
			else
			{
				toggleSprite.value = false;
			}
		}

		foreach (UIButtonMessage buttonMessage in GetComponentsInChildren<UIButtonMessage>())
		{
			buttonMessage.target = parent.gameObject;
		}
	}
	
	public void OnChecked(bool _isChecked)
	{
		// Comparing against the starting value means that unchecking a box that started pressed
		// reports a click, while checking it again does not.
		if (_isChecked != startChecked)
		{
			parent.OnButtonClicked(gameObject);
		}
	}
}
