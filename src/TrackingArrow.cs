/*
 * Marks a tracked mobile with an arrow coloured by that mobile's combat flag, which is looked up
 * each frame through OwnerId. Hovering the arrow shows the owner's display name as a tooltip, and
 * leaving it clears the tooltip.
 */
using UnityEngine;

public class TrackingArrow : MonoBehaviour
{
	public ulong OwnerId;

	public Color FriendlyColor;
	public Color EnemyColor;

	/// <summary>
	/// Forces the first colour assignment; after that the sprite colour is rewritten only when
	/// CombatFlag changes.
	/// </summary>
	private bool colorInit;
	private bool isEnemy;
	
	private UISprite arrowSprite;

    // Use this for initialization
	void Start ()
	{
		arrowSprite = transform.GetComponentInChildren<UISprite>();
		UpdateArrowColor();
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateArrowColor();
	}

	private MobileInstance ownerObj
	{
		get
		{
			// Looked up on every access and may return nothing once the owner is gone, which every
			// caller checks.
			return ClientObjectManager.Instance.GetMobileObjectById(OwnerId);
		}
	}

	public void OnMouseOver(GameObject _go)
	{
		MobileInstance ownerMob = ownerObj;
		if (ownerMob != null)
		{
			Tooltip.ShowText(ownerMob.DisplayName, "");
		}
	}

	public void OnMouseOut(GameObject _go)
	{
		// Empty text makes Tooltip.ShowText hide every tooltip.
		Tooltip.ShowText("", "");
	}

	private void UpdateArrowColor()
	{
		MobileInstance ownerMob = ownerObj;
		if (arrowSprite != null && ownerMob != null)
		{
			bool curCombat = ownerMob.CombatFlag;
			if (!colorInit || isEnemy != curCombat)
			{
				colorInit = true;
				isEnemy = curCombat;
				if (isEnemy)
				{
					arrowSprite.color = EnemyColor;
				}
				else
				{
					arrowSprite.color = FriendlyColor;
				}
			}
		}
	}
}
