/*
 * Shows an error dialog, or a separate dialog when the error code is "ClientVersion". The dialog's
 * content is kept in static fields so a new CommonUI instance shows the same dialog again in
 * Start. CloseErrorDialog clears the active flag and hides both panels.
 */
using UnityEngine;

public class CommonUI : MonoBehaviour
{
	private static bool isDialogActive;

	private static string activeDialogTitle;

	private static string activeDialogBody;

	private static string activeDialogErrorCode;

	private static string activeDialogCallback;

	public UIPanel ErrorDialog;

	public UIPanel ClientVersionDialog;

	public virtual void Start()
	{
		if (CommonUI.isDialogActive)
		{
			// Reopens a dialog that was still active when the previous instance went away.
			this.ShowDialog(CommonUI.activeDialogTitle, CommonUI.activeDialogBody, CommonUI.activeDialogErrorCode, CommonUI.activeDialogCallback);
		}
	}

	public void ShowDialog(string _title, string _body, string _errorCode, string _closeCallback)
	{
		CommonUI.isDialogActive = true;
		CommonUI.activeDialogTitle = _title;
		CommonUI.activeDialogBody = _body;
		CommonUI.activeDialogErrorCode = _errorCode;
		CommonUI.activeDialogCallback = _closeCallback;
		UIPanel uIPanel = this.ErrorDialog;
		// The ClientVersion panel is used without a title; its title label is never written.
		if (_errorCode == "ClientVersion")
		{
			uIPanel = this.ClientVersionDialog;
		}
		else if (uIPanel.transform.Find("Title/TitleLabel") != null)
		{
			uIPanel.transform.Find("Title/TitleLabel").GetComponent<UILabel>().text = _title;
		}
		uIPanel.transform.Find("BodyLabel").GetComponent<UILabel>().text = _body;
		// The close button sends the message named by _closeCallback, so the caller picks which
		// method runs on close.
		uIPanel.transform.Find("Button").GetComponent<UIButtonMessage>().functionName = _closeCallback;
		uIPanel.gameObject.SetActive(true);
	}

	protected void CloseErrorDialog()
	{
		CommonUI.isDialogActive = false;
		this.ErrorDialog.gameObject.SetActive(false);
		if (this.ClientVersionDialog != null)
		{
			this.ClientVersionDialog.gameObject.SetActive(false);
		}
	}

	private void OnCloseDialog(GameObject _go)
	{
		this.CloseErrorDialog();
	}
}
