/*
 * Fills a slider from 0 to 1 over a set duration and can hide it afterward. Initialize sizes the
 * frame and foreground, adds the given depth to each child's own depth and resets the timer;
 * Update advances it each frame.
 */
using UnityEngine;

public class DynamicWindowProgressBar : MonoBehaviour
{
	private UISlider sliderComp;
	private Color defaultColor = new Color(0.77f, 0.37f, 0.02f);
	private float durationSecs;
	private float timeElapsed;
	private bool hideOnComplete;

	public void Initialize(float _width, float _height, int depth, string _label, float _durationSecs, bool _hideOnComplete, string _barColor="")
	{
		if (sliderComp == null)
			sliderComp = GetComponent<UISlider>();

		var foregroundColor = defaultColor;
		// Only a six-character colour string replaces the default colour.
		if (_barColor != null && _barColor.Length == 6)
		{
			foregroundColor = NGUIText.ParseColor(_barColor);
		}

		gameObject.SetActive(true);

		var labelComp = sliderComp.transform.Find("Label").GetComponent<UILabel>();
		labelComp.text = _label;
		labelComp.depth = depth + labelComp.depth;

		sliderComp.transform.Find("Frame").localPosition = new Vector3(Mathf.Floor(-_width/2.0f), 0f, 0f);
		// The foreground starts 3 px right of the frame and is 6 px narrower, leaving a 3 px
		// border on each side.
		sliderComp.transform.Find("Foreground").localPosition = new Vector3(Mathf.Floor(-(_width/2.0f) + 3), 0f, 0f);

		var frameComp = sliderComp.transform.Find("Frame").GetComponent<UISprite>();
		frameComp.width = (int)_width;
		frameComp.depth = depth + frameComp.depth;

		var foregroundComp = sliderComp.transform.Find("Foreground").GetComponent<UISprite>();
		foregroundComp.color = foregroundColor;
		foregroundComp.depth = depth + foregroundComp.depth;
		foregroundComp.width = (int)_width - 6;

		sliderComp.value = 0;
		timeElapsed = 0;
		durationSecs = _durationSecs;
		hideOnComplete = _hideOnComplete;
	}
	
	private void Update()
	{
		timeElapsed += Time.deltaTime;
		
		// Hiding waits half a second past the duration, so a 2-second bar hides at 2.5 s.
		if (timeElapsed >= durationSecs + 0.5)
		{
			if (hideOnComplete)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			sliderComp.value = Mathf.Min(timeElapsed / durationSecs, 1f);
		}
	}
}
