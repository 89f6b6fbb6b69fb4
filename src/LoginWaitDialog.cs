/*
 * Shows this dialog whenever a login wait update arrives and displays its text; the leave-queue
 * button hands off to LoginUI's back handler.
 */
using UnityEngine;

public class LoginWaitDialog : MonoBehaviour
{
    public UILabel WaitLabel;

    public void OnLoginWaitUpdate(string _waitStr)
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        //set the wait message
        WaitLabel.text = _waitStr;
    }

    public void OnLeaveQueueClicked(GameObject _go)
    {
        LoginUI LoginObj = GameObject.FindObjectOfType<LoginUI>();
        LoginObj.OnBackClicked(_go);
    }
}
