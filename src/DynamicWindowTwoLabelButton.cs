/*
 * Sets up a button that shows two labels instead of the base button's one. The text is split on
 * '|' into the "Label1" and "Label2" children, and the second label can be placed as a second
 * column. A "faded" state lowers the alpha of the button colours and the background.
 */
using UnityEngine;

public class DynamicWindowTwoLabelButton : DynamicWindowDefaultButton
{
	public override void Initialize(float _width, float _height, int _depth, string _buttonText, string _buttonType, string _buttonState, string[] _customSprites, DynamicWindow _parent)
	{
		// The base button gets an empty caption, so only the two child labels show any text.
		base.Initialize(_width, _height, _depth, "", _buttonType, _buttonState, _customSprites, _parent);
		// For example "Sword|12" puts "Sword" in Label1 and "12" in Label2. Text after a second
		// '|' is ignored, and text with no '|' fills only Label1.
		string[] labelTexts = _buttonText.Split('|');
		if (labelTexts.Length != 0)
		{
			UILabel firstLabel = null;
			Transform firstLabelTransform = base.transform.Find("Label1");
			if (firstLabelTransform != null)
			{
				firstLabel = firstLabelTransform.GetComponent<UILabel>();
				if (firstLabel != null)
				{
					firstLabel.text = labelTexts[0];
					// Both labels draw two depth steps above the depth passed in for the button.
					firstLabel.depth = _depth + 2;
				}
			}
		}
		if (labelTexts.Length > 1)
		{
			UILabel secondLabel = null;
			Transform secondLabelTransform = base.transform.Find("Label2");
			if (secondLabelTransform != null)
			{
				secondLabel = secondLabelTransform.GetComponent<UILabel>();
				if (secondLabel != null)
				{
					secondLabel.text = labelTexts[1];
					secondLabel.depth = _depth + 2;
					secondLabel.width = (int)_width;
					// The label's own vertical offset is added to the button height; for example a
					// height of 40 with a label y of -10 gives 30.
					secondLabel.height = (int)(_height + secondLabel.transform.localPosition.y);
					if (_buttonType == "TextTwoColumn")
					{
						// Moves Label2 right by its own width, which equals the button width, so
						// it starts a full button width to the right as a second column.
						secondLabel.transform.localPosition = new Vector3(secondLabel.width, secondLabel.transform.localPosition.y, secondLabel.transform.localPosition.z);
					}
				}
			}
		}
		// Only the "faded" state goes on to change alpha; every other state keeps the colours set
		// by the base initialisation.
		if (!(_buttonState == "faded"))
		{
			return;
		}
		UIButtonColor[] buttonColors = GetComponents<UIButtonColor>();
		foreach (UIButtonColor buttonColor in buttonColors)
		{
			buttonColor.defaultColor = new Color(buttonColor.defaultColor.r, buttonColor.defaultColor.g, buttonColor.defaultColor.b, 0.85f);
		}
		Transform backgroundTransform = base.transform.Find("Background");
		if (backgroundTransform != null)
		{
			UISprite backgroundSprite = backgroundTransform.GetComponent<UISprite>();
			backgroundSprite.color = new Color(backgroundSprite.color.r, backgroundSprite.color.g, backgroundSprite.color.b, 0.75f);
		}
	}
}
