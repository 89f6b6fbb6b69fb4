/*
 * Floating handle that shows an object's display name. It sizes its background to the label,
 * exposes its centred rectangle for the manager's overlap checks, and relays pointer events to its
 * DynamicObject. A left press held longer than holdDelay sends a pick-up request, and a right
 * click sends an alt click.
 */
using UnityEngine;

public class ObjectHandlePanel : MonoBehaviour 
{
    public float LabelPadding = 80f;
    public float MinPanelWidth = 200f;
    public DynamicObject ParentObj;

    private Vector2 panelDimensions;
    private bool isMouseOver = false;

    private UILabel handleLabel;
    private string oldText;

    private float holdDelay = 0.2f;
    private float clickTime;
    private Vector3 clickLoc;
    private bool isMouseDown;


    public bool IsMouseOver
    {
        get
        { return isMouseOver; }
    }

    public Rect Extents
    {
        // Rectangle centred on localPosition; it stays zero-sized until Initialize sets
        // panelDimensions.
        get { return new Rect(transform.localPosition.x - (panelDimensions.x / 2), transform.localPosition.y - (panelDimensions.y / 2), panelDimensions.x, panelDimensions.y); }
    }

    public void Initialize(DynamicObject parentObj)
    {
        if (parentObj != null)
        {
            ParentObj = parentObj;
        
            // The background sprite comes from a child named Button when present, else from
            // anywhere under this panel.
            Transform panel = transform.Find("Button");

            if (panel == null)
            {
                panel = transform;
            }

            UISprite backgroundSprite = panel.GetComponentInChildren<UISprite>();

            handleLabel = gameObject.transform.GetComponentInChildren<UILabel>();
            handleLabel.text = ParentObj.DisplayName;

            // Width is the label width plus padding, but never below MinPanelWidth: a 150-wide
            // label gives 230, and a 100-wide label gives 200.
            float width = Mathf.Max(MinPanelWidth, handleLabel.width + LabelPadding);
            panelDimensions = new Vector2(width, backgroundSprite.height);
            backgroundSprite.width = (int)width;

            this.gameObject.name = "ObjectHandle" + ParentObj.ObjectId; 
        }
    }

    public void Update()
    {
        // Under the WASD scheme, a right-button release over the handle acts as an alt click.
        if(isMouseOver && InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD && Input.GetMouseButtonUp(1))
        {
            ParentObj.HandleMouseAltClick();
        }

        if (isMouseDown)
        {
            if (Input.GetMouseButton(0))
            {
                // Holding the left button past holdDelay (0.2 s) sends one pick-up request;
                // releasing earlier just clears the press.
                if (Time.time > clickTime + holdDelay)
                {
                    ApplicationController.Instance.ClientModule.SendRequestPickUp(ParentObj.ObjectId);
                    isMouseDown = false;
                }
            }
            else
            {
                isMouseDown = false;
            }
        }
    }

    public void OnDestroy()
    {
        // A handle destroyed while hovered still sends the exit, so the object is not left in its
        // hover state.
        if (isMouseOver && ParentObj != null)
        {
            ParentObj.HandleMouseExit();
        }
    }

    public void OnMouseDown()
    {
        isMouseDown = true;
        clickTime = Time.time;
        clickLoc = Input.mousePosition;
    }

    public void OnMouseUp()
    {
        if (ParentObj != null)
        {
            ParentObj.HandleMouseUp();
        }
    }

    public void OnMouseEnter()
    {
        // The text is saved so OnMouseExit can restore it after NGUI markup is stripped for the
        // hover.
        oldText = handleLabel.text;

        handleLabel.text = NGUITools.StripSymbols(oldText);
        
        if (ParentObj != null)
        {
            ParentObj.HandleMouseEnter();
        }

        isMouseOver = true;
    }

    public void OnMouseExit()
    {
        handleLabel.text = oldText;
        
        if (ParentObj != null)
        {
            ParentObj.HandleMouseExit();
        }

        isMouseOver = false;
    }

    public void OnClick()
    {
		// NGUI reports the right mouse button as touch ID -2.
		if(UICamera.currentTouchID == -2)
			ParentObj.HandleMouseAltClick();
    }
}
