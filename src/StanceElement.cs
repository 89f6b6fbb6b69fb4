/*
 * Each stance button looks up its tooltip and its server keyword by its own GameObject name, so
 * the name must be one of the three dictionary keys or the lookup throws KeyNotFoundException.
 * Clicking sends "stance <keyword>" through the client module only when this element is not
 * already active. Clicking does not change IsActive itself; setting IsActive swaps which of the
 * two child visuals is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class StanceElement : MonoBehaviour
{
    public static Dictionary<string, string> TooltipStrs = new Dictionary<string, string>() {
        {
            "AggressiveStance",
            "[0099FF]Aggressive Stance[-]\n" +
            "Increases attack rate and critical strike chance while reducing defensive capabilities.\n" +
            "Increased Attack Rate: 10%\n" +
            "Decreased Block Chance: 30%\n" +
            "Increase Crit Chance: 20%\n" +
            "DecreasedParryChance: 50%\n" +
            "Decreased Dodge Chance: 40%\n"
        },
        {
            "PassiveStance",
            "[0099FF]Passive Stance[-]\n" +
            "Defensive and offensive capabilities are balanced."
        },
        {
            "DefensiveStance",
            "[0099FF]Defensive Stance[-]\n" +
            "Increases defensive capabilities while reducing attack rate and increasing the chance of receiving a critical hit.\n" +
            "Decreased Attack Rate: 30%\n" +
            "Increased Block Duration: 20%\n" +
            "Increased ParryChance: 30%\n" +
            "Increased Dodge Chance: 20%\n" +
            "Increased Vulnerable Duration: 50%\n"
        }
    };

    /// <summary>
    /// Maps the button's object name to the word sent after "stance", for example
    /// "AggressiveStance" to "aggressive".
    /// </summary>
    public static Dictionary<string, string> ServerStrs = new Dictionary<string, string>() {
        { "AggressiveStance", "aggressive" },
        { "PassiveStance", "passive" },
        { "DefensiveStance", "defensive" },
    };

    public GameObject ActiveElement,
                         InactiveElement;

    private bool isActive;

    public bool IsActive
    {
        get {return isActive;}
        // Shows exactly one of the two visuals, ActiveElement when true and InactiveElement when
        // false.
        set {
            isActive = value;
            ActiveElement.gameObject.SetActive(isActive);
            InactiveElement.gameObject.SetActive(!isActive);
        }
    }

    public void ActivateStance()
    {
        // Skipping the command when already active avoids resending the current stance.
        if (!isActive)
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("stance " + ServerStrs[gameObject.name]);
        }
    }

    void OnMouseEnter()
    {
        Tooltip.ShowText(TooltipStrs[gameObject.name], "ActionTooltip");
    }

    void OnMouseExit()
    {
        Tooltip.ShowText("");
    }

    void OnMouseClick()
    {
        ActivateStance();
    }
}
