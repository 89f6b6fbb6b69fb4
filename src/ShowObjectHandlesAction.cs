/*
 * Defines client-only player actions for input bindings: showing object handles, cancelling,
 * moving, toggling autorun and rotating the camera. Each one reports a fixed display name, a blue
 * tooltip title with CheckShortcut appended, and an InputId key, and each always reports itself
 * valid and usable. Held-key work happens in KeyDown or HoldKey, while Execute does the closing
 * step, such as clearing flags or releasing a direction. Every Equals override compares type only,
 * so any two instances of the same class are equal whatever their flags or direction.
 */
using UnityEngine;
using System;

public class ShowObjectHandlesAction : PlayerAction
{
    /// <summary>
    /// Bits of ObjectHandleManager.CurHandles that this action switches; their names also appear in
    /// the display text.
    /// </summary>
    public ObjectHandleManager.HandleFlags HandleFlags;

    public ShowObjectHandlesAction(ObjectHandleManager.HandleFlags _handleFlags)
    {
        HandleFlags = _handleFlags;
    }

    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName 
    { 
        get
        {
            return "Show Object Handles For " + HandleFlags.ToString();
        }
        // Assignments are ignored; the name always comes from the flags.
        set 
        { } 
    }

    public override string TooltipString 
    { 
        get
        {
            return "[0099FF]Show Object Handles For " + HandleFlags.ToString() + CheckShortcut() + "[-]\nCreates handles on screen to make it easier to select objects.";
        }
    }

    public override string IconSprite
    { 
        get
        {
            return "";
        }
        set
        { }
    }

    public override string InputId
    {
        get
        {
            // Every instance shares this input id, whatever its flags.
            return "ShowObjectHandlesActionObjects";
        }
    }

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override bool Equals(object obj)
    {
        // Equality is by type alone, so actions built with different flags compare equal.
        return obj is ShowObjectHandlesAction;
    }

    public override void KeyDown()
    {
        // Nothing happens when no handle manager instance exists.
        if (ObjectHandleManager.Instance != null)
        {
            // OR adds this action's bits and keeps any others, and Execute removes only these bits
            // with AND NOT. For example, if CurHandles holds bit A and this action holds bit B,
            // KeyDown leaves A|B and Execute leaves A.
            ObjectHandleManager.Instance.CurHandles |= HandleFlags;
        }
    }

    public override void Execute()
    {
        if (ObjectHandleManager.Instance != null)
        {
            ObjectHandleManager.Instance.CurHandles &= ~HandleFlags;
        }
    }
    #endregion
}


public class CancelAction : PlayerAction
{
    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Cancel Current Action/Clear Target";
        }
        set
        { }
    }

    public override string TooltipString
    {
        get
        {
            return "[0099FF]Cancel Current Action/Clear Target" + CheckShortcut() + "[-]\nCancels interaction menus, target requests or clears your current target.";
        }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set
        { }
    }

    public override string InputId
    {
        get
        {
            return "CancelAction";
        }
    }

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override bool Equals(object obj)
    {
        return obj is CancelAction;
    }

    /// <summary>
    /// The settings button is looked up in the scene on first need and reused afterward.
    /// </summary>
    private SettingsButton sb;
    public override void Execute()
    {
        // While the key remap dialog is open, this key does nothing here.
        if (SettingsPanel.Instance != null && SettingsPanel.Instance.RemapDialog.activeInHierarchy)
        {
                return;
        }

        // A spell being cast is cancelled on the server and locally, and any pending target
        // request goes with it. Nothing further happens on that press.
        if(InputController.Instance.IsCastingSpell)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("cancelspellcast", 0);
            InputController.Instance.StopCasting();
            GameObjectSingleton<ApplicationController>.Instance.InputController.CancelTargetRequest();
            return;
        }

        // Next in priority, a pending target request is cancelled on its own.
        if (GameObjectSingleton<ApplicationController>.Instance.InputController.CurTargetRequestType != InputController.TargetRequestType.None)
        {
            GameObjectSingleton<ApplicationController>.Instance.InputController.CancelTargetRequest();
            return;
        }
        else if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
        {
            // With a player present, one press clears the current target and leaves combat mode,
            // whichever of them apply, and then stops.
            if (GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget != null || GameObjectSingleton<ApplicationController>.Instance.Player.IsInCombatMode())
            {
                if (GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget != null)
                {
                    GameObjectSingleton<ApplicationController>.Instance.InputController.SetCurrentTarget(null);
                }

                if (GameObjectSingleton<ApplicationController>.Instance.Player.IsInCombatMode())
                {
                    // Leaving combat mode reuses the toggle action rather than changing the mode
                    // directly.
                    new ToggleCombatModeAction().Execute();
                }
                return;
            }
        }

        // The press falls through to the settings button only when there is no current target. If
        // no such button exists in the scene, nothing happens.
        if(GameObjectSingleton<ApplicationController>.Instance.InputController.CurrentTarget == null)
        {
            //Closes settings panel
            if(sb == null)
            {
                sb = GameObject.FindObjectOfType<SettingsButton>();
            }
            
            if(sb)
            {
                sb.OnClick();
            }
        }
    }
    #endregion
}

public class PlayerMovementAction : PlayerAction
{
    /// <summary>
    /// Direction bits passed to the WASD controller; their names also form the input id.
    /// </summary>
    public InputController.WASDController.MoveFlags MoveFlags;

    public PlayerMovementAction(InputController.WASDController.MoveFlags _moveFlags)
    {
        MoveFlags = _moveFlags;
    }

    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Move Player " + MoveFlags.ToString();
        }
        set
        { }
    }

    public override string TooltipString
    {
        get
        {
            return "[0099FF]Move Player " + MoveFlags.ToString() + CheckShortcut() + "[-]";
        }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set
        { }
    }

    public override string InputId
    {
        get
        {
            // Each direction gets its own input id from its flag names.
            return MoveFlags.ToString();
        }
    }

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override bool Equals(object obj)
    {
        return obj is PlayerMovementAction;
    }

    public override void HoldKey()
    {
        // Called while the key is held to keep applying this direction; Execute then reports the
        // release.
        GameObjectSingleton<ApplicationController>.Instance.InputController.WASDControl.ApplyDirection(MoveFlags);
    }

    public override void Execute()
    {
        GameObjectSingleton<ApplicationController>.Instance.InputController.WASDControl.DirectionReleased();
    }
    #endregion
}

/// <summary>
/// Toggle autorun action
/// </summary>
public class ToggleAutorunAction : PlayerAction
{
    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Toggle Autorun";
        }
        set
        { }
    }

    public override string TooltipString
    {
        get
        {
            return "[0099FF]Toggle Autorun" + CheckShortcut() + "[-]\nWhen Autorun is active you automatically run in the direction your character is facing.";
        }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set
        { }
    }

    public override string InputId
    {
        get
        {
            return "ToggleAutorunAction";
        }
    }

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override bool Equals(object obj)
    {
        return obj is ToggleAutorunAction;
    }

    /// <summary>
    /// Static, so every instance and binding shares one on/off state.
    /// </summary>
    public static bool IsActive = false;
    public override void Execute()
    {
        IsActive = !IsActive;
        // The new state is announced in chat as Enabled or Disabled.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage("Autorun: " + (IsActive ? "Enabled" : "Disabled"));
    }
    #endregion
}


public class CameraRotationAction : PlayerAction
{
    public enum RotDirection
    {
        Clockwise,
        Counterclockwise,
    };
    public RotDirection ActionRotDirection = RotDirection.Clockwise;

    /// <summary>
    /// Taken from the input controller on the first HoldKey and reused. While no rotator exists it
    /// stays null and is fetched again on later calls.
    /// </summary>
    private CameraRotation _rotComponent;

    public CameraRotationAction(RotDirection _rotDirection)
    {
        ActionRotDirection = _rotDirection;
    }

    #region PlayerAction Interface
    /* --------------------------------------- *
     * PlayerAction Interface
     * --------------------------------------- */
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Rotate Camera " + ActionRotDirection.ToString();
        }
        set
        { }
    }

    public override string TooltipString
    {
        get
        {
            return "[0099FF]Rotate Camera " + ActionRotDirection.ToString() + CheckShortcut() + "[-]";
        }
    }

    public override string IconSprite
    {
        get
        {
            return "";
        }
        set
        { }
    }

    public override string InputId
    {
        get
        {
            // The two directions have separate input ids so each can be bound to its own key.
            return (ActionRotDirection == RotDirection.Clockwise) ? "CameraRotationActionCW" : "CameraRotationActionCCW";
        }
    }

    public override bool CanUse
    {
        get
        {
            return true;
        }
    }

    public override bool Equals(object obj)
    {
        return obj is CameraRotationAction;
    }

    public override void HoldKey()
    {
        // Base speed of 50 per second, doubled to 100 while left shift is held.
        float rotationSpeed = 50f;
        if (Input.GetKey(KeyCode.LeftShift))
        {
            rotationSpeed *= 2;
        }

        float rotationSign = 1f;
        if (ActionRotDirection == RotDirection.Clockwise)
        {
            // Clockwise turns use a negative input.
            rotationSign = -1f;
        }

        if (_rotComponent == null)
        {
            _rotComponent = InputController.Instance.CameraRotator;
        }
        if (_rotComponent != null)
        {
            // Frame time is capped at 2 seconds. For example, with shift held, a clockwise turn
            // and a 0.02 second frame, the input is -1 × 0.02 × 100 = -2.
            _rotComponent.AddInput(rotationSign * (Math.Min(2, Time.deltaTime) * rotationSpeed));
        }
    }
    #endregion
}
