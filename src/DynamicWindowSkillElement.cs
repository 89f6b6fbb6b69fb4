/*
 * Drives one skill row: a name, a numeric value, a level bar, an XP bar with a percent label, and
 * a tooltip. Initialize finds the named children, stores the skill id and owner, and layers depths
 * as background, then name and bar foregrounds, then frame, then value. Update runs on each Unity
 * frame and once at the end of Initialize, reading the owner's SkillValues entry and refreshing
 * the labels and bars. The mouse handlers show and clear the tooltip, and turn left and right
 * clicks into script commands sent through the application's client module.
 */
using UnityEngine;

public class DynamicWindowSkillElement : MonoBehaviour
{
	public bool ItemEnabled
	{
		get
		{
			// A row counts as enabled whenever its "Disabled" child object is inactive.
			return !base.transform.Find("Disabled").gameObject.activeSelf;
		}
	}

	private string skillId = null;
	private MobileInstance targetObj = null;
	private string tooltipStr = null;
	private bool isUsable = false;

	UILabel nameLabel;
	UILabel valueLabel;
	UISlider levelSlider;
	UISlider xpSlider;
	UILabel xpValueLabel;

	public void Initialize(MobileInstance _mobileRef, string _skillId, int depth)
	{
		skillId = _skillId;
		targetObj = _mobileRef;

		//Skill name
		nameLabel = base.transform.Find("SkillName").GetComponent<UILabel>();
		if (nameLabel != null)
		{
			// The display name comes from the static skill table, keyed by this skill id.
			string skillDisplayName = DestructibleInstance.StaticSkillInfo[skillId].DisplayName;
			nameLabel.text = skillDisplayName;
			nameLabel.depth = depth + 1;
		}

		//Skill value, a numerical representation.
		valueLabel = base.transform.Find("SkillValue").GetComponent<UILabel>();
		valueLabel.depth = depth + 3;

		//Level slider.
		levelSlider = base.transform.Find("ValueBar").GetComponent<UISlider>();
		UISprite levelFG = levelSlider.transform.Find("Foreground").GetComponent<UISprite>();
		levelFG.depth = depth + 1;

		//Xp progress slider.
		xpSlider = base.transform.Find("XpBar").GetComponent<UISlider>();
		UISprite xpFG = xpSlider.transform.Find("Foreground").GetComponent<UISprite>();
		xpFG.depth = depth + 1;
		xpValueLabel = base.transform.Find("ExpValueLabel").GetComponent<UILabel>();

		UISprite bgSprite = base.transform.Find("SkillItemBG").GetComponent<UISprite>();
		bgSprite.depth = depth + 0;

		UISprite frameSprite = base.transform.Find("Frame").GetComponent<UISprite>();
		frameSprite.depth = depth + 2;

		Update();
	}
	
	public void Update()
	{
		DestructibleInstance.SkillValueData curVal = null;
		if (targetObj != null && targetObj.SkillValues.TryGetValue(skillId, out curVal))
		{
			// The number is shown only for skills with a positive maximum, and fractions are
			// truncated by the int cast.
			if (curVal.SkillMax > 0)
			{
				valueLabel.text = ((int)curVal.SkillValue).ToString();
			}
			else
			{
				valueLabel.text = "";
			}

			double levelVal = 0;
			if (curVal.SkillMax > 0)
			{
				// The level bar shows value as a fraction of the maximum, and stays at 0 when the
				// maximum is not positive, which avoids a division by zero.
				levelVal = curVal.SkillValue / curVal.SkillMax;
			}
			levelSlider.value = (float)levelVal;

			double xpVal = 0;
			if (curVal.XpMax > 0)
			{
				xpVal = curVal.XpValue / curVal.XpMax;
			}
			xpSlider.value = (float)xpVal;
			// The XP percent is truncated, so an XP fraction of 0.456 shows as "45%".
			xpValueLabel.text = ((int)(xpVal * 100)).ToString() + "%";
		}
		else
		{
			// With no owner, or no entry for this skill, the bars and value are blanked; the XP
			// label keeps its last text.
			valueLabel.text = "";
			levelSlider.value = 0;
			xpSlider.value = 0;
		}
	}

	private void HandleMouseOver(GameObject _go)
	{
		if( skillId == null) return;

		// No tooltip is shown when the skill has no description. Disabled rows get a red note
		// appended, written in NGUI colour markup.
		string skillDescr = DestructibleInstance.StaticSkillInfo[skillId].TooltipString;
		if (skillDescr != null && skillDescr != "")
		{
			string skillDisplayName = DestructibleInstance.StaticSkillInfo[skillId].DisplayName;
			string inactiveStr = "";
			if (!ItemEnabled)
			{
				inactiveStr = " [FF0000](You lack basic knowledge of this skill)[-]";
			}
			Tooltip.KeyHint[] hints = new Tooltip.KeyHint[2]{Tooltip.KeyHint.MouseHint(0, "Select Skill (see abilities)"),
				                                             Tooltip.KeyHint.MouseHint(1, "Options (Lock/Unlock/Reset)")};
			Tooltip.ShowText("[F7FE2E]" + skillDisplayName + ":[-] " + skillDescr + inactiveStr, "Skill", hints);
		}
	}

	private void HandleMouseOut(GameObject _go)
	{
		// Passing empty text and a null hint list clears the shared tooltip.
		Tooltip.ShowText("", "", null);
	}

	void HandleMouseClick(GameObject _go)
	{
		if( skillId == null) return;
		// In NGUI, touch id -1 is the left mouse button and -2 is the right. Each click sends the
		// skill id and the owner's object id in a text command.
		if (UICamera.currentTouchID == -1)
		{
			//Attempt to communicate with the server to select a skill.
			GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("useskill " + skillId + " " + targetObj.ObjectId.ToString());
		}
		else if (UICamera.currentTouchID == -2)
		{
			//Some sort of menu for right click
			GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("altuseskill " + skillId + " " + targetObj.ObjectId.ToString());
		}
	}
}
