/*
 * Forwards UI hover, click and window-close events to the ApplicationController's sound methods,
 * passing the matching optional event path.
 */
using UnityEngine;


public class FMODUISound : MonoBehaviour
{
    public string OptionalMouseHoverPath;
    public string OptionalMouseClickPath;
    public string OptionalWindowClosePath;

    /// <summary>
    /// Starts true. While ChangeSoundToggle has set it to false, all three handlers play nothing.
    /// </summary>
    private bool soundOn = true;

    public void OnMouseHover()
    {
        if(soundOn)
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver(OptionalMouseHoverPath);
    }

    public void OnMouseClick()
    {
        if (soundOn)
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick(OptionalMouseClickPath);
    }

    public void OnWindowClose()
    {
        if (soundOn)
            GameObjectSingleton<ApplicationController>.Instance.PlayOnCloseWindow(OptionalWindowClosePath);
    }

    public void ChangeSoundToggle(bool value)
    {
        soundOn = value;
    }
}
