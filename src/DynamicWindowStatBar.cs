/*
 * Shows one stat of a game object as a coloured NGUI slider with a "current / max" label that
 * appears on hover. Initialize resolves the target by id, sizes the background and foreground
 * sprites, sets the colour and the layout, and then starts a repeating refresh. UpdateStatBar
 * reads the stat and its "Max" partner by name, fills the bar with their ratio, and rewrites the
 * label.
 */
using UnityEngine;

public class DynamicWindowStatBar : MonoBehaviour 
{
	public UILabel Label;
	
	private Color defaultColor = new Color(0.77f, 0.37f, 0.02f);
	private UISlider sliderComp;
	private string statName = "";
	private ulong targetId;
	private DestructibleInstance destructibleRef;
	
	public void Initialize(float _width,
	                       float _height,
	                       int depth,
	                       string _statName,
	                       string _barColor,
	                       ulong _targetId,
	                       bool _isVertical,
	                       DynamicWindow _parent)
	{

		targetId = _targetId;
		destructibleRef = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		
		if (sliderComp == null)
		{
			sliderComp = GetComponent<UISlider>();
		}
		
		Color barColor = defaultColor;
		// Only a six-character colour string is parsed; anything else keeps the default orange.
		if (_barColor != null && _barColor != "" && _barColor.Length == 6)
		{
			barColor = NGUIText.ParseColor(_barColor, 0);
		}
		
		statName = _statName;
		
		gameObject.SetActive(true);
		
		(sliderComp.transform.Find("Foreground").GetComponent<UISprite>()).color = barColor;
		
		UISprite backgroundWigdet = sliderComp.transform.Find("BG").GetComponent<UISprite>();
		backgroundWigdet.height = (int)_height;
		backgroundWigdet.width = (int)_width;
		backgroundWigdet.depth = depth;
		backgroundWigdet.ResizeCollider();

		UISprite foregroundWidget = sliderComp.transform.Find("Foreground").GetComponent<UISprite>();
		foregroundWidget.height = (int)_height;
		foregroundWidget.width = (int)_width;
		// Depths stack as background, then foreground one above, then the label two above.
		foregroundWidget.depth = depth + 1;
		foregroundWidget.ResizeCollider();

		sliderComp.value = 0;
		
		Label.depth = depth + 2;
		// The label is placed at the floored centre of the bar: a 101 by 20 bar puts it at (50,
		// -10).
		Label.transform.localPosition = new Vector3(Mathf.Floor(_width / 2), Mathf.Floor(-_height / 2));

		if (_isVertical)
		{
			// Vertical bars are the horizontal layout rotated 90 degrees about z.
			transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
		}
		
		//refresh contents
		UpdateStatBar();
		// Refreshes at once, then every 0.3 seconds after a 0.3-second delay.
		InvokeRepeating("UpdateStatBar", 0.3f, 0.3f);
	}
	
	private void UpdateStatBar()
	{
		// A target not yet known when Initialize ran is looked up again on every refresh until it
		// appears.
		if (destructibleRef == null)
		{
			destructibleRef = ClientObjectManager.Instance.GetDestructibleObjectById(targetId);
		}
		
		if (destructibleRef != null)
		{
			float curStat = (float)destructibleRef.GetStatByName(statName);
			// The maximum is read from the stat name with "Max" appended.
			float maxStat = (float)destructibleRef.GetStatByName(statName + "Max");
			
			if (maxStat == 0)
			{
				// ROGUE-5676: Max vitals can actually be 0 sometimes. Thus, we need to guard against this case.
				sliderComp.value = 0;
			}
			else
			{
				// The fill is capped at 1 when the current value exceeds the maximum.
				sliderComp.value = Mathf.Min(curStat / maxStat, 1);
			}

			if (Label != null)
			{
				Label.text = curStat.ToString() + " / " + maxStat.ToString();
			}
		}
	}

	void OnMouseOver()
	{
		Label.gameObject.SetActive(true);
	}

	void OnMouseOut()
	{
		Label.gameObject.SetActive(false);
	}
}
