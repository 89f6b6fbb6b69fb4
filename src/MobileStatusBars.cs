using UnityEngine;

/// <summary>
/// Shows one health bar over a world object and fades it out unless it should stay visible. Start
/// finds four child sliders and schedules DoUpdate every 0.3 seconds. DoUpdate picks which bar is
/// active, decides whether bars stay fully shown based on the global ToggleHealthBars setting, then
/// fills the active bar from the Health stat. RefreshBars restarts the fade, making the bars
/// reappear briefly.
/// </summary>
public class MobileStatusBars : MonoBehaviour
{
    public DynamicObject Owner;
    UISlider healthBar;
    UISlider bossHealthBar;
    UISlider partyHealthBar;
    UISlider guildHealthBar;
    /// <summary>
    /// True while the fade is off and bars stay at full alpha.
    /// </summary>
    private bool alwaysShowBars;
    private bool shouldRefresh = false;

    private TweenAlpha tweenComp;

    public void RefreshBars()
    {
        if (tweenComp == null)
        {
            tweenComp = GetComponent<TweenAlpha>();
        }
    
        // Nothing to restart when bars are always shown or the setting hides them entirely.
        if (alwaysShowBars || ToggleHealthBars.CurState == ToggleHealthBars.HealthBarState.None)
        {
            return;
        }
        
        tweenComp.enabled = true;
        // Resets the tween to full opacity so the fade plays again from the start.
        tweenComp.value = 1f;
        tweenComp.Reset();
    }

    void Start()
    {
        healthBar = transform.Find("HealthBar").GetComponent<UISlider>();
        bossHealthBar = transform.Find("BossHealthBar").GetComponent<UISlider>();
        partyHealthBar = transform.Find("PartyHealthBar").GetComponent<UISlider>();
        guildHealthBar = transform.Find("GuildHealthBar").GetComponent<UISlider>();
        
        tweenComp = GetComponent<TweenAlpha>();
        alwaysShowBars = (ToggleHealthBars.CurState != ToggleHealthBars.HealthBarState.All);
        
        // Polling every 0.3 seconds instead of each frame keeps the appearance logic off the
        // per-frame path.
        InvokeRepeating("DoUpdate", 0.0f, 0.3f);
    }

	public void UpdateAppearance()
	{
		// Only destructible owners carry the properties and stats used below; anything else is
		// left as is.
		DestructibleInstance destObj = Owner as DestructibleInstance;

		if (!destObj)
		{
			return;
		}
		
		// Checked in priority order, so exactly one bar or none is active: no-bar property, then
		// boss, party member, guild member, and finally the normal bar.
		if (destObj.GetObjectProperty<bool>("NoHealthBar"))
		{
            healthBar.gameObject.SetActive(false);
			partyHealthBar.gameObject.SetActive(false);
			bossHealthBar.gameObject.SetActive(false);
			guildHealthBar.gameObject.SetActive(false);
		}
		else if (destObj.GetObjectProperty<bool>("IsBoss"))
		{
			healthBar.gameObject.SetActive(false);
			partyHealthBar.gameObject.SetActive(false);
			bossHealthBar.gameObject.SetActive(true);
			guildHealthBar.gameObject.SetActive(false);
		}
		else if (GameObjectSingleton<ApplicationController>.Instance.Player.GroupMembers.Contains(destObj.ObjectId))
		{
			healthBar.gameObject.SetActive(false);
			partyHealthBar.gameObject.SetActive(true);
			bossHealthBar.gameObject.SetActive(false);
			guildHealthBar.gameObject.SetActive(false);
		}
		else if ((destObj is MobileInstance) && GameObjectSingleton<ApplicationController>.Instance.Player.IsInGuildWith(destObj as MobileInstance))
		{
			healthBar.gameObject.SetActive(false);
			partyHealthBar.gameObject.SetActive(false);
			bossHealthBar.gameObject.SetActive(false);
			guildHealthBar.gameObject.SetActive(true);
		}
		else
		{
			healthBar.gameObject.SetActive(true);
			partyHealthBar.gameObject.SetActive(false);
			bossHealthBar.gameObject.SetActive(false);
			guildHealthBar.gameObject.SetActive(false);
		}
	}

    void DoUpdate()
    {
        UpdateAppearance();
        // The All setting forces bars on and None forces the fade; any other setting defers to
        // ShouldAlwaysShowBars.
        bool shouldAlways = ToggleHealthBars.CurState == ToggleHealthBars.HealthBarState.All || 
                            (ToggleHealthBars.CurState != ToggleHealthBars.HealthBarState.None && ShouldAlwaysShowBars());
        if (alwaysShowBars != shouldAlways)
        {
            alwaysShowBars = shouldAlways;
            // Turning always-show on freezes the tween at full alpha; turning it off re-enables
            // and resets the tween so the fade begins.
            if (alwaysShowBars)
            {
                tweenComp.alpha = 1.0f;
                tweenComp.enabled = false;
            }
            else
            {
                tweenComp.alpha = 1.0f;
                tweenComp.enabled = true;
                tweenComp.Reset();
            }
        }
        // A fully faded bar is invisible, so its values are not refreshed.
        if (tweenComp.alpha > 0.0f)
        {
            UpdateStatBars();
        }
    }
    
    public void UpdateStatBars()
    {
        DestructibleInstance destObj = Owner as DestructibleInstance;

        if (healthBar != null && destObj.StatValues.ContainsKey("Health"))
        {
            float healthP = 0.0f;
            
            // A zero maximum leaves the ratio at 0 instead of dividing by zero; current 30 with
            // maximum 120 gives 0.25.
            if(destObj.StatValues["Health"].MaxValue != 0){
                healthP = (float)(destObj.StatValues["Health"].CurValue / destObj.StatValues["Health"].MaxValue);
            }
            // Only active bars are written; UpdateAppearance has already chosen which one that is.
            if (healthBar.gameObject.activeInHierarchy)
            {
                healthBar.value = healthP;
            }
            
            if (bossHealthBar != null && bossHealthBar.gameObject.activeInHierarchy)
            {
                bossHealthBar.value = healthP;
            }

            
            if (partyHealthBar != null && partyHealthBar.gameObject.activeInHierarchy)
            {
                partyHealthBar.value = healthP;
            }

            
            if (guildHealthBar != null && guildHealthBar.gameObject.activeInHierarchy)
            {
                guildHealthBar.value = healthP;
            }
        }
    }

    bool IsDamagedPartyMember(MobileInstance mobOwner)
    {
        // Counts as damaged when the member is in the player's group and current health differs
        // from maximum.
        return GameObjectSingleton<ApplicationController>.Instance.Player.GroupMembers.Contains(mobOwner.ObjectId) && mobOwner.StatValues["Health"].CurValue != mobOwner.StatValues["Health"].MaxValue;
    }

    bool ShouldAlwaysShowBars()
    {
        DestructibleInstance destObj = Owner as DestructibleInstance;
        
        // Always show bars for non-mobile objects
        if (!(destObj is MobileInstance))
        {
            return true;
        }
        
        // Shown when the owner is the current target, or there is no InputController, while the
        // player is in combat; the show-all-names action also forces bars on.
        if (((InputController.Instance == null || InputController.Instance.CurrentTarget == destObj) && GameObjectSingleton<ApplicationController>.Instance.Player.IsInCombatMode()) || ShowAllNamesAction.IsActive)
        {
            return true;
        }
        
        // Always show bars for party members that are damaged
        if(IsDamagedPartyMember(destObj as MobileInstance)){
            return true;
        }

        return false;
    }
}
