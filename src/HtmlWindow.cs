/*
 * Floating panel that hosts an embedded browser page. Initialize sizes the browser, loads a start
 * URL and places the panel. After each completed page load it registers callbacks that let the
 * page report dragging, close the window and send script commands, then calls the page's
 * WindowInit with the object id.
 */
using System;
using ZenFulcrum.EmbeddedBrowser;

public class HtmlWindow : FloatingPanel
{
    private bool isMouseOver = false;
    private string windowId;
    private Browser browser;

    public void Initialize(string _windowId, double _objectId, string _startUrl, double _width, double _height, double _startX, double _startY, string _windowAnchor, bool _wasOpen)
    {
        windowId = _windowId;
        browser = GetComponent<Browser>();

        browser.Resize((int)_width, (int)_height);
        // Hooked before Url is set so the first load triggers it; it runs again on every later
        // page load and registers the functions again.
        browser.onLoad += delegate(JSONNode info)
        {
            RegisterJavaScriptFunctions();
            browser.CallFunction("WindowInit", _objectId);
        };
        transform.localScale = new UnityEngine.Vector3((float)_width, (float)_height, 1);
        browser.Url = _startUrl;

        float startX = (float)_startX;
        float startY = (float)_startY;
        // A null or empty anchor counts as "None"; a window at position 0,0 with no anchor keeps
        // its current placement.
        string anchor = _windowAnchor != null && _windowAnchor != "" ? _windowAnchor : "None";

        if (startX != 0 || startY != 0 || anchor != "None")
        {
            // Stored and applied with y negated, so a positive startY places the window below the
            // anchor point.
            FloatingPanelManager.Instance.UpdatePanelPos(_windowId, startX, -startY, IsFixed, this.GetAnchorFromString(anchor));
            this.transform.localPosition = new UnityEngine.Vector3(startX, -startY);
        }
    }

    private void RegisterJavaScriptFunctions()
    {
        browser.RegisterFunction("IsDragging", delegate(JSONNode args) { IsDraggingPanel = args[0]; });
        browser.RegisterFunction("CloseWindow", delegate(JSONNode args) { CloseWindow(); });
        browser.RegisterFunction("SendScriptCommand", delegate(JSONNode args) { GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand((string)args[0]); });
    }

    public void ExecuteJavascriptString(string javascript)
    {
        browser.EvalJS(javascript, "scripted command");
    }

    /// <summary>
    /// Matches the name against UIAnchor.Side case-sensitively; any undefined name falls back to
    /// TopLeft.
    /// </summary>
    private UIAnchor.Side GetAnchorFromString(string _anchorStr)
    {
        UIAnchor.Side anchor = UIAnchor.Side.TopLeft;
       
        if (Enum.IsDefined(typeof(UIAnchor.Side), _anchorStr))
        {
            anchor = (UIAnchor.Side)Enum.Parse(typeof(UIAnchor.Side), _anchorStr);
        }

        return anchor;
    }

    public bool MouseOver
    {
        get { return this.isMouseOver; }
        set { this.isMouseOver = value; }
    }
   
    /// <summary>
    /// Ignores the position and reports the flag set through MouseOver.
    /// </summary>
    public override bool IsMouseOverPanel(UnityEngine.Vector3 _mousePosition)
    {
        return isMouseOver;
    }

    /// <summary>
    /// Unregisters from FloatingPanelManager before destroying the object.
    /// </summary>
    public override void CloseWindow()
    {
        FloatingPanelManager.Instance.RemovePanel(this);
        Destroy(gameObject);
    }
}
