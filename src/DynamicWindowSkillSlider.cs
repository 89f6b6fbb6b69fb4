/*
 * Shows one skill as a bar with a draggable cap slider. Initialize stretches the parts from the
 * 580-unit default width, offsets every sprite and label depth, and sets the slider and the
 * achieved bar from the local player's skill data. Update redraws the "value/cap" label and the
 * level bar while the thumb is dragged or the skill value changes. Releasing the thumb with a
 * changed cap sends a "SkillSlider|" response to the parent window. curBarSize carries the widened
 * bar length, which both bar widths are computed against.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicWindowSkillSlider : MonoBehaviour 
{
	public UISlider CapSlider;
	public UILabel SkillLevelLabel;
	public Transform SkillLevelBar;
	public Transform AchievedLevelBar;
	
	private const float DefaultWidth = 580;

	private Transform skillLevelBarTrans;
	private string skillName = "";
	private float originalCap = 0;
	private DynamicWindow parent = null;
	/// <summary>
	/// Starts at float.MaxValue so the first Update always sees a change and draws the label and
	/// bar.
	/// </summary>
	private float lastSkillLevel = float.MaxValue;
	
	public void Initialize(float _xPos, float _yPos, float _width, string _skillName, int _depth, float _currentGainCap, float _maxSkillGained, DynamicWindow _parent)
	{
		parent = _parent;
		
		//Override width if necessary
		if (_width == 0)
		{
			// A width of 0 means the default width, so diff is 0 and no stretching happens.
			_width = DefaultWidth;
		}
		
		//Extend widget based upon difference from default
		float diff = _width - DefaultWidth;
		// Every horizontal part grows by the same diff: both level bars, the background, the
		// slider foreground and both colliders. The end label shifts right by diff, and the slider
		// is moved by half of it.
		if (diff != 0)
		{
			
			Transform barBGTrans = transform.Find("BarBG");
			Transform sliderTrans = transform.Find("CapSlider");
			Transform sliderFGTrans = sliderTrans.Find("FG");
			
			float oldBarSize = SkillLevelBar.GetComponent<UISprite>().width;
			
			SkillLevelBar.GetComponent<UISprite>().width += (int)diff;
			AchievedLevelBar.GetComponent<UISprite>().width += (int)diff;
			
			barBGTrans.GetComponent<UISprite>().width += (int)diff;
			
			sliderFGTrans.GetComponent<UIWidget>().width += (int)diff;

			BoxCollider collider = sliderTrans.GetComponent<BoxCollider>();
			collider.size = new Vector3(collider.size.x + diff, collider.size.y, collider.size.z);

			collider = sliderFGTrans.GetComponent<BoxCollider>();
			collider.size = new Vector3(collider.size.x + diff, collider.size.y, collider.size.z);

			
			//Change width and position of the text at the end.
			Transform textTrans = transform.Find("SkillLevelLabel");
			textTrans.localPosition = new Vector3(textTrans.localPosition.x + diff, textTrans.localPosition.y, textTrans.localPosition.z);
			
			//Center the whole thing properly.
			sliderTrans.localPosition = new Vector3(sliderTrans.localPosition.x + diff / 2, sliderTrans.localPosition.y, sliderTrans.localPosition.z);
			
			//Scale all the ticks down to keep their relative position.
			float scale = oldBarSize / (oldBarSize + diff);
			Transform ticksTrans = transform.Find("Ticks");
			foreach (Transform child in ticksTrans)
			{
				child.localPosition = new Vector3(child.localPosition.x / scale, child.localPosition.y, child.localPosition.z);
			}
			
			// Only the bar length grows; ticks and bars are then computed against this new
			// curBarSize.
			curBarSize += diff;
		}
		
		//Report the new cap when the thumb is released.
		transform.Find("CapSlider").Find("Thumb").GetComponent<UIEventListener>().onPress += OnThumb;
		skillName = _skillName;

		gameObject.SetActive(true);
		
		//Set depth of everything based on depth passed into this method.
		foreach (UISprite sprite in transform.GetComponentsInChildren<UISprite>())
		{
			// Offsets are added to each child's existing depth, so the relative layering from the
			// prefab is kept.
			sprite.depth += _depth;
		}
		foreach (UILabel label in transform.GetComponentsInChildren<UILabel>())
		{
			label.depth += _depth;
		}
		
		//Set current level of slider based upon character's skill.
		DestructibleInstance.SkillValueData curVal = GetSkillData();
		if (curVal != null)
		{
			// The cap is the gain cap limited to the skill maximum, as a fraction: maximum 100
			// with a cap of 75 gives 0.75. originalCap remembers it so that OnThumb reports only
			// real changes.
			float curMax = Mathf.Min((float)curVal.SkillMax, _currentGainCap);
			float curValF = (float)(curVal.SkillMax != 0 ? curMax / (float)curVal.SkillMax : 0);
			
			CapSlider.value = originalCap = curValF;
			// The achieved bar shows the highest level gained, as a share of the bar, limited to
			// the full length.
			AchievedLevelBar.GetComponent<UISprite>().width = (int)(Mathf.Min(_maxSkillGained / (float)curVal.SkillMax, 1) * curBarSize);
		}
		Update();
	}
	
	private void Update()
	{
		DestructibleInstance.SkillValueData curVal = GetSkillData();
		if (curVal != null)
		{
			// While dragging, the label follows the thumb; otherwise it is redrawn only when the
			// skill value moves.
			if (CapSlider.isDragging || curVal.SkillValue != lastSkillLevel)
			{
				float valVal = CapSlider.value * (float)curVal.SkillMax;
				// The cap shown is floored: slider 0.755 with maximum 100 shows "75".
				string capText = Mathf.Floor((float)valVal).ToString();
				string text = curVal.SkillValue.ToString() + "/" + capText;
				SkillLevelLabel.text = text;
				SkillLevelBar.GetComponent<UISprite>().width = (int)(Mathf.Min((float)curVal.SkillValue / (float)curVal.SkillMax, 1) * curBarSize);
				
				lastSkillLevel = (float)curVal.SkillValue;
			}
		}
	}
	
	public void OnThumb(GameObject _go, bool _isPressed)
	{
		float value = CapSlider.value;
		// Sends only on release, and only if the value differs from the cap set in Initialize. The
		// sent value is the slider fraction times the maximum, and is not floored.
		if (!_isPressed && value != originalCap)
		{
			DestructibleInstance.SkillValueData data;

			LocalPlayer targetObject = GameObjectSingleton<ApplicationController>.Instance.Player;
			if (targetObject != null && targetObject.SkillValues.TryGetValue(skillName, out data))
			{
				parent.SendWindowResponse("SkillSlider|" + skillName, new[] { new KeyValuePair<string, string>("SliderValue", (value * data.SkillMax).ToString()) });
			}
		}
	}
	
	//Utility method for retrieving client object representing character's skills, if exists.
	private DestructibleInstance.SkillValueData GetSkillData()
	{
		DestructibleInstance.SkillValueData data;
		
		LocalPlayer targetObject = GameObjectSingleton<ApplicationController>.Instance.Player;
		if (targetObject != null && targetObject.SkillValues.TryGetValue(skillName, out data))
		{
			return data;
		}
		else
		{
			return null;
		}
	}
	
	private float curBarSize = 350;
	private const float MAX_BAR_SIZE = 350;
}
