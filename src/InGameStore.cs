using System.Collections;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

/// <summary>
/// Controller for the InGame store, handles opening, closing, state setting of <see cref="Browser"/>  
/// </summary>
public class InGameStore : MonoBehaviour
{
    [SerializeField] private Browser browser;
    [SerializeField] private PointerUIGUI uiGui;
    [SerializeField] private CommerceProxy commerceProxy;
    
    /// <summary>
    /// Handler for when the close button is clicked, call to close function on store
    /// </summary>
    public void OnCloseClicked()
    {
        CloseStore();
    }

    /// <summary>
    /// Open the store by setting it active and starting <see cref="DelayInput"/>
    /// </summary>
    /// <param name="_storeURL">URL to load into store <see cref="Browser"/></param>
    public void OpenStore(string _storeURL)
    {
        this.gameObject.SetActive(true);
        StartCoroutine(DelayInput(_storeURL));
    }

    /// <summary>
    /// Delay for a frame to make sure UI doesn't propagate the mouse event, sets <see cref="PointerUIGUI"/>.eneableInput true,
    /// loads the web page <see cref="Browser"/>, and registers the <see cref="CommerceProxy"/>
    /// </summary>
    /// <param name="_storeURL">URL to load into store <see cref="Browser"/></param>
    /// <returns>null statement to delaye for a frame</returns>
    private IEnumerator DelayInput(string _storeURL)
    {
        // Input stays off until the frame after opening, so the click that opened the store is not
        // delivered to the page.
        yield return null;
        uiGui.enableInput = true;
        browser.LoadURL(_storeURL, false);
        commerceProxy.RegisterProxy();
    }

    /// <summary>
    /// Closes the store by calling <see cref="DelayClose"/> to make sure mouse events aren't propagated to other UI sources
    /// and sets <see cref="PointerUIGUI"/>.enableInput to false to prevent click events
    /// </summary>
    public void CloseStore()
    {
        // Input is disabled at once but the object is hidden a frame later; the coroutine runs on
        // this still-active object.
        uiGui.enableInput = false;
        StartCoroutine(DelayClose());
    }

    /// <summary>
    /// Delays a frame to prevent UI events from propagating, sets gameobject active state to false 
    /// </summary>
    /// <returns>null statement to delay for a frame</returns>
    private IEnumerator DelayClose()
    {
        yield return null;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns <see cref="PointerUIGUI"/>.enableInput
    /// </summary>
    /// <returns><see cref="PointerUIGUI"/>.enableInput value</returns>
    public bool GetEnableInput()
    {
        return uiGui.enableInput;
    }
}
