/*
 * Shows either a walk or a run graphic, depending on the player's state, and toggles that state on
 * click.
 */
using UnityEngine;

public class WalkRunToggle : MonoBehaviour
{
    public GameObject WalkElement;
    public GameObject RunElement;

    public PlayerAction ToggleWalkRun = new ToggleWalkRunAction();

    public void Start()
    {
        UpdateButton();
    }

    public bool IsWalking
    {
        get
        {
            // Without a player this reports running, so the run element is shown.
            if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
            {
                return false;
            }

            return GameObjectSingleton<ApplicationController>.Instance.Player.IsWalking;
        }
    }

    public void OnMouseEnter()
    {
        Tooltip.ShowText(ToggleWalkRun.TooltipString, "ActionTooltip");
    }
    public void OnMouseExit()
    {
        Tooltip.ShowText("", "");
    }

    public void OnMouseClick()
    {
        // The graphic is refreshed right after the toggle, so it reflects the new state.
        ToggleWalkRun.Execute();
        UpdateButton();
    }

    private void UpdateButton()
    {
        // Exactly one of the two elements is active after each refresh.
        RunElement.SetActive(!IsWalking);
        WalkElement.SetActive(IsWalking);
    }
}
