/*
 * Shows the hotbar page number each frame and forwards the page buttons to hotbar page actions.
 */
using UnityEngine;

public class ActionPanel : MonoBehaviour
{

	public UserActionElement[] HotbarSlots;

    // page controls
public UILabel PageLabel;
void Update()
{
	// Adds one so that page index 0 is shown as 1.
	PageLabel.text =  (HotbarItemAction.CurrentPage +1).ToString();
}

public void OnPageUp(GameObject _go)
{
    new HotbarPageDownAction().Execute();
}

public void OnPageDown(GameObject _go)
{
    new HotbarPageUpAction().Execute();
}
}
