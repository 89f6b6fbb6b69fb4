/*
 * Click handlers for the main menu buttons. The bug report, help and stuck buttons send a script
 * command with 0UL and then close the menu. Settings opens the settings panel, and logout and exit
 * both call ExitGame with different flag pairs.
 */
using UnityEngine;

public class MainMenuPanel : MonoBehaviour
{
    void OnCloseClicked(GameObject _go)
    {
        gameObject.SetActive(false);
    }

    void OnSettingsClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.GameUI.SettingsPanel.gameObject.SetActive(true);
    }

    void OnBugReportClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("bugreport", 0UL);
        
        gameObject.SetActive(false);
    }

    void OnHelpClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("help", 0UL);
        
        gameObject.SetActive(false);
    }

    void OnStuckClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("stuck", 0UL);
        
        gameObject.SetActive(false);
    }

    void OnLogoutClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.ExitGame(false, true);
    }

    void OnExitClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.ExitGame(true, false);
    }
}
