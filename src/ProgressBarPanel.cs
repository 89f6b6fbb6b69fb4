/*
 * Shows a timed, labelled progress bar that fills from empty to full over a given duration and
 * hides itself half a second later. ShowProgress sets the color and label and restarts the timer,
 * and Update advances the fill each frame while the object is active.
 */
using UnityEngine;

public class ProgressBarPanel : MonoBehaviour
{
    private UISlider sliderComp;
    private float durationSecs;
    private float timeElapsed;

    Color defaultColor = new Color(0.77f,0.37f,0.02f); //c36209

    public void ShowProgress(string _label, float _durationSecs, string _barColor = "")
    {
        if (sliderComp == null)
        {
            sliderComp = transform.Find("ProgressBar").GetComponent<UISlider>();
        }

        Color barColorParsed = defaultColor;
        // Only a six-character string reaches the hex parser; anything else keeps the default
        // color.
        if(_barColor != null && _barColor != "" && _barColor.Length == 6)
        {
            barColorParsed = NGUITools.ParseColor(_barColor, 0);
        }

        gameObject.SetActive(true);
        UISprite foreground = sliderComp.transform.Find("Foreground").GetComponent<UISprite>();
        foreground.color = barColorParsed;
        UILabel labelComp = sliderComp.transform.Find("Label").GetComponent<UILabel>();
        labelComp.text = _label;
        
        timeElapsed = 0;
        durationSecs = _durationSecs;
    }

    public void CancelProgress()
    {
        gameObject.SetActive(false);
    }

    public void Update()
    {
        timeElapsed += Time.deltaTime;

        // For example, with a 2 second duration the bar is full at 2 seconds and the panel
        // deactivates at 2.5 seconds.
        if (timeElapsed >= durationSecs + .5)
        {
            gameObject.SetActive(false);
            return;
        }

        sliderComp.sliderValue = Mathf.Min(timeElapsed / durationSecs, 1);
    }
}
