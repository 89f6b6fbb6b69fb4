/*
 * Wraps an NGUI text input sized from window parameters and tracks keyboard focus across all
 * fields. Initialize defaults and clamps the size, then fits the background sprite, the label,
 * both colliders and an optional clip panel to it. Each Update adds or removes this field's id in
 * a static set, based on whether the input is selected, and OnClose removes it. TextFieldHasFocus
 * reads that set.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicWindowTextField : MonoBehaviour
{
	public GameObject textField;
	public GameObject scrollView;
	
	/// <summary>
	/// Shared by every instance and keyed by field id, so fields with the same id share one entry.
	/// </summary>
	static HashSet<string> focusFields = new HashSet<string>();

	//"Static" method, really, we just need to have it accessed for the bandaid fix to c-o.
	public static bool TextFieldHasFocus
	{
		get
		{
			return focusFields.Count > 0;
		}
	}

	private UIInput textFieldComponent;
	private BoxCollider collider;
	private DynamicWindow parentRef;
	private float width = 0;
	private float height = 0;
	private string fieldId;

	public string FieldId
	{
		get
		{
			return fieldId;
		}
	}

	public string FieldStr
	{
		get
		{
			return textFieldComponent.value;
		}
		set
		{
			textFieldComponent.value = value;
		}
	}

	public void Initialize(float _width, float _height, string _fieldId, string _initialText, DynamicWindow _parent, int _depth)
	{
		parentRef = _parent;
		fieldId = _fieldId;

		textFieldComponent = textField.GetComponent<UIInput>();
		textFieldComponent.selectAllTextOnFocus = false;

		if (_width == 0)
		{
			_width = 200;
		}
		if (_height == 0)
		{
			_height = 200;
		}

		// A size of 0 becomes 200, and then width is clamped to 21..1600 and height to 21..1000; a
		// width of 2000 gives 1600.
		width = System.Math.Max(21, System.Math.Min(1600, _width));
		height = System.Math.Max(21, System.Math.Min(1000, _height));

		UISprite bgSprite = this.gameObject.GetComponent<UISprite>();
		if (bgSprite != null)
		{
			bgSprite.width = (int)width;
			bgSprite.height = (int)height;
			bgSprite.depth = _depth;
		}

		UILabel field = this.gameObject.GetComponentInChildren<UILabel>();
		if (field != null)
		{
			// The label is inset 13 units in width and 5 in height from the field.
			field.width = (int)width - 13;
			field.height = (int)height - 5;
			field.depth = _depth + 1;
			if (field.height > 30)
			{
				// Fields taller than 30 units are treated as multi-line and allow up to 999 lines.
				field.maxLineCount = 999;
			}
		}

		//Bg collider
		collider = this.gameObject.GetComponent<BoxCollider>();
		if (field != null)
		{
			// Centring at (w/2, -h/2) makes the collider cover the field's rectangle, hanging down
			// and right from its origin.
			collider.size = new Vector3(width, height, 0);
			collider.center = new Vector3(width / 2, -height / 2, 0);
		}

		//Textfield collider
		collider = textField.GetComponent<BoxCollider>();
		if (field != null)
		{
			collider.size = new Vector3(width, height, 0);
			collider.center = new Vector3(width / 2, -height / 2, 0);
		}

		if (scrollView != null)
		{
			scrollView.GetComponent<UIPanel>().baseClipRegion = new Vector4(width / 2, -height / 2, width, height);
		}

		// Set last, once the input component has been fetched at the top of Initialize.
		FieldStr = _initialText;
	}

	public void OnClick()
	{
	}

	void Update()
	{
		//focus check
		if (textFieldComponent.isSelected)
		{
			focusFields.Add(fieldId);
		}
		else
		{
			focusFields.Remove(fieldId);
		}
	}

	public void OnClose()
	{
		// Clears this field's id so a closed field does not leave TextFieldHasFocus set.
		focusFields.Remove(fieldId);
	}
}
