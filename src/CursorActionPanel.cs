/*
 * Shows a panel that follows the cursor while a player action is dragged. Initialize picks a
 * frame, places the panel under the mouse and starts dragging. Update sends a dropAction command
 * once the left button is released, then closes the panel.
 */
using UnityEngine;

public class CursorActionPanel : FloatingPanel
{
  public static CursorActionPanel Instance;
  public UserActionElement UserAction;
  public string SourceId;
  public ulong TargetId;

  public void Initialize(PlayerAction _userAction, ulong _targetId, string _sourceId, string _frameType)
  {
    CursorActionPanel.Instance = this;

    Transform frame = transform.Find(_frameType);

    if(frame != null)
    {
      // Only the child named _frameType stays active; without such a child, the earlier UserAction
      // is reused.
      foreach(Transform child in transform)
        child.gameObject.SetActive(frame == child);

      UserAction = frame.GetComponent<UserActionElement>();
    }

    UserAction.AssignedAction = _userAction;
    TargetId = _targetId;
    SourceId = _sourceId;

    var uiScale = ApplicationController.Instance.GameUI.UIScale;
    // Flips y to a top-left origin and scales it; height 1080, mouse y 1000 and scale 1 give y
    // -80.
    transform.localPosition = new Vector3(Input.mousePosition.x*uiScale, -(Screen.height - Input.mousePosition.y)*uiScale, -0.5f);
    isActive = true;

    StartDragging();
    CursorActionPanel.Instance.GetComponent<UIPanel>().depth = 2000;
  }

  void Update()
  {
    if(!Input.GetMouseButton(0))
    {
      ServerUserAction action = (ServerUserAction)UserAction.AssignedAction;

      if(action != null)
      {
        string hotbarString = "";

        // The slot is zero-based, so slot 2 is sent as 3; a negative slot adds nothing.
        if(UserActionElement.ActiveHotbarSlot >= 0)
          hotbarString = " " + (UserActionElement.ActiveHotbarSlot + 1);

        ApplicationController.Instance.ClientModule.SendScriptCommand("dropAction " + SourceId + " " + action.ActionType + " " + action.ServerId + hotbarString, TargetId);
      }

      CloseWindow();
    }
  }

  public override bool IsMouseOverPanel(Vector3 _mousePosition)
  {
    return false;
  }

  public override void CloseWindow()
  {
    CursorActionPanel.Instance = null;

    FloatingPanelManager.Instance.RemovePanel(this);
    Destroy(this.gameObject);
  }
}
