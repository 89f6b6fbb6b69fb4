/*
 * Shows the visual child of a no-draw marker only while ClientObjectManager exists and its
 * ShowNoDraws flag is set. UpdateVisibility is public so the flag can be applied again.
 */
using UnityEngine;

public class NoDraw : MonoBehaviour
{
    public Transform VisualTrans;

    void Start()
    {
        if(VisualTrans == null)
            VisualTrans = transform.GetChild(0);
        
        UpdateVisibility();
    }

    public void UpdateVisibility()
    {
        if(ClientObjectManager.Instance != null && ClientObjectManager.Instance.ShowNoDraws)
            VisualTrans.gameObject.SetActive(true);
        else
            VisualTrans.gameObject.SetActive(false);
    }
}
