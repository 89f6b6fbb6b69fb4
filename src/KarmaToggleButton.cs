using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Controller for the UI element for karma toggling. Will cycle through <see cref="KarmaOptionRefs"/> on click of this UI
/// element, and sets the state in game with the karmastate script command
/// </summary>
public class KarmaToggleButton : MonoBehaviour
{
    public static KarmaToggleButton Instance;
    
    public KarmaOption[] KarmaOptionRefs;

    private ContextMenuPanel menuPanel;
    private int curIndex = 0;
    public static string InitialValue = null;

    public void Start()
    {
        Instance = this;
        if (InitialValue != null)
        {
            SetKarmaState(InitialValue);
        }
    }

    /// <summary>
    /// Sets the karmaState activation on the <see cref="KarmaOptionRefs"/> that matches
    /// <paramref name="_karmaState"/>
    /// </summary>
    /// <param name="_karmaState">String name of karma state to set active</param>
    public void SetKarmaState(string _karmaState)
    {
        int count = 0;
        foreach (var karma in KarmaOptionRefs)
        {
            if (karma.KarmaState == _karmaState)
            {
                curIndex = count;
                karma.KarmaButton.SetActive(true);
            }
            else
            {
                karma.KarmaButton.SetActive(false);
            }

            count++;
        }
    }

    /// <summary>
    /// Handler for click on this UI element, goes to next index in <see cref="KarmaOptionRefs"/>, sends command to server
    /// with new name and finally, sepcifies the new karma state UI to be active.
    /// </summary>
    /// <param name="go"><see cref="GameObject"/> which was clicked and the invoker of this handler</param>
    public void OnClicked(GameObject go)
    {
        // NGUI reports -1 for the left mouse button, so only left clicks change the state.
        if (UICamera.currentTouchID == -1)
        {
            // Cycles to the next option with wraparound; the server is told the new state through
            // a script command.
            int index = (curIndex + 1) % KarmaOptionRefs.Length;

            string karmaState = KarmaOptionRefs[index].KarmaState;

            SetKarmaState(karmaState);

            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("karmastate " + karmaState);
        }
    }

    public void OnMouseOver(GameObject go)
    {
        // Looks up the option by the hovered object's name, so each button's name must equal its
        // KarmaState.
        var karmaOption = GetKarmaOption(go.name);

        if (karmaOption != null && karmaOption.Tooltip != null && karmaOption.Tooltip != "")
        {
            Tooltip.ShowText(karmaOption.Tooltip);
        }
    }

    public void OnMouseOut(GameObject go)
    {
        Tooltip.ShowText("");
    }

    private KarmaOption GetKarmaOption(string _karmaState)
    {
        return KarmaOptionRefs.FirstOrDefault(item => item.KarmaState == _karmaState);
    }

    #region KarmaOption

    [Serializable]
    public class KarmaOption
    {
        public string KarmaState;
        public GameObject KarmaButton;
        public string Tooltip;
    }

    #endregion //KarmaOption
}
