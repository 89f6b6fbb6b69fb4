/*
 * Shows the end-user agreement until it has been accepted for the current version. Acceptance is
 * stored in PlayerPrefs under "EulaAccepted", and the panel hides itself on Start when the stored
 * value matches c_eulaVersion. The link handlers open external pages in the system browser.
 */
using UnityEngine;

public class EULAPanel : MonoBehaviour
{
	private static readonly string c_eulaVersion = "3.0";

	private int curPage;

	/// <summary>
	/// Acceptance counts only for the exact version string, so changing c_eulaVersion makes the
	/// panel show again even for players who accepted an earlier value.
	/// </summary>
	public static bool EULAAccepted => PlayerPrefs.HasKey("EulaAccepted") && PlayerPrefs.GetString("EulaAccepted") == c_eulaVersion;

	private void Start()
	{
		if (EULAAccepted)
		{
			base.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
	}

	private void OnAcceptClicked()
	{
		PlayerPrefs.SetString("EulaAccepted", c_eulaVersion);
		base.gameObject.SetActive(false);
	}

	private void OnEulaClicked()
	{
		Application.OpenURL("https://www.game.example/terms-and-conditions/");
	}

	private void OnPrivacyClicked()
	{
		Application.OpenURL("https://www.game.example/privacy-policy/");
	}

	private void OnCommunityClicked()
	{
		Application.OpenURL("https://www.game.example/rules-of-conduct");
	}
}
