/*
 * Shows the selected mobile in a panel with a name and a health bar. Initialize must be called
 * before use: it shows the panel, keeps the mobile reference, strips NGUI symbols from the name,
 * and hides the mana and stamina bars. Update keeps the health bar at the mobile's Health ratio.
 * Clicks on the panel are forwarded to the mobile according to the current control scheme.
 */
using UnityEngine;

public class TargetPanel : MonoBehaviour
{
    public UISlider healthBar;
    public UISlider manaBar;
    public UISlider staminaBar;
    public UILabel nameLabel;

    MobileInstance mobileRef;

    public void Initialize(MobileInstance _mobileRef)
    {
        this.gameObject.SetActive(true);
        mobileRef = _mobileRef;

        nameLabel.text = NGUITools.StripSymbols(mobileRef.DisplayName);

        manaBar.gameObject.SetActive(false);
        staminaBar.gameObject.SetActive(false);
    }


    void OnMouseUp()
    {
        // NGUI reports the left button as touch ID -1 and the right button as -2.
        if (UICamera.currentTouchID == -1)
        {
            if (mobileRef != null)
            {
                // With a left click, Alt in the Default scheme means an alt-click. Otherwise a
                // pending target request is answered through HandleClick, and with no request the
                // mobile becomes the current target.
                if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default &&
                    Input.GetKey(KeyCode.LeftAlt))
                {
                    mobileRef.HandleMouseAltClick();
                }
                else
                {
                    if (InputController.Instance.CurTargetRequestType != InputController.TargetRequestType.None)
                    {
                        mobileRef.HandleClick();
                    }
                    else
                    {
                        GameObjectSingleton<ApplicationController>.Instance.InputController.SetCurrentTarget(mobileRef);
                    }
                }
            }
        }
        else if (UICamera.currentTouchID == -2)
        {
            // In WASD mode a right click does what Alt plus left click does in the Default scheme.
            if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD)
            {
                mobileRef.HandleMouseAltClick();
            }
        }
    }

    public void Update()
    {
        if (healthBar != null)
        {
            if (mobileRef != null)
            {
                // The bar shows current over max Health, and shows 0 when the stat is missing or
                // the max is 0. For example, 30 out of 120 gives 0.25.
                float curHealth = 0;
                float maxHealth = 0;
                if (mobileRef.StatValues.ContainsKey("Health"))
                {
                    curHealth = (float)mobileRef.StatValues["Health"].CurValue;
                    maxHealth = (float)mobileRef.StatValues["Health"].MaxValue;
                }

                float healthRatio = 0;
                if (maxHealth != 0)
                {
                    healthRatio = curHealth / maxHealth;
                }
                healthBar.sliderValue = healthRatio;
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
