using UnityEngine;

public class LoginUI : CommonUI
{
    public UILabel CharacterServerNameLabel;

    public void Hide()
    {
    }

    public void OnBackClicked(GameObject _sender)
    {
    }
}
