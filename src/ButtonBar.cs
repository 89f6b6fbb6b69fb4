/*
 * Slides a menu button bar between expanded and collapsed with one position tween, and keeps the
 * choice in PlayerPrefs. A pending achievement notification moves the collapsed end position to
 * AchievementX. SetExpanded picks the tween direction, the notification methods change the tween's
 * end x, and TweenFinished resets it to CollapsedX.
 */
using UnityEngine;

public class ButtonBar : MonoBehaviour
{
    public static ButtonBar Instance;

	public TweenPosition ExpandTween;
	
	public MenuBarButton AchievementButton;

	private FMODUISound UISound;

	public int CollapsedX = 348;
    public int AchievementX = 298;
	
	private bool hasAchievementNotification = false;
    private bool isExpanded = true;
	
    public void Start()
    {
        Instance = this;

		UISound = gameObject.GetComponent<FMODUISound>();
		if(PlayerPrefs.HasKey("ButtonBarExpanded") && 
		   PlayerPrefs.GetInt("ButtonBarExpanded") == 0)
		{			
			SetExpanded(false);			
		}
	}
	
	public void SetExpanded(bool _isExpanded)
	{
		ExpandTween.enabled = true;			
		// Branches on the current state, not the argument, so an expanded bar plays forward to
		// collapse.
		if(isExpanded)
		{			
			UISound.OnWindowClose();	
			if(hasAchievementNotification)	
				ExpandTween.to = new Vector3(AchievementX, ExpandTween.to.y, ExpandTween.to.z);
			ExpandTween.PlayForward();
		}
		else
		{
			UISound.OnMouseClick();
			ExpandTween.PlayReverse();
		}
		isExpanded = _isExpanded;
	}
	
	public void AddAchievementNotification()
	{		
		if(!hasAchievementNotification)
		{
			// A collapsed bar is tweened again so it ends at AchievementX.
			if(!isExpanded)
			{
				ExpandTween.to = new Vector3(AchievementX, ExpandTween.to.y, ExpandTween.to.z);
				ExpandTween.PlayForward();
			}
		}	
		
		AchievementButton.NotificationIcon.gameObject.SetActive(true);			
		hasAchievementNotification = true;		
	}

    public void ClearAchievementNotification()
    {        
        if (hasAchievementNotification)
        {
            if (!isExpanded)
            {
                ExpandTween.to = new Vector3(CollapsedX, ExpandTween.to.y, ExpandTween.to.z);
                ExpandTween.PlayForward();
            }            
        }

        AchievementButton.NotificationIcon.gameObject.SetActive(false);
        hasAchievementNotification = false;
    }

	public void CollapseButtonClicked(GameObject gameObj)
	{		
		SetExpanded(!isExpanded);
        // Written after SetExpanded, so it stores the new state, and Start restores it.
        PlayerPrefs.SetInt("ButtonBarExpanded", isExpanded ? 1 : 0);
	}

	public void TweenFinished()
	{
        // Later collapses with no notification end at CollapsedX.
        ExpandTween.to = new Vector3(CollapsedX, ExpandTween.to.y, ExpandTween.to.z);		
	}
}
