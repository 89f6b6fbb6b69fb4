/*
 * Shows a popup menu with one button per option string and reports the chosen option through a
 * callback. Initialize can place the menu beside the mouse, creates and stacks a row for each
 * option, and sizes the colliders and background to the widest label. Each row's UIButtonMessage
 * components target this object, so clicks arrive at OnClick, which plays a sound, passes the
 * row's name (the option text) to the callback and hides the menu. Update hides the menu on any
 * mouse button release, or, for menus shown at the mouse, when the pointer leaves the area.
 */
using UnityEngine;
using System;

public class ContextMenuPanel : MonoBehaviour
{
    [HideInInspector]
    public DynamicObject TargetObject;

	public GameObject ContextMenuItemPrefab;

    public float CloseMouseDistance = 15f;
    private FMODUISound uiSound;

    private Action<string> callback;
    /// <summary>
    /// When set, Hide destroys the option rows, so later Initialize calls do not stack rows on top
    /// of old ones.
    /// </summary>
    private bool clearOnHide;

    private UISprite bgSprite;

    private bool showAtMouse = false;

    private void Start()
    {

    }

	private void Update()
	{
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || (showAtMouse && !MouseIsInside()))
        {
            Hide();
		}
	}

	public void Initialize(string[] _options, Action<string> _callback, bool _clearOnHide, bool _showAtMouse)
	{
        // Use mouse position
        if(_showAtMouse)
        {
            showAtMouse = true;

            float gameScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;

            // Places the menu 10 px right of and 10 px below the mouse. The y value is measured
            // from the top of the screen and negated, and both values are scaled by UIScale.
            transform.localPosition = new Vector3((Input.mousePosition.x + 10) * gameScale, (-(Screen.height - Input.mousePosition.y) - 10)*gameScale,0);

            Tooltip.ShowText("", "", null);
        }

        if (TryGetComponent(out UIPanel panel))
        {
            // A high panel depth draws the menu above other UI panels.
            panel.depth = 4000;
        }

        uiSound = gameObject.GetComponent<FMODUISound>();

		gameObject.SetActive(true);

        callback = _callback;
        clearOnHide = _clearOnHide;

		bgSprite = transform.Find("Background").GetComponent<UISprite>();

        // Rows start 3 units down and are 18 apart; the menu is never narrower than 80, even when
        // every label is shorter.
        float curY = -3;
        float maxTextSize = 80;

		foreach (string s in _options)
		{
			GameObject go = NGUITools.AddChild(this.gameObject, ContextMenuItemPrefab);
			go.name = s;
            go.transform.localPosition = new Vector3(0, curY);

			UIButtonMessage[] buttonMessages = go.GetComponents<UIButtonMessage>();
			foreach (UIButtonMessage buttonMessage in buttonMessages)
			{
				buttonMessage.target = gameObject;
			}

			UILabel label = go.transform.Find("Label").GetComponent<UILabel>();
			label.depth = bgSprite.depth + 1;
			label.text = s;

            if (label.localSize.x > maxTextSize)
            {
                maxTextSize = label.localSize.x;
            }

            curY -= 18;
		}

        // Resize sprite
        foreach(Transform child in transform)
        {
            BoxCollider buttonCollider = child.GetComponent<BoxCollider>();
            if (buttonCollider != null)
            {
                // Every child collider, including those left from earlier calls when rows are not
                // cleared, is widened to the widest label plus 14 and re-centered.
                buttonCollider.size = new Vector3(maxTextSize+14, buttonCollider.size.y, buttonCollider.size.z);

                buttonCollider.center = new Vector3(maxTextSize / 2 + 8, buttonCollider.center.y, buttonCollider.center.z);
            }
        }

        bgSprite.width = (int)(maxTextSize + 20);
        // Example: three options leave curY at -57, so the background is 63 tall.
        bgSprite.height = (int)(-curY + 6);
	}

    public void Hide()
    {
        gameObject.SetActive(false);

        if (clearOnHide)
        {
            // Only children with a UIButtonMessage are destroyed, so the Background child
            // survives.
            foreach (Transform child in transform)
            {
                if (child.gameObject.GetComponent<UIButtonMessage>() != null)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }
    }

    public void OnClick(GameObject _item)
    {
        if (uiSound != null)
        {
            uiSound.OnMouseClick();
        }
        else
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
        }

        // Send back callback with data
        callback(_item.name);

        Hide();
    }

    public void OnMouseEnter(GameObject _item)
    {
        if (uiSound != null)
        {
            uiSound.OnMouseHover();
        }
        else
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver();
        }
    }

	public bool MouseIsInside()
	{
		if (!gameObject.activeSelf)
		{
			return false;
		}

        float gameScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
		// Converts the menu's UI position back into screen pixels relative to its top-left corner.
		// The CloseMouseDistance margin lets the pointer stray slightly outside the background
		// before the menu closes.
		float mouseX = Input.mousePosition.x - transform.localPosition.x/gameScale;
        float mouseY = -(Input.mousePosition.y- ((transform.localPosition.y / gameScale) + Screen.height));

		return (mouseX >= -CloseMouseDistance
			&& mouseX <= (bgSprite.width + CloseMouseDistance)/gameScale
			&& mouseY >= -CloseMouseDistance
			&& mouseY <= (CloseMouseDistance + bgSprite.height)/gameScale);
	}
}
