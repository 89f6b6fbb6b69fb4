/*
 * Toggles the minimap rotation lock and saves it to PlayerPrefs under the key that Minimap.Start
 * reads. The button is held pressed while the lock is on.
 */
using UnityEngine;

public class MinimapLockButton : MonoBehaviour {
	public UIImageButton ButtonObj;

	private bool bFirstUpdateRan = false;

	void Update() {
		// Syncs the pressed look with the saved lock once, on the first frame.
		if (!bFirstUpdateRan) {
			bFirstUpdateRan = true;
			
			if (Minimap.Instance.RotationLocked) {
				ButtonObj.forcePressed = true;
			}
		}
	}
	
	public void OnMouseClick() {
		bool isLocked = !Minimap.Instance.RotationLocked;
		Minimap.Instance.RotationLocked = isLocked;

		PlayerPrefs.SetInt("MinimapLock", isLocked ? 1 : 0);

		ButtonObj.forcePressed = isLocked;
	}
	
	public void OnMouseEnter() {
		Tooltip.ShowText("Lock/Unlock Minimap Rotation", "", null);
	}
	
	public void OnMouseExit() {
		Tooltip.ShowText("", "", null);
	}
}
