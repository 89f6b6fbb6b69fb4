/*
 * Turns autotarget on or off by sending a script command and storing the choice in PlayerPrefs.
 * The state lives in a static field, so every instance and LoadSetting share it; LoadSetting
 * restores the stored value and applies it through SetActive.
 */
using Drasavel;
using UnityEngine;

public class ToggleAutoTargetAction : PlayerAction
{
    #region Properties
    public override bool IsValid { get { return true; } }
    public override string DisplayName { get { return "Toggle Autotarget"; } set { } }
    public override string TooltipString { get { return "[0099FF]Toggle Autotarget" + CheckShortcut() + "[-]\nThis option will cause all spells and targetted abilities to automatically fire on your current combat focus.\n\nThis will make the game play more like traditional MMOs, however you lose the ability to attack one thing and cast on something else without constantly switching targets."; } }
    public override string IconSprite { get { return ""; } set { } }
    public override bool CanUse { get { return ApplicationController.Instance != null && ApplicationController.Instance.Player != null; } }
    #endregion
    #region Methods

    /// <summary>
    /// Call this only once ApplicationController has a client module, because SetActive sends a
    /// command. With no stored key, the static default of false is applied and sent.
    /// </summary>
    public static void LoadSetting()
    {
        if (PlayerPrefs.HasKey("AutotargetEnabled"))
        {
            // The value is stored as 1 for on and 0 for off, and any other stored number reads as
            // off.
            IsActive = PlayerPrefs.GetInt("AutotargetEnabled") == 1;
        }
        new ToggleAutoTargetAction().SetActive(IsActive);
    }
    public override bool Equals(object obj)
    {
        return obj is ToggleAutoTargetAction;
    }

    public override void Execute()
    {
      if(CanUse)
      {
          // Flips the shared static state, so every instance sees the change.
          SetActive(!IsActive);
      }

    }
    /// <summary>
    /// Sets the shared flag, sends autotarget on or off, and writes 1 or 0 under the
    /// AutotargetEnabled key. In both branches, an existing current target is marked as targeted.
    /// </summary>
    public void SetActive(bool _isActive)
    {
        IsActive = _isActive;
        if (IsActive)
        {
            ApplicationController.Instance.ClientModule.SendScriptCommand("autotarget on");
            PlayerPrefs.SetInt("AutotargetEnabled", 1);

            if ((InputController.Instance == null ? null : InputController.Instance.CurrentTarget) != null)
            {
                InputController.Instance.CurrentTarget.SetTargetted(true);
            }
        }
        else
        {
            ApplicationController.Instance.ClientModule.SendScriptCommand("autotarget off");
            PlayerPrefs.SetInt("AutotargetEnabled", 0);
            if (InputController.Instance != null && InputController.Instance.CurrentTarget != null)
            {
                InputController.Instance.CurrentTarget.SetTargetted(true);
            }
        }
    }

    /// <summary>
    /// Shared by all instances; it starts false until LoadSetting or SetActive changes it.
    /// </summary>
    public static bool IsActive = false;
    #endregion
}
