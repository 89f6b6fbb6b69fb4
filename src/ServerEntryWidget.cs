/*
 * Toggles a child object named Hover so a server row looks highlighted while it is selected or the
 * pointer is over it; the Selected setter and the mouse-over and mouse-out handlers each recompute
 * that state.
 */
using UnityEngine;


public class ServerEntryWidget : MonoBehaviour
{
    private bool isSelected = false;
    private bool isMouseOver = false;

    public bool Selected {
        get { return isSelected; }
        set {
            isSelected = value;
            UpdateHighlight();
        }
    }
    
	private void OnEntryMouseOver() {
        isMouseOver = true;
        UpdateHighlight();
    }

    private void OnEntryMouseOut() {
        isMouseOver = false;
        UpdateHighlight();
    }
    
    private void UpdateHighlight() {
        if (isSelected || isMouseOver) {
            transform.Find("Hover").gameObject.SetActive(true);
        } else {
            transform.Find("Hover").gameObject.SetActive(false);
        }
    }
}
