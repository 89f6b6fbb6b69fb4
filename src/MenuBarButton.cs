/*
 * Drives one menu bar button from a shared PlayerAction. The action is chosen by ActionName, or by
 * the game object name when ActionName is empty. Every frame the button is shown or hidden to
 * match the action's validity, and held pressed while the action is active. Clicks execute the
 * action, and hovering shows its tooltip.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuBarButton : MonoBehaviour {
	/// <summary>
	/// Static, so every button mapped to the same name shares one action instance. Keys must match
	/// ActionName or the button's object name exactly; an unmatched name leaves the button inert.
	/// </summary>
	public static Dictionary<string, PlayerAction> NameMapping = new Dictionary<string, PlayerAction> {
		{ "CharacterButton",		new ToggleCharacterWindowAction() },
		{ "AbilityButton",			new ToggleAbilityWindowAction() },
		{ "BackpackButton",			new ToggleBackpackAction() },
		{ "GodButton",				new ToggleGodPanelAction() },
		{ "MapButton",				new ToggleMapWindowAction() },
		{ "ProfessionButton",		new ToggleProfessionWindowAction() },
		{ "SkillButton",			new ToggleSkillWindowAction() },
		{ "GuildButton",			new ToggleGuildWindowAction() },
		{ "AllegianceButton",		new ToggleAllegianceWindowAction() },
		{ "AchievementButton",		new ToggleAchievementWindowAction() },
		{ "FriendButton",			new ToggleFriendWindowAction() },
		{ "ShopButton",				new ToggleShopWindowAction() },
		{ "ChallengeButton", new ToggleChallengeWindowAction() }
	};

	public string ActionName = "";
	public UIImageButton ButtonObj = null;
	public UIButtonScale ButtonScaleObj = null;
	public UISprite NotificationIcon;

	private FMODUISound UISound;

	void Start() {
		// Taken from the parent object; if it is missing, hover just skips the sound.
		UISound = base.gameObject.transform.parent.GetComponent<FMODUISound>();
	}
	
	void Update() {
		if (actionRef != null) {
			if (this.ButtonObj != null) {
				// Each branch toggles only when the state differs, so an unchanged button is not
				// re-activated every frame.
				if (this.ButtonObj.gameObject.activeInHierarchy && !actionRef.IsValid) {
					this.ButtonObj.gameObject.SetActive(false);
				}
				else if (!this.ButtonObj.gameObject.activeInHierarchy && actionRef.IsValid) {
					this.ButtonObj.gameObject.SetActive(true);
				}
				
				if (ButtonObj.gameObject.activeInHierarchy) {
					ButtonObj.forcePressed = actionRef.IsActive;
				}
			}
			
			if (this.ButtonScaleObj != null) {
				if (ButtonScaleObj.gameObject.activeInHierarchy && !actionRef.IsValid) {
					ButtonScaleObj.gameObject.SetActive(false);
				}
				else if (!ButtonScaleObj.gameObject.activeInHierarchy && actionRef.IsValid) {
					ButtonScaleObj.gameObject.SetActive(true);
				}

				if (ButtonScaleObj.gameObject.activeInHierarchy) {
					ButtonScaleObj.forcePressed = actionRef.IsActive;
				}
			}
		}
	}

	public void OnMouseClick() {
		// CanUse is checked separately from IsValid, so a visible button can still refuse a click.
		if (actionRef != null && actionRef.CanUse) {
			actionRef.Execute();
		}
	}
	
	public void OnMouseEnter() {
		// Hover does nothing for an invalid action or an empty tooltip, so no sound plays in that
		// case either.
		if (actionRef != null && actionRef.IsValid && actionRef.TooltipString != null && actionRef.TooltipString != "") {
			if (UISound != null) {
				UISound.OnMouseHover();
			}
			Tooltip.ShowText(actionRef.TooltipString, "", null);
		}
	}
	
	public void OnMouseExit() {
		Tooltip.ShowText("", "", null);
	}
	
	#region Private Methods
	/// <summary>
	/// Resolved again on each access, so renaming the object or changing ActionName at runtime
	/// takes effect on the next frame.
	/// </summary>
	private PlayerAction actionRef {
		get {
			string name = ActionName;
			if (name == null || name == "") {
				name = this.gameObject.name;
			}

			if (NameMapping.ContainsKey(name)) {
				return NameMapping[name];
			}

			return null;
		}
	}
	#endregion
}
