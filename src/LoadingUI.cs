/*
 * Shows a loading screen with a random tip, an optional background texture, bottom text and a
 * progress bar, and removes itself once the game is ready. The static setters keep the latest
 * text, image and progress in static fields. Values set before any instance exists are applied
 * when Start runs; once the screen exists they are pushed to it at once. Update polls the
 * application controller each frame and, after a short delay, hands over to the game UI. A failed
 * connection is reported through a dialog whose confirmation exits the game.
 */
using UnityEngine;
using System;

public class LoadingUI : CommonUI
{
    /// <summary>
    /// Set in Start; the static setters use it to reach the live screen and skip the push while it
    /// is null.
    /// </summary>
    public static LoadingUI Instance;
    /// <summary>
    /// True from Start until Update hands over to the game UI.
    /// </summary>
    public static bool IsLoading = false;
    private static string loadingText = "";
    /// <summary>
    /// Null hides the texture; an empty string selects the default image (see SetImage).
    /// </summary>
    private static string loadingImage = null;
    /// <summary>
    /// Set by LoadingProgress and cleared by HideLoadingBar so that Start knows whether to show the
    /// bar.
    /// </summary>
    private static bool loadingVisible = false;
    private static float loadingProgress = 0;
    private static string[] tipOfTheDayStrs = new string[]
    {
        "Many objects in the world of Legends of Aria have multiple uses. Right-Click on them to open a context menu with interaction options.",
        "To quickly equip items, Right-Click and select \"Equip\" on them from your pack. It will replace anything you currently have equipped.",
        "To quickly loot items from corpses and chests, Right-Click and select \"Loot All\" or Ctrl-Click. You can also quick loot items by right Alt-Clicking and selecting \"Quick Loot\"",
        "Having enough skill to cast a spell is not enough. You also need the appropriate reagents as listed in your spellbook.",
        "Filling your Spellbook is a difficult task alone. Find a player Scribe, he might be able to help!",
        "The Karma button on your minimap allows you to disable or enable performing negative actions against other players. If you are attacked by another player, defending yourself is not considered a negative action.",
        "Holding SHIFT displays the names and health bars of all nearby players and creatures.",
        "Having trouble clicking on items? Try holding the CONTROL key to show object handles.",
        "Not sure what button does what? Look at the controls window in the settings.",
        "Quick keys are a efficient way of targeting spells and abilities during combat. They appear above possible targets during combat.",
        "When you die, your pack will drop to the ground with everything in it (unless you are still an Initiate). Hurry back because it will disappear after 15 minutes.",
        "Bandages can save your life in a pinch. Be sure to buy some from the merchant.",
        "You can store your items with the banker for safe keeping. Right-Click and select \"Bank\".",
        "Stable Masters will look after your pets for a price. Right-Click and select \"Stable\".",
        "Food is your main source for regenerating health and stamina between battles. The better the food, the more you will regain from eating it.",
        "Missions are a great way to earn some coin while working your combat skills.",
        "Some villagers are looking for escorts to nearby points of interest. Not only can you earn some money, but it can help you find some cool places.",
        "Performing negative actions against innocent players is allowed in the wilderness areas but you will quickly become an outcast. Outcasts are not permitted to enter most towns and can not use teleportation magic.",
        "You can identify a player's Karma by the color of their name. Oranges are Chaotic and can be attacked outside town. Reds are Outcasts and will often try to kill innocent players on sight.",
        "Consumable items like bandages can be placed on the action bar on the right side of the screen for faster use. Action bar items can also be bound to keys in the controls window.",
        "If you die, a marker will appear on your minimap pointing you to the nearest resurrection shrine.",
        "You get 600 skill points. Use them wisely and use sliders in the skill book to avoid gaining skills you don’t want.",
        "You can use the middle mouse button or the arrow keys on your keyboard to rotate the camera.",
        "Having trouble finding an item? Hover your mouse toward the bottom of any container and click the down arrow to reveal a list view of the contents.",
        "Once you have reached 150 stat points, you can set some stats to go down or lock to tweak your build.",
        "If you want to organize your backpack, try purchasing a few lockboxes or pouches.",
        "Some containers can be locked for added protection - but don't lose the key!",
        "Containers can be used for player merchant sales. You can rename the containers by using an engraving tool purchased in town.",
        "The magical guide you start with is a fountain of knowledge. You can summon it by any time by clicking the icon on the bottom of the screen."
    };
    public UILabel tipLabel;
    public UILabel bottomLabel;
    public UISlider loadingBar;
    public UITexture loadingTexture;
    /// <summary>
    /// Counts frames in which the ready conditions in Update held; it is never reset, even if those
    /// conditions stop holding.
    /// </summary>
    private int activateWaitCount;
    public static string LoadingImage { set { loadingImage = value; if (Instance != null) Instance.SetImage(loadingImage); } }
    public static string LoadingText { set { loadingText = value; if (Instance != null) Instance.SetBottomText(loadingText); } }
    public static float LoadingProgress
    {
        set
        {
            loadingVisible = true;
            // Floors the value at 0.05, so 0 or a negative value still shows the bar slightly
            // filled, e.g. 0.02 becomes 0.05 while 0.4 stays 0.4.
            loadingProgress = Mathf.Max(0.05f, value);
            if (Instance != null)
                Instance.SetLoadingBarValue(loadingProgress);
        }
    }
    /// <summary>
    /// Clears the stored flag as well as the live bar, so a screen started later does not show the
    /// bar.
    /// </summary>
    public static void HideLoadingBar()
    {
        loadingVisible = false;
        if (Instance != null)
            Instance.ResetLoadingBar();
    }
    public override void Start()
    {
        Instance = this;
        IsLoading = true;
        // Registers the failure handler so connection errors during loading open the error dialog
        // on this screen.
        GameObjectSingleton<ApplicationController>.Instance.ConnectFailedCallback = OnConnectFailed;
        // Random.Range with int arguments excludes the upper bound, so the index always falls
        // within the tip array.
        tipLabel.text = "Tip: "+tipOfTheDayStrs[UnityEngine.Random.Range(0, tipOfTheDayStrs.Length)];
        // Applies whatever the static setters stored before this instance existed.
        SetImage(loadingImage);
        SetBottomText(loadingText);
        if (loadingVisible)
            SetLoadingBarValue(loadingProgress);
    }

    private void SetLoadingBarValue(float progress)
    {
        if (loadingBar != null)
        {
            // The bar is activated on every update because ResetLoadingBar deactivates it.
            loadingBar.gameObject.SetActive(true);
            loadingBar.value = progress;
        }

    }
    private void ResetLoadingBar()
    {
        if (loadingBar != null)
        {
            loadingBar.gameObject.SetActive(false);
            loadingBar.value = 0f;
        }
    }
    void Update()
    {
        // Handover needs all three at once: the Game state reached, a player present and no
        // streamers still loading.
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState == ApplicationController.GameState.Game 
            && GameObjectSingleton<ApplicationController>.Instance.Player != null && GameObjectSingleton<ApplicationController>.Instance.CountLoadingStreamers() == 0)
        {
            // required since activation can take a few frames
            if(activateWaitCount < 5)
            {
                // With counts 0 through 4 this returns, so the handover happens on the sixth
                // qualifying frame.
                activateWaitCount++;
                return;
            }
            
            IsLoading = false;
            // The game UI is shown before the loading hierarchy is destroyed; destroying the
            // parent removes this component along with it.
            GameObjectSingleton<ApplicationController>.Instance.GameUI.gameObject.SetActive(true);
            Destroy(transform.parent.gameObject);
        }
    }
    void OnConnectFailed( string reason, string errorCode )
    {
        // Names OnErrorConfirm as the confirm callback, which closes the dialog and then exits.
        ShowDialog("Connect Failed", reason, errorCode, "OnErrorConfirm");
    }
    void OnErrorConfirm( GameObject _go )
    {
        CloseErrorDialog();
        // Leaves the game only after the error dialog has been closed.
        GameObjectSingleton<ApplicationController>.Instance.ExitGame(false, true);
    }
    void SetBottomText(string loadingText)
    {
        bottomLabel.text = loadingText;
    }
    void SetImage(string loadingImage)
    {
        // Null hides the texture entirely and skips any lookup.
        if (loadingImage == null)
        {
            loadingTexture.gameObject.SetActive(false);
            return;
        }
        else
        {
            loadingTexture.gameObject.SetActive(true);
        }
        if (loadingImage == "")
        {
            // Only the local parameter changes here; the static field keeps its empty value.
            loadingImage = "Default";
        }

        Texture2D texture2D = GameUI.GetLoadingTexture(loadingImage);
        if(texture2D == null)
        {
            // Falls back to the default texture when the named one is not found.
            texture2D = GameUI.GetLoadingTexture("Default");
        }
        loadingTexture.mainTexture = texture2D;
    }
}
