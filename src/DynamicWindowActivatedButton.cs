/*
 * Adds an "Activated" overlay to the default button. The overlay is shown only when the button
 * state is "activated" and is otherwise hidden. The base initializer runs first, and the overlay
 * is then sized to match the button's clamped dimensions.
 */
using UnityEngine;

public class DynamicWindowActivatedButton : DynamicWindowDefaultButton
{
	public override void Initialize(float _width, float _height, int _depth, string _buttonText, string _buttonType, string _buttonState, string[] _customSprites, DynamicWindow _parent)
	{
		base.Initialize(_width, _height, _depth, _buttonText, _buttonType, _buttonState, _customSprites, _parent);
		
		Transform buttonChecked = transform.Find("Activated");
		
		if (_buttonState == "activated")
		{	
			Transform background = transform.Find("Background");
			
			buttonChecked.gameObject.SetActive(true);
			
			if (_width == 0)
				_width = DefaultWidth;
			if (_height == 0)
				_height = DefaultHeight;

			// A zero size means unset and falls back to the defaults before clamping. For example,
			// with a MaxWidth of 500, a requested width of 600 becomes 500.
			float width = System.Math.Max(MinWidth, System.Math.Min(MaxWidth, _width));
			float height = System.Math.Max(MinHeight, System.Math.Min(MaxHeight, _height));
				
			UIWidget buttonCheckedSprite = buttonChecked.gameObject.GetComponent<UIWidget>();
			buttonCheckedSprite.height = (int)height;
			buttonCheckedSprite.width = (int)width;
		}
		else
		{
			buttonChecked.gameObject.SetActive(false);
		}
	}
}
