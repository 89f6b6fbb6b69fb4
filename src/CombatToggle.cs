using UnityEngine;

/// <summary>
/// Shows either a combat or a peace element for the combat mode, and runs a toggle action on click.
/// The mode itself is set by whoever holds the GameUI reference.
/// </summary>
public class CombatToggle : MonoBehaviour
{
	public GameObject CombatElement;

	public GameObject PeaceElement;

	public PlayerAction ToggleAction = new ToggleCombatModeAction();

	private bool inCombat;

	public bool InCombat
	{
		get
		{
			return this.inCombat;
		}
		// Exactly one of the two elements is visible after each set.
		set
		{
			this.inCombat = value;
			this.CombatElement.gameObject.SetActive(this.inCombat);
			this.PeaceElement.gameObject.SetActive(!this.inCombat);
		}
	}

	public void Start()
	{
		// Registers itself with GameUI, which can then set InCombat.
		GameObjectSingleton<ApplicationController>.Instance.GameUI.ActionCombatToggle = this;
	}

	public void OnMouseOver()
	{
		Tooltip.ShowText(this.ToggleAction.TooltipString, "ActionTooltip", null);
	}

	public void OnMouseOut()
	{
		// Empty text and style clear the tooltip that OnMouseOver showed.
		Tooltip.ShowText(string.Empty, string.Empty, null);
	}

	public void OnMouseClick()
	{
		this.ToggleAction.Execute();
	}
}
