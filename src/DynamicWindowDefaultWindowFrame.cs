/*
 * Sizes a DynamicWindow's frame, title, close button and drag handle to a requested window size,
 * and answers whether a point lies over the window. Initialize must run before IsMouseOverPanel,
 * because it stores the parent and the frame and handle widgets that the hit test reads. PostInit
 * and OnClose are empty hooks for subclasses to override.
 */
using UnityEngine;
using System;

public class DynamicWindowDefaultWindowFrame : MonoBehaviour {
  public int TitleBarHeight = 35;
  public int FrameMargin = 10;
  public float CloseButtonOffset = -3;
  /// <summary>
  /// Added to the requested height before clamping, so a request 300 high gives a frame 275 high.
  /// </summary>
  public double FrameOffset = -25;
  public bool CenterTitle = true;
  public bool ResizeHandle = true;
  /// <summary>
  /// Lower bounds for the frame size; the upper bound is fixed at 1000 in Initialize.
  /// </summary>
  public int WindowWidthMin = 200;
  public int WindowHeightMin = 80;

  public UILabel TitleLabel;
  public Transform Frame;
  public UISprite FrameSprite;
  public Transform TitleFrame;
  public Transform Handle;
  /// <summary>
  /// Chooses the handle width rule in Initialize; FullWindowHandle takes precedence over both this
  /// and ResizeHandle.
  /// </summary>
  public bool LargeFrame;
  public bool FullWindowHandle;

  protected UIWidget frameWidget;
  private UIWidget handleWidget;
  protected DynamicWindow parent;

  void Start() {

  }

  public virtual void Initialize(string _title, float _width, float _height, DynamicWindow _parent) {
    parent = _parent;

    // A width of 150 becomes 200, and a width of 1200 becomes 1000.
    _width = Math.Max(WindowWidthMin, Math.Min(1000, _width));
    _height = Math.Max(WindowHeightMin, Math.Min(1000, _height + (float)FrameOffset));

    frameWidget = Frame.GetComponent<UIWidget>();
    if(frameWidget != null) {
      frameWidget.width = (int)_width;
      frameWidget.height = (int)_height;
    }
    if(FrameSprite != null) {
      FrameSprite.width = (int)_width;
      FrameSprite.height = (int)_height;
    }

    Transform closeButton = transform.Find("CloseButton");
    if(closeButton != null) {
      // Placed at the frame width plus the offset, so the button follows the right edge as the
      // width changes.
      closeButton.localPosition = new Vector3(_width + CloseButtonOffset, closeButton.localPosition.y, closeButton.localPosition.z);
      closeButton.GetComponentInChildren<UIButtonMessage>().target = _parent.gameObject;
    }

    if(TitleLabel != null) {
      TitleLabel.text = _title;
      TitleLabel.width = (int)_width;
      if(CenterTitle) {
        TitleLabel.transform.localPosition = new Vector3(_width/2, TitleLabel.transform.localPosition.y, TitleLabel.transform.localPosition.z);
      }
    }

    if(Handle != null) {
      Handle.localPosition = new Vector3(_width/2, Handle.localPosition.y);
      handleWidget = Handle.GetComponent<UIWidget>();

      if(FullWindowHandle) {
        handleWidget.width = (int)_width;
        handleWidget.height = (int)_height;
      } else if(ResizeHandle) {
        // A normal frame 500 wide gives max(260, 156) = 260, one 300 wide gives 156, and a large
        // frame gives its width minus 15; the result is then raised to at least the title's width
        // plus 30.
        int resizedHandleWidth = (int)(LargeFrame ? _width - 15 : Mathf.Max(_width - 240, 156));
        float minHandleWidth = 30;
        float titleHandleWidth = (TitleLabel != null ? TitleLabel.localSize.x : 0) + minHandleWidth;
        if(resizedHandleWidth < titleHandleWidth) {
          resizedHandleWidth = (int)titleHandleWidth;
        }
        Handle.GetComponent<UIWidget>().width = resizedHandleWidth;

        if(TitleFrame != null) {
          UISprite titleFrameSprite = TitleFrame.GetComponent<UISprite>();
          titleFrameSprite.width = resizedHandleWidth;
          titleFrameSprite.height = handleWidget.height;
        }
      }

      // The parent window receives the handle's messages.
      Handle.GetComponent<UIButtonMessage>().target = _parent.gameObject;
    }

    // Centres the title frame horizontally over the window.
    if(TitleFrame != null) {
      UISprite titleFrameSprite = TitleFrame.GetComponent<UISprite>();

      TitleFrame.localPosition = new Vector3(_width/2, TitleFrame.localPosition.y, TitleFrame.localPosition.z);
    }
  }

  /// <summary>
  /// Hook for subclasses; empty here.
  /// </summary>
  public virtual void PostInit() { }

  //Window close
  public virtual void OnClose() { }

  //True if the mouse is over the menu
  public virtual bool IsMouseOverPanel(Vector3 _posInWindow) {
    //Check if over window
    if(frameWidget != null &&
      _posInWindow.x >= frameWidget.transform.localPosition.x && _posInWindow.x < frameWidget.transform.localPosition.x + frameWidget.width &&
      _posInWindow.y >= -frameWidget.transform.localPosition.y && _posInWindow.y < -frameWidget.transform.localPosition.y + frameWidget.height) {
      // The frame box extends right and down from its local position, so y is tested against the
      // negated local y.
      return true;
    }

    //Check if over title bar
    if(handleWidget != null &&
      _posInWindow.x >= handleWidget.transform.localPosition.x - handleWidget.width/2 && _posInWindow.x < handleWidget.transform.localPosition.x + handleWidget.width/2 &&
      _posInWindow.y >= -handleWidget.transform.localPosition.y && _posInWindow.y < -handleWidget.transform.localPosition.y + handleWidget.height) {

      // The handle is centred on its x, so its box spans half its width on each side.
      return true;
    }

    // As a last resort, walks up from the hovered object's parent to the nearest DynamicWindow,
    // and reports true only if that window owns this frame.
    if (UICamera.hoveredObject != null) {
      Transform currentTransform = UICamera.hoveredObject.transform.parent;
      DynamicWindow hoveredWindow = null;
      while (currentTransform != null && hoveredWindow == null)
      {
          hoveredWindow = currentTransform.GetComponent<DynamicWindow>();

          currentTransform = currentTransform.parent;
      }

      if(hoveredWindow != null && hoveredWindow == parent) {
        return true;
      }
    }

    return false;
  }
}
