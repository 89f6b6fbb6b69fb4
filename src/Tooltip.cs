/*
 * Keeps a registry of tooltip components and shows at most one of them at a time through static
 * calls. Awake files each tooltip either as the default or in the instance list, and OnDestroy
 * removes it from the same slot. ShowText and ShowItemText first hide every tooltip. They then
 * pick the instance whose GameObject name occurs inside the requested id, falling back to the
 * default. SetText sizes the background and places the tooltip near the mouse. Update then eases
 * alpha and scale toward the new target, which relies on Start having filled mWidgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
	/// <summary>
	/// Non-default tooltips in registration order; GetTooltipInstance takes the first whose name is
	/// a substring of the id.
	/// </summary>
	public static List<Tooltip> mInstances = new List<Tooltip>();
	public static Tooltip mDefaultTooltip;

	public Camera uiCamera;

	public UILabel text;
	public UILabel titleText;
	public UISprite background;
	public float appearSpeed = 10f;
	public bool scalingTransitions = true;
	public bool fixedPosition = false;

	/// <summary>
	/// Caps only the background's alpha; all other widgets follow the full fade value.
	/// </summary>
	public float bgAlpha = 1f;

	private Transform mTrans;
	/// <summary>
	/// Target visibility: 1 while text is shown, 0 when hidden; mCurrent eases toward it each
	/// frame.
	/// </summary>
	private float mTarget = 0f;
	private float mCurrent = 0f;
	/// <summary>
	/// Resting local position, which the scaling transition slides back to; SetText resets it after
	/// each reposition.
	/// </summary>
	private Vector3 mPos;
	private Vector3 mSize;
	private UIWidget[] mWidgets;


	public string keySprite = "keyboard_key_icon";
	public string[] mouseSprites = new string[] { "mouse_left_click_icon", "mouse_right_click_icon" };
	public UIFont keyHintFont;
	public float keyHintLineHeight = 25.0f;



	List<UIWidget> mKeyHintWidgets = new List<UIWidget>();

	// Use this for initialization
	void Awake()
	{
		// OnDestroy repeats this exact name test, so renaming the object at runtime would remove
		// it from the wrong slot.
		if(gameObject.name.Contains("Default"))
		{
			mDefaultTooltip = this;
		}
		else
		{
			mInstances.Add(this);
		}
	}

	void OnDestroy()
	{
		if(gameObject.name.Contains("Default"))
		{
			mDefaultTooltip = null;
		}
		else
		{
			mInstances.Remove(this);
		}
	}

	void Start()
	{
		mTrans = transform;
		// Captured once, so child widgets added later are not faded by SetAlpha.
		mWidgets = GetComponentsInChildren<UIWidget>();
		mPos = mTrans.localPosition;
		mSize = background.localSize;

		if (uiCamera == null)
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);

		gameObject.SetActive( true );
		// Starts invisible with mTarget 0, so Update does nothing until SetText shows text.
		SetAlpha( 0.0f );
	}

	void Update()
	{
		if (mCurrent != mTarget)
		{
			// Exponential ease: with appearSpeed 10 and a 0.016 s frame, each frame closes 16% of
			// the remaining gap.
			mCurrent = Mathf.Lerp(mCurrent, mTarget, Time.deltaTime * appearSpeed);
			// Snaps to the target so the comparison above stops running once the fade is
			// effectively done.
			if (Mathf.Abs(mCurrent - mTarget) < 0.001f) mCurrent = mTarget;
			// Squaring slows the start of the fade, e.g. mCurrent 0.5 gives alpha 0.25.
			SetAlpha(mCurrent * mCurrent);

			if (scalingTransitions)
			{
				// At mCurrent 0 the scale is 1.5 and the position is shifted a quarter of the size
				// left and up from mPos; at 1 the scale is 1 at mPos.
				Vector3 offs = mSize * 0.25f;
				offs.y = -offs.y;
				Vector3 scale = Vector3.one * (1.5f - mCurrent * 0.5f);
				Vector3 pos = Vector3.Lerp(mPos - offs, mPos, mCurrent);
				mTrans.localPosition = pos;
				mTrans.localScale = scale;
			}
		}
	}

	void SetAlpha(float val)
	{
		for (int i = 0, imax = mWidgets.Length; i < imax; ++i)
		{
			UIWidget w = mWidgets[i];
			float alpha = val;
			if(w == background)
			{
				alpha = Mathf.Min(val, bgAlpha);
			}
			Color color = w.color;
			color.a = alpha;
			w.color = color;
		}
	}

	void SetText(string tooltipTitle, string tooltipText, string tooltipId="", KeyHint[] keyHints = null)
	{
		if (titleText != null)
		{
			titleText.text = tooltipTitle;
		}
		// The title is set first, then the shared body path does the sizing and placement.
		SetText(tooltipText, tooltipId, keyHints);
	}

	void SetText(string tooltipText, string tooltipId="", KeyHint[] keyHints = null)
	{
		// Null or empty text takes the hide branch: target 0 and any key hint widgets destroyed.
		if (text != null && !String.IsNullOrEmpty(tooltipText))
		{
			if (mTrans == null) mTrans = transform;

			int nbKeyHints = 0;

			mTarget = 1.0f;

			if (text != null) text.text = tooltipText;
			if (background != null)
			{
				// Example: text 200x40 and title 180x20 give 200x64; a border of 8,8 makes it
				// 216x84, then +25 gives 241 wide, with a 150 minimum width.
				mSize = text.localSize;

				if (titleText != null)
				{
					mSize = new Vector2(Mathf.Max(mSize.x, titleText.localSize.x), mSize.y + titleText.localSize.y + 4.0f);
				}

				mSize.x += background.border.x * 2;
				mSize.y += background.border.y * 2 + 4.0f;



				mSize.z = 1;
				mSize.y += nbKeyHints * keyHintLineHeight;
				mSize.x += 25;
				mSize.x = Mathf.Max(mSize.x,150);


				// For any id but "ActionTooltip" the labels are centred at half the width, with
				// the body text 4 units below the title.
				if(tooltipId != "ActionTooltip")
				{
					if(titleText != null)
					{
						titleText.transform.localPosition = new Vector3(Mathf.Floor(mSize.x / 2.0f), titleText.transform.localPosition.y, titleText.transform.localPosition.z);
						text.transform.localPosition = new Vector3(Mathf.Floor(mSize.x / 2.0f), titleText.transform.localPosition.y - titleText.localSize.y - 4.0f, text.transform.localPosition.z);
					}
					else
					{
						text.transform.localPosition = new Vector3(Mathf.Floor(mSize.x / 2.0f), text.transform.localPosition.y, text.transform.localPosition.z);
					}
				}

				background.width = (int)mSize.x;
				background.height = (int)mSize.y;
			}

			if (uiCamera == null)
				uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);

			if (!fixedPosition && uiCamera != null)
			{
				// Get the mouse position
				mPos = new Vector3(Mathf.Floor(Input.mousePosition.x), Mathf.Floor(Input.mousePosition.y-20.0f), 0.0f);

				// Mouse pixels become viewport fractions clamped to 0..1, the space
				// ViewportToWorldPoint expects.
				mPos.x = Mathf.Clamp01(mPos.x / Screen.width);
				mPos.y = Mathf.Clamp01(mPos.y / Screen.height);

				// ps is the tooltip's size as a viewport fraction, so the clamps below keep its
				// right edge and its height inside the screen.
				float pixels = uiCamera.orthographicSize / (mTrans.parent.lossyScale.y);
				float xs = Screen.height * 0.5f / pixels;
				Vector2 ps = new Vector2(xs * mSize.x / Screen.width, xs * mSize.y / Screen.height);


				mPos.x = Mathf.Min(mPos.x, 1.0f -ps.x);
				mPos.y = Mathf.Max(mPos.y, ps.y);
				mTrans.position = uiCamera.ViewportToWorldPoint(mPos);

				// Rounding to whole units keeps the UI crisp; z -5 sets the depth, and the result
				// becomes the rest position for Update.
				mPos = mTrans.localPosition;
				mPos.x = Mathf.Round(mPos.x);
				mPos.y = Mathf.Round(mPos.y);
				mPos.z = -5;
				mTrans.localPosition = mPos;
			}
		}
		else
		{
			mTarget = 0f;

			foreach(UIWidget curKeyHintWidget in mKeyHintWidgets)
			{
				GameObject.Destroy(curKeyHintWidget.gameObject);
			}
			mKeyHintWidgets.Clear();
		}
	}

	private static Tooltip GetTooltipInstance(string tooltipId)
	{
		// Matches by substring, so an instance named "Item" serves the id "ItemTooltip".
		Tooltip curTooltip = mInstances.FirstOrDefault(item => tooltipId.Contains(item.gameObject.name));
		if(curTooltip == null)
		{
			curTooltip = mDefaultTooltip;
		}
		return curTooltip;
	}

	public static void ShowItemText(string tooltipTitle, string tooltipText, KeyHint[] keyHints = null)
	{
		string id = "ItemTooltip";

		// While the context menu is open, non-empty requests are ignored without clearing; empty
		// requests still hide tooltips.
		if (tooltipTitle != "" &&
		    ApplicationController.Instance.GameUI.ContextMenuPanel.gameObject.activeInHierarchy)
			return;

		ClearTooltip();
		if (tooltipTitle != null && tooltipTitle != "")
		{
			Tooltip curTooltip = GetTooltipInstance(id);
			if (curTooltip != null)
			{
				curTooltip.SetText(tooltipTitle, tooltipText, id, keyHints);
			}
		}

		// Recorded even when the title was empty and nothing was shown.
		curId = id;
	}

	public static void ShowText(string tooltipText, string tooltipId="", KeyHint[] keyHints = null)
	{
		if (tooltipText != "" &&
		    ApplicationController.Instance.GameUI.ContextMenuPanel.gameObject.activeInHierarchy)
			return;

		ClearTooltip();
		if (tooltipText != null && tooltipText != "")
		{
			Tooltip curTooltip = GetTooltipInstance(tooltipId);
			if (curTooltip != null)
			{
				curTooltip.SetText(tooltipText, tooltipId, keyHints);
			}
		}
		curId = tooltipId;
	}

	public static void ClearTooltip()
	{
		if (mDefaultTooltip != null)
		{
			mDefaultTooltip.SetText(null, tooltipId: "");
		}

		foreach (Tooltip curTooltip in mInstances)
		{
			curTooltip.SetText(null, tooltipId: "");
		}
	}

	/// <summary>
	/// Id of the last show request, exposed read-only through CurId.
	/// </summary>
	private static string curId;

	public static string CurId
	{
		get { return curId; }
	}

	/// <summary>
	/// The factories set IsMouseButton to mark which of MouseButton or Key is meaningful.
	/// </summary>
	public class KeyHint
	{
		public int MouseButton;
		public KeyCode Key;
		public bool IsMouseButton;
		public string Hint;

		public static KeyHint MouseHint(int _mouseButton, string _hint)
		{
			return new KeyHint()
			{
				MouseButton = _mouseButton,
				IsMouseButton = true,
				Hint = _hint
			};
		}

		public static KeyHint KeyCodeHint(KeyCode _key, string _hint)
		{
			return new KeyHint()
			{
				Key = _key,
				IsMouseButton = false,
				Hint = _hint
			};
		}
	}
}
