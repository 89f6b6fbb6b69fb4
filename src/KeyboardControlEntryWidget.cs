using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Controller for the UI element for the settings HotKey mapping. This controller maintains the <see cref="InputController"/>.<see cref="InputController.KeyMapping"/>
/// This class also manages the internal data of the UI element <see cref="UILabel"/>.text and handles when the remap gets called.
/// </summary>
public class KeyboardControlEntryWidget : MonoBehaviour
{
    /// <summary>
    /// Only one widget can capture a key at a time; it is shared across all instances.
    /// </summary>
    static KeyboardControlEntryWidget ActiveWidget;
    
    /// <summary>
    /// <see cref="UILabel"/> name of the control entry
    /// </summary>
    public UILabel ControlName;

    /// <summary>
    /// <see cref="UILabel.text"/> updated to print <see cref="InputController.KeyMapping"/>.<see cref="InputController.KeyMapping.KeyString"/> as UI text
    /// </summary>
    public UILabel ControlMapping;
    
    /// <summary>
    /// Object graphical sprite for when the mouse is live, but not hovering
    /// </summary>
    public GameObject DefaultSprite;

    /// <summary>
    /// Object graphical sprite for when the mouse is hovering
    /// </summary>
    public GameObject HoverSprite;
    
    /// <summary>
    /// Object graphical sprite for when it has been clicked and is waiting for a new key to be pressed
    /// </summary>
    public GameObject ActiveSprite;

    /// <summary>
    /// UI message to show to prompt user to input a key
    /// </summary>
    public GameObject RemapDialog
    {
        get { return SettingsPanel.Instance.RemapDialog; }
    }

    /// <summary>
    /// The <see cref="InputController"/>.<see cref="InputController.KeyMapping"/> of this UI element
    /// </summary>
    public InputController.KeyMapping InputMapping;
    
    private bool skipKey;

    #region Events
    /// <summary>
    /// Hookup for NGUI to set this object to hover sprite
    /// </summary>
    /// <param name="_go"></param>
    public void OnMouseOver(GameObject _go)
    {
        // This parses as (!ActiveWidget) == this, which is true only while no widget is capturing
        // a key.
        if (!ActiveWidget == this)
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonMouseOver();
            if (InputMapping.action != null && InputMapping.action.TooltipString != null && InputMapping.action.TooltipString != "")
            {
                Tooltip.ShowText(InputMapping.action.TooltipString);
            }

            DefaultSprite.SetActive(false);
            HoverSprite.SetActive(true);
        }
    }

    /// <summary>
    /// Hookup for NGUI to set this object to default sprite
    /// </summary>
    /// <param name="_go"></param>
    public void OnMouseOut(GameObject _go)
    {
        if (!ActiveWidget == this)
        {
            Tooltip.ShowText("");
            DefaultSprite.SetActive(true);
            HoverSprite.SetActive(false);
        }
    }

    /// <summary>
    /// Hookup for NGUI to set this object to active sprite and wait for next key press
    /// </summary>
    /// <param name="_go"></param>
    public void OnMouseClick(GameObject _go)
    {
        if (ActiveWidget == null)
        {
            GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
            ActiveWidget = this;

            DefaultSprite.SetActive(false);
            HoverSprite.SetActive(false);
            ActiveSprite.SetActive(true);
            RemapDialog.SetActive(true);

            // Clear text to prepare for key grab
            ControlMapping.text = "";

            // Skips the key check on the same frame as the click so the click's own release is not
            // taken as the new key.
            skipKey = true;
        }
    }
    #endregion //Events

    public void Update()
    {
        if (InputMapping.ShouldRefreshInKeyList)
        {
            if (InputMapping.action.DisplayName != ControlName.text)
            {
                ControlName.text = InputMapping.action.DisplayName;
            }
            if (InputMapping.KeyString != ControlMapping.text)
            {
                ControlMapping.text = InputMapping.KeyString;
            }

            // The refresh flag is cleared after this widget copies the values, so each mapping
            // should have only one widget.
            InputMapping.ShouldRefreshInKeyList = false;
        }

        if (ActiveWidget == this && !skipKey)
        {
            // Figure out what key we're mapping to
            var key = FetchKey();

            if (key != KeyCode.None)
            {
                // We have a key, let's do the remap and clear state
                GameObjectSingleton<ApplicationController>.Instance.PlayOnButtonClick();
                // Escape clears the binding to None rather than binding Escape.
                if (key == KeyCode.Escape)
                {
                    // Do a clear
                    InputMapping.Remap(KeyCode.None, KeyCode.None);
                    ControlMapping.text = "None";
                }
                else
                {
                    // Is the key a modifier?
                    var firstMod = InputController.KeyMapping.ModifierCodes.FirstOrDefault(item => (Input.GetKey(item)));

                    if (firstMod == key)
                    {
                        firstMod = KeyCode.None;
                    }

                    InputMapping.Remap(key, firstMod);
                    ControlMapping.text = InputMapping.KeyString;
                }

                DefaultSprite.SetActive(true);
                ActiveSprite.SetActive(false);
                RemapDialog.SetActive(false);
                ActiveWidget = null;
            }
        }

        // Reset at the end of every frame, so the skip lasts exactly one Update.
        skipKey = false;
    }

    /// <summary>
    /// Polls key releases by probing casts of 0 up to the number of KeyCode names. KeyCode values
    /// are not contiguous, so this covers only the values that fall within that count.
    /// </summary>
    private KeyCode FetchKey()
    {
        int codes = Enum.GetNames(typeof(KeyCode)).Length;
        for (int index = 0; index < codes; ++index)
        {
            if (Input.GetKeyUp((KeyCode)index))
            {
                return (KeyCode)index;
            }
        }

        return KeyCode.None;
    }
}
