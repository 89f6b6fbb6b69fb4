/*
 * A window frame with two side panels that slide out through position tweens. Initialize routes
 * the handle and close button messages to the parent window and restores which sides were
 * expanded. PostInit hides any side whose subwindow holder has no widgets, and OnClose saves the
 * expansion state under the window id. Hit testing covers the main frame plus both side frames.
 * The expand button handlers play the tweens and nudge a collapsed side outward while it is
 * hovered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DynamicWindowCharacterWindowFrame : DynamicWindowDefaultWindowFrame
{
    /// <summary>
    /// This dictionary is static, so the saved state outlives a single frame and is shared by every
    /// window of this type. Entries are only overwritten, never removed.
    /// </summary>
    private static Dictionary<string, WindowState> savedWindowStates = new Dictionary<string, WindowState>();
    private struct WindowState
    {
        public bool LeftExpanded;
        public bool RightExpanded;
    }

    public GameObject LeftFrame;
    public GameObject RightFrame;

    private UIPanel windowPanel;
    private UIWidget leftFrameWidget;
    private UIWidget rightFrameWidget;

    /// <summary>
    /// Resting x positions of the collapsed side frames. Mouse-out restores them after the hover
    /// nudge.
    /// </summary>
    private float leftStartX = -34;
    private float rightStartX = 34;

    void Start()
    {
    }

    public override void Initialize(string _title, float _width, float _height, DynamicWindow _parent)
    {
        parent = _parent;
        windowPanel = _parent.GetComponent<UIPanel>();
        frameWidget = Frame.GetComponent<UIWidget>();
        leftFrameWidget = LeftFrame.transform.Find("LeftFrameSprite").GetComponent<UIWidget>();
        rightFrameWidget = RightFrame.transform.Find("RightFrameSprite").GetComponent<UIWidget>();

        // Messages from any child named Handle go to the parent window rather than to this frame.
        foreach (UIButtonMessage buttonMessage in GetComponentsInChildren<UIButtonMessage>())
        {
            if (buttonMessage.gameObject.name == "Handle")
            {
                buttonMessage.target = _parent.gameObject;
            }
        }

        Transform closeButton = transform.Find("CloseButton");
        if (closeButton != null)
        {
            closeButton.GetComponentInChildren<UIButtonMessage>().target = _parent.gameObject;
        }


        WindowState savedState;
        // A window id seen before calls End() only on the sides saved as expanded. A first-time
        // window calls it on both sides.
        if (savedWindowStates.TryGetValue(_parent.WindowId, out savedState))
        {
            if (savedState.LeftExpanded)
            {
                LeftFrame.GetComponent<TweenPosition>().End();
            }

            if (savedState.RightExpanded)
            {
                RightFrame.GetComponent<TweenPosition>().End();
            }
        }
        else
        {
			LeftFrame.GetComponent<TweenPosition>().End();
			RightFrame.GetComponent<TweenPosition>().End();
        }
    }

    public override void PostInit()
    {
        // A side counts as opened if its SubwindowParent holds any active UIWidget in its
        // hierarchy. Sides without content are deactivated.
        bool leftOpened = LeftFrame.transform.Find("SubwindowParent").GetComponentsInChildren<UIWidget>().Any();
        bool rightOpened = RightFrame.transform.Find("SubwindowParent").GetComponentsInChildren<UIWidget>().Any();

        if (!leftOpened)
        {
            LeftFrame.SetActive(false);
        }

        if (!rightOpened)
        {
            RightFrame.SetActive(false);
        }
    }

    public override void OnClose()
    {
        // Only a side that is fully expanded (tweenFactor exactly 1) is saved as expanded, so a
        // side closed mid-animation, say at 0.6, is stored as collapsed. Windows without an id are
        // not remembered.
        if (parent.WindowId != null)
        {
            savedWindowStates[parent.WindowId] = new WindowState
            {
                LeftExpanded = LeftFrame.GetComponent<TweenPosition>().tweenFactor == 1,
                RightExpanded = RightFrame.GetComponent<TweenPosition>().tweenFactor == 1
            };
        }
    }

    public override bool IsMouseOverPanel(Vector3 _posInWindow)
    {
        // For the main frame, x is centered on the frame's local x, and y runs downward from the
        // frame top, so it is compared with the negated local y. For example, a 300-wide frame at
        // x 0 is hit for x from -150 up to, but not including, 150.
        if (frameWidget != null &&
                _posInWindow.x >= frameWidget.transform.localPosition.x - frameWidget.width/2 &&
                _posInWindow.x < frameWidget.transform.localPosition.x + frameWidget.width/2 &&
                _posInWindow.y >= -frameWidget.transform.localPosition.y &&
                _posInWindow.y < -frameWidget.transform.localPosition.y + frameWidget.height)
            return true;

        // The side frames are tested at their current local positions, including any tween offset,
        // so an expanded side widens the hit area.
        if (leftFrameWidget != null &&
                _posInWindow.x >= LeftFrame.transform.localPosition.x - frameWidget.width/2 &&
                _posInWindow.x < LeftFrame.transform.localPosition.x + leftFrameWidget.width/2 &&
                _posInWindow.y >= -LeftFrame.transform.localPosition.y &&
                _posInWindow.y < -LeftFrame.transform.localPosition.y + leftFrameWidget.height)
            return true;

        if (rightFrameWidget != null &&
                _posInWindow.x >= RightFrame.transform.localPosition.x - frameWidget.width/2 &&
                _posInWindow.x < RightFrame.transform.localPosition.x + rightFrameWidget.width/2 &&
                _posInWindow.y >= -RightFrame.transform.localPosition.y &&
                _posInWindow.y < -RightFrame.transform.localPosition.y + rightFrameWidget.height)
            return true;

        return false;
    }

    public void OnExpandButtonClicked(GameObject _go)
    {
        // The expand button must be a direct child of its side frame; any other parent falls
        // through to the right side.
        TweenPosition tWidget = null;
        if (_go.transform.parent == LeftFrame.transform)
        {
            tWidget = LeftFrame.GetComponent<TweenPosition>();
        }
        else
        {
            tWidget = RightFrame.GetComponent<TweenPosition>();
        }
        
        // Only a fully collapsed side (factor 0) plays forward with the click sound. Any other
        // factor, including mid-animation, plays in reverse with the close sound.
        if (tWidget.tweenFactor == 0)
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick(null);
            tWidget.PlayForward();
        }
        else
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnCloseWindow(null);
            tWidget.PlayReverse();
        }
    }

    public void OnExpandButtonMouseOver(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver(null);

        // While it is collapsed, hovering moves the left frame 3 units left and the right frame 3
        // units right, for example from -34 to -37.
        Transform frame = _go.transform.parent;
        TweenPosition tWidget = null;
        bool left = frame == LeftFrame.transform;
        if (left)
        {
            tWidget = LeftFrame.GetComponent<TweenPosition>();
        }
        else
        {
            tWidget = RightFrame.GetComponent<TweenPosition>();
        }

        // Don't switch things around if the frame is open
        if (tWidget.tweenFactor != 0)
        {
            return;
        }

        float dir = left ? -3 : 3;

        frame.localPosition = new Vector3(frame.localPosition.x + dir, frame.localPosition.y, 0);
    }

    public void OnExpandButtonMouseOut(GameObject _go)
    {
        Transform frame = _go.transform.parent;
        TweenPosition tWidget = null;
        bool left = frame == LeftFrame.transform;
        if (left)
        {
            tWidget = LeftFrame.GetComponent<TweenPosition>();
        }
        else
        {
            tWidget = RightFrame.GetComponent<TweenPosition>();
        }

        // Don't switch things around if their frame is open
        if (tWidget.tweenFactor != 0)
        {
            return;
        }

        // The frame snaps back to the stored rest x instead of subtracting the nudge, so repeated
        // hover events do not leave it drifted.
        frame.localPosition = new Vector3(left ? leftStartX : rightStartX, frame.localPosition.y, 0);
    }
}
