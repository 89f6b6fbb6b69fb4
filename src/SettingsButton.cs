/*
 * Drives a settings drop-down. Start fills the child ContextMenu with seven options and
 * OnOptionClicked as the callback, then hides the menu and moves it left by its background width.
 * OnClick toggles the menu, and each option is routed to ApplicationController.
 */
using UnityEngine;

public class SettingsButton : MonoBehaviour
{
    private ContextMenuPanel menuPanel;

    public void Start() {
        var menuObj = transform.Find("ContextMenu").gameObject;
        menuPanel = menuObj.GetComponent<ContextMenuPanel>();
        // The callback receives these exact strings, and the cases in OnOptionClicked must match
        // them; a string with no case does nothing.
        menuPanel.Initialize(new string[] {"Settings", "Help", "Stuck", "Help Report", "Bug Report", "Logout", "Exit"}, OnOptionClicked, false, false);
        menuPanel.gameObject.SetActive(false);
		// Shifting left by the background width places the menu beside the button on its left.
		menuObj.transform.localPosition = new Vector3(-menuObj.transform.Find("Background").GetComponent<UISprite>().width, 0, 0);
    }

    public void OnClick() {
        menuPanel.gameObject.SetActive(!menuPanel.gameObject.activeInHierarchy);
    }

    public void OnOptionClicked(string option) {
        switch (option) {
            case "Settings":
                // Settings opens the panel directly; the help, stuck and report options are sent
                // as script commands through ClientModule.
                GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel.gameObject.SetActive(true);
                break;
            case "Help":
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("help");
                break;
            case "Stuck":
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("stuck");
                break;
            case "Bug Report":
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("bugreport");
                break;
            case "Help Report":
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("helpreport");
                break;
            // Logout and Exit both go through ExitGame, with their two flags swapped.
            case "Logout":
                GameObjectSingleton<ApplicationController>.Instance.ExitGame(false, true);
                break;
            case "Exit":
                GameObjectSingleton<ApplicationController>.Instance.ExitGame(true, false);
                break;
        }
    }
}
