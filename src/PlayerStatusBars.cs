/*
 * Mirrors the local player's health, mana and stamina onto three sliders and their text labels.
 * Start looks up the bars and labels once among this object's children, and Update refreshes them
 * every frame from the player's stat table. Start must have run before the first Update can set
 * anything.
 */
using UnityEngine;
using ShardsXML;

/// <summary>
/// This class handles updating the local player's health, mana, and stamina display.
/// </summary>
public class PlayerStatusBars : MonoBehaviour
{
    /// <summary>
    /// Found in Start under children named HealthBar, ManaBar and StaminaBar; each label is a child
    /// named Label under its own bar.
    /// </summary>
    private UISlider healthBar;
    private UISlider manaBar;
    private UISlider staminaBar;

    private UILabel healthLabel;
    private UILabel manaLabel;
    private UILabel staminaLabel;

    void Start()
    {
        healthBar = transform.Find("HealthBar").GetComponent<UISlider>();
        healthBar.gameObject.SetActive(true);

        manaBar = transform.Find("ManaBar").GetComponent<UISlider>();
        manaBar.gameObject.SetActive(true);

        staminaBar = transform.Find("StaminaBar").GetComponent<UISlider>();
        staminaBar.gameObject.SetActive(true);

        healthLabel = healthBar.transform.Find("Label").GetComponent<UILabel>();
        manaLabel = manaBar.transform.Find("Label").GetComponent<UILabel>();
        staminaLabel = staminaBar.transform.Find("Label").GetComponent<UILabel>();
    }

    void Update()
    {
        LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
        // The Unity object test skips the whole refresh while there is no player or it has been
        // destroyed, so the bars keep their last values.
        if (player)
        {
            // A stat missing from the table leaves its bar and label untouched rather than zeroing
            // them.
            if (healthBar != null && player.StatValues.ContainsKey("Health"))
            {
                float healthPercent = 0f;
                // A zero maximum leaves the bar empty instead of dividing by it. For example, a
                // current value of 45.7 against a maximum of 100 gives a fill of 0.457.
                if (player.StatValues["Health"].MaxValue != 0)
                {
                    healthPercent = (float)(player.StatValues["Health"].CurValue / player.StatValues["Health"].MaxValue);
                }

                healthBar.sliderValue = healthPercent;

                if (healthLabel != null)
                {
                    // The label shows the current value rounded down, so 45.7 displays as 45.
                    healthLabel.text = Mathf.Floor((float)player.StatValues["Health"].CurValue).ToString();
                }
            }

            if (manaBar != null && player.StatValues.ContainsKey("Mana"))
            {
                float manaPercent = 0f;
                if (player.StatValues["Mana"].MaxValue != 0)
                {
                    manaPercent = (float)(player.StatValues["Mana"].CurValue / player.StatValues["Mana"].MaxValue);
                }

                manaBar.sliderValue = manaPercent;

                if (manaLabel != null)
                {
                    manaLabel.text = Mathf.Floor((float)player.StatValues["Mana"].CurValue).ToString();
                }
            }

            if (staminaBar != null && player.StatValues.ContainsKey("Stamina"))
            {
                float stamPercent = 0f;
                if (player.StatValues["Stamina"].MaxValue != 0)
                {
                    stamPercent = (float)(player.StatValues["Stamina"].CurValue / player.StatValues["Stamina"].MaxValue);
                }

                staminaBar.sliderValue = stamPercent;

                if (staminaLabel != null)
                {
                    staminaLabel.text = Mathf.Floor((float)player.StatValues["Stamina"].CurValue).ToString();
                }
            }
        }
    }
}
