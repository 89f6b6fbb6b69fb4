/*
 * Button that runs the pets window action when clicked and shows its on or off element according
 * to the action's IsActive, refreshed at start and after each click.
 */
using UnityEngine;

public class PetsWindowToggle : MonoBehaviour
{
	public PlayerAction TogglePetsWindow = new PetsWindowAction();
	public GameObject OnElement;
	public GameObject OffElement;

	public void Start()
	{
		UpdateButton();
	}

	public bool IsEnabled
	{
		get
		{
			return TogglePetsWindow.IsActive;
		}
	}

	public void OnMouseEnter()
	{
		Tooltip.ShowText(TogglePetsWindow.TooltipString, "ActionTooltip");
	}

	public void OnMouseExit()
	{
		Tooltip.ShowText("", "");
	}

	public void OnMouseClick()
	{
		TogglePetsWindow.Execute();
		UpdateButton();
	}

	private void UpdateButton()
	{
		OnElement.SetActive(IsEnabled);
		OffElement.SetActive(!IsEnabled);
	}
}
