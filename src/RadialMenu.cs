/*
 * Pops up a circular context menu at a screen position, fills its option labels and turns a
 * clicked option into a command sent through the client module. Show starts fade-in and scale-in
 * tweens, and Populate turns on one option per label. Update closes the menu three seconds after
 * it was shown, or as soon as the mouse moves beyond the range distance from its center. Hide
 * plays the tweens in reverse and sets isHiding, and TweenFinished then deactivates the object. A
 * menu is either tied to a world object, whose id goes into a use command, or custom, answering a
 * server-given response id.
 */
using UnityEngine;
using System;

public class RadialMenu : MonoBehaviour
{
    public GameObject[] Options;

    private bool isHiding = false;
    private float hideDelayTimer = 0;

    public static readonly float c_HideDelay = 3.0f;
    public double c_RangeCheckDistance = 200;

    private bool isCustom = false;
    private DynamicObject targetObj;

    private ulong customResponseObj;
    private string customResponseId;
    private string customTitle;

    public ulong TargetObjectId
    {
        get
        {
            return targetObj != null ? targetObj.ObjectId : 0;
        }
    }

    public bool IsShowing
    {
        get
        {
            return gameObject.activeInHierarchy && !isHiding;
        }
    }

    public void ShowAtTargetLoc(DynamicObject _targetObj)
    {
        Vector3 objProjected = Camera.main.WorldToScreenPoint(_targetObj.transform.position);
        float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
        // Screen coordinates start at the bottom left, while the menu's local position is measured
        // downward from the top and scaled by the UI scale. For example, with a 1080 pixel high
        // screen, scale 1 and a point at (400, 800), the position becomes (400, -280).
        transform.localPosition = new Vector3(objProjected.x * uiScale, -(Screen.height - objProjected.y) * uiScale, transform.localPosition.z);
        isCustom = false;
        targetObj = _targetObj;
        Show();
    }

    public bool MouseIsInside()
    {
        if (!gameObject.activeSelf)
        {
            return false;
        }

        float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
        // Reverses the mapping used when showing: dividing by the UI scale and adding the screen
        // height turns a local y of -280 back into 800, so the distance is measured in screen
        // pixels.
        float dX = Input.mousePosition.x - transform.localPosition.x / uiScale;
        float dY = Input.mousePosition.y - ((transform.localPosition.y / uiScale) + Screen.height);

        if (Math.Sqrt(dX * dX + dY * dY) < c_RangeCheckDistance)
        {
            return true;
        }

        return false;

    }
    public void ShowAtMouseLoc(DynamicObject _targetObj)
    {
        float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
        transform.localPosition = new Vector3(Input.mousePosition.x * uiScale, -(Screen.height - Input.mousePosition.y) * uiScale, transform.localPosition.z);
        isCustom = false;
        targetObj = _targetObj;
        Show();
    }

    public void ShowAtMouseLocCustom(ulong _responseObjId, string _responseId, string _title)
    {
        float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
        transform.localPosition = new Vector3(Input.mousePosition.x * uiScale, -(Screen.height - Input.mousePosition.y) * uiScale, transform.localPosition.z);
        isCustom = true;
        targetObj = null;
        customResponseObj = _responseObjId;
        customResponseId = _responseId;
        customTitle = _title;
        Show();
    }

    public void Show()
    {
        if (!isCustom && targetObj != null)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendRequestContextMenu(targetObj.ObjectId);
        }

        Tooltip.ShowText("", "", null);

        isHiding = false;
        // The deadline is set only here, so hovering does not extend it; the menu closes three
        // seconds after Show even with the mouse inside.
        hideDelayTimer = hideDelayTimer = Time.time + c_HideDelay;
        gameObject.SetActive(true);
        // All options start hidden until Populate enables as many as there are labels.
        foreach(GameObject go in Options)
        {
            go.SetActive(false);
        }

        TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
        tweenAlpha.from = 0;
        tweenAlpha.to = 1;
        tweenAlpha.Reset();
        tweenAlpha.Play(true);

        TweenScale tweenScale = GetComponent<TweenScale>();
        tweenScale.from = new Vector3(.5f, .5f, .5f);
        tweenScale.to = new Vector3(1, 1, 1);
        tweenScale.Reset();
        tweenScale.Play(true);
    }

    public void Populate(string[] _menuItems)
    {
        int i = 0;
        foreach (string item in _menuItems)
        {
            // Labels beyond the number of option objects are dropped.
            if (i < Options.Length)
            {
                Options[i].SetActive(true);
                GetOptionLabel(Options[i]).text = item;
            }
            i++;
        }

    }

    public void Update()
    {
        if (Time.time > hideDelayTimer)
        {
            Hide();
            return;
        }

        float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
        float dX = Input.mousePosition.x - transform.localPosition.x / uiScale;
        float dY = Input.mousePosition.y - ((transform.localPosition.y / uiScale) + Screen.height);
        if (Math.Sqrt(dX * dX + dY * dY) > c_RangeCheckDistance)
        {
            Hide();
        }
    }

    public void Hide()
    {
        if (gameObject.activeInHierarchy && !isHiding)
        {
            isHiding = true;
            TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
            tweenAlpha.from = 1;
            tweenAlpha.to = 0;
            tweenAlpha.Reset();
            tweenAlpha.Play(true);

            TweenScale tweenScale = GetComponent<TweenScale>();
            tweenScale.from = new Vector3(1, 1, 1);
            tweenScale.to = new Vector3(.5f, .5f, .5f);
            tweenScale.Reset();
            tweenScale.Play(true);
        }
    }

    private void OnMouseEnter(GameObject _go)
    {
    }
    private void OnMouseExit(GameObject _go)
    {
    }

    /// <summary>
    /// Only a hide in progress deactivates the object; a finished show tween leaves it active.
    /// </summary>
    private void TweenFinished (UITweener _tween)
    {
        if (isHiding)
        {
            gameObject.SetActive(false);
            isHiding = false;
        }
    }

    UILabel GetOptionLabel(GameObject _parentObj)
    {
        return _parentObj.GetComponentInChildren<UILabel>();
    }

    private void OptionClicked(GameObject _go)
    {
        // Clicks that land during the fade-out are ignored.
        if (!isHiding)
        {
            string label = GetOptionLabel(_go).text;
            if (isCustom)
            {
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCustomContextMenuResponse(customResponseObj, customResponseId, label);
            }
            else
            {
                // For example, object 1234 and the label Open send "use 1234 Open".
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("use " + targetObj.ObjectId + " " + label, 0);
            }
            Hide();
        }
    }
}
