/*
 * Sets up a plain button from window parameters. It resizes the "Background" widget only for
 * nonzero sizes, and scales the label by the same ratio. Depths are layered as root, then
 * background one above, then label two above. The requested state is applied to an optional
 * UIImageButton, and the parent window is passed to the inherited TargetMessagesAt.
 */
using UnityEngine;

public class DynamicWindowSimpleButton : DynamicWindowDefaultButton
{
	public override void Initialize(float _width,
	                                float _height,
	                                int _depth,
	                                string _buttonText,
	                                string _buttonType,
	                                string _buttonState,
	                                string[] _customSprites,
	                                DynamicWindow _parent)					
	{	
		
		Transform backgroundTrans = transform.Find("Background");
		UIWidget backgroundWigdet = backgroundTrans.gameObject.GetComponent<UIWidget>();
		// The original background size is kept before any resize, so the label can be scaled by
		// the same ratio below.
		int bgW = backgroundWigdet.width;
		if (_width != 0)
		{
			backgroundWigdet.width = (int)(_width);
		}
		int bgH = backgroundWigdet.height;
		if ( _height != 0 )
		{
			backgroundWigdet.height = (int)(_height);
		}

		backgroundWigdet.depth = _depth + 1;
		
		UIWidget rootWidget = GetComponent<UIWidget>();
		if( rootWidget != null )
		{
			rootWidget.depth = _depth;
		}
		
		UILabel buttonTextComponent = null;
		Transform labelTrans = transform.Find("Label");
		if (labelTrans != null)
		{
			buttonTextComponent = labelTrans.GetComponent<UILabel>();
			buttonTextComponent.text = (_buttonText != null) ? _buttonText : "";
			buttonTextComponent.depth = _depth + 2;
			if (_width != 0)
			{
				// Proportional scaling: a 100-wide background with an 80-wide label, resized to
				// 200, gives a 160-wide label.
				buttonTextComponent.width = (int)(_width * buttonTextComponent.width / bgW);
			}
			if (_height != 0)
			{
				buttonTextComponent.height = (int)(_height * buttonTextComponent.height / bgH);
			}
			// The label is moved to the background's local centre.
			buttonTextComponent.transform.localPosition = new Vector3(backgroundWigdet.localCenter.x,
			                                                          backgroundWigdet.localCenter.y,
			                                                          backgroundWigdet.localCenter.z);
		}

		
		UIImageButton imageButtonComponent = this.GetComponent<UIImageButton>();
		if( imageButtonComponent != null )
		{	
			// Only "pressed" and "disabled" change anything; any other state leaves the button as
			// built.
			if(_buttonState == "pressed")
			{
				imageButtonComponent.forcePressed = true;
			}
			else if(_buttonState == "disabled")
			{
				imageButtonComponent.isEnabled = false;
			}
		}
		TargetMessagesAt(_parent);
	}
}
