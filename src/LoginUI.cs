using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The login screen: takes the user's name and password (or Steam sign-in), shows what the login
/// and game servers answer (news and server list, queue, wait, account link, character list,
/// errors) and sends the user's choices back through ApplicationController and ClientModule.
/// </summary>
public class LoginUI : CommonUI
{
    public UILabel CharacterServerNameLabel;

    public GameObject LoginPanel;
    public UIInput UsernameInput;
    public UIInput PasswordInput;

    public GameObject CreateOrLinkPanel;
    public UIInput EmailInput;
    public UIInput LinkUsernameInput;
    public UIInput LinkPasswordInput;
    public UILabel CreateOrLinkStatusLabel;

    public ServerListWidget ServerList;
    public LoginQueueDialog QueueDialog;
    public LoginWaitDialog WaitDialog;

    public GameObject CharacterPanel;
    public UILabel[] CharacterLabels;
    public UILabel SlotsLabel;
    public UIInput CharacterNameInput;
    public UIPopupList TemplateList;
    public UIToggle ImmortalToggle;
    public ObjectPreviewer Previewer;

    private List<ApplicationController.CharListEntry> characters = new List<ApplicationController.CharListEntry>();
    private List<ApplicationController.PlayerTemplateEntry> startingTemplates;

    public override void Start()
    {
        ApplicationController app = GameObjectSingleton<ApplicationController>.Instance;
        // These callbacks replace any set before, so only the last LoginUI started receives server
        // answers.
        app.ConnectSuccessCallback = OnConnectSuccess;
        app.ConnectFailedCallback = OnConnectFailed;
        app.CharListCallback = OnCharList;
        app.ServerListUpdateCallback = ServerList.OnServerListUpdate;
        app.LoginQueueUpdateCallback = QueueDialog.OnLoginQueueUpdate;
        app.LoginWaitCallback = WaitDialog.OnLoginWaitUpdate;
        app.CreateOrLinkAccountCallback = OnCreateOrLinkAccount;
        app.CreateOrLinkAccountFailureCallback = OnCreateOrLinkAccountFailure;

        ShowPanel(LoginPanel);
        base.Start();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void ShowPanel(GameObject _panel)
    {
        // Exactly one of the four panels is shown; the queue and wait dialogs are always hidden on
        // a change.
        LoginPanel.SetActive(_panel == LoginPanel);
        CreateOrLinkPanel.SetActive(_panel == CreateOrLinkPanel);
        ServerList.gameObject.SetActive(_panel == ServerList.gameObject);
        CharacterPanel.SetActive(_panel == CharacterPanel);
        QueueDialog.gameObject.SetActive(false);
        WaitDialog.gameObject.SetActive(false);
    }

    #region Server callbacks
    private void OnConnectSuccess(string _userId, string _newsMessage)
    {
        ShowPanel(ServerList.gameObject);
        ServerList.SetNews(_newsMessage);
        // A custom server address entered earlier is put back in the server list.
        if (PlayerPrefs.HasKey("customConnectStr"))
        {
            ServerList.CustomServerAddress.value = PlayerPrefs.GetString("customConnectStr");
        }
    }

    private void OnConnectFailed(string _reason, string _errorCode)
    {
        // The link is closed before returning to the login panel.
        GameObjectSingleton<ApplicationController>.Instance.ExitGame(false, false);
        ShowPanel(LoginPanel);
        ShowDialog("Login Failed", _reason, _errorCode, "OnCloseDialog");
    }

    private void OnCreateOrLinkAccount()
    {
        CreateOrLinkStatusLabel.text = "";
        ShowPanel(CreateOrLinkPanel);
    }

    private void OnCreateOrLinkAccountFailure(string _reason)
    {
        CreateOrLinkStatusLabel.text = _reason;
    }

    private void OnCharList(List<ApplicationController.CharListEntry> _charList, List<ApplicationController.PlayerTemplateEntry> _startingTemplates, string _availableImmortalType, int _charSlotsAllowed, int _charSlotsLocked)
    {
        characters = _charList;
        // A null template list becomes empty so the lookups below still work.
        startingTemplates = _startingTemplates ?? new List<ApplicationController.PlayerTemplateEntry>();
        ShowPanel(CharacterPanel);
        // Labels past the character count are hidden; characters past the label count get no
        // label.
        for (int i = 0; i < CharacterLabels.Length; i++)
        {
            bool used = i < characters.Count;
            CharacterLabels[i].gameObject.SetActive(used);
            CharacterLabels[i].text = used ? characters[i].CharacterName : "";
            if (used && characters[i].Appearance != null)
            {
                Previewer.Create(characters[i].CharacterName, characters[i].Appearance);
            }
        }
        // For example, 2 characters, 5 slots and 1 locked shows "2 / 5 (1 locked)".
        SlotsLabel.text = characters.Count + " / " + _charSlotsAllowed + (_charSlotsLocked > 0 ? " (" + _charSlotsLocked + " locked)" : "");

        TemplateList.Clear();
        startingTemplates.ForEach(t => TemplateList.AddItem(t.DisplayName));
        // The first template is selected, or none when the list is empty.
        TemplateList.value = startingTemplates.Count > 0 ? startingTemplates[0].DisplayName : null;
        ImmortalToggle.gameObject.SetActive(!string.IsNullOrEmpty(_availableImmortalType));
        ImmortalToggle.GetComponentInChildren<UILabel>().text = _availableImmortalType;
        // The immortal choice starts off for each new list.
        ImmortalToggle.value = false;

        // Previews the first character, or none when the list is empty.
        ShowCharacter(0);
    }

    private void ShowCharacter(int _index)
    {
        Previewer.HideAll();
        if (_index < characters.Count)
        {
            Previewer.Show(characters[_index].CharacterName);
        }
    }
    #endregion

    #region NGUI handlers
    private void OnLoginClicked(GameObject _go)
    {
        ApplicationController app = GameObjectSingleton<ApplicationController>.Instance;
        app.Username = UsernameInput.value;
        app.Password = PasswordInput.value;
        // A name and password login clears any auth code left from before.
        app.AuthCode = "";
        app.ConnectToLogin();
    }

    private void OnSteamLoginClicked(GameObject _go)
    {
        ApplicationController app = GameObjectSingleton<ApplicationController>.Instance;
        // Steam sign-in clears typed credentials so they are not sent with it.
        app.Username = "";
        app.Password = "";
        app.ConnectToSteam();
    }

    private void OnCreateAccountClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.CreateAccount(EmailInput.value);
    }

    private void OnLinkAccountClicked(GameObject _go)
    {
        GameObjectSingleton<ApplicationController>.Instance.LinkAccount(LinkUsernameInput.value, LinkPasswordInput.value);
    }

    private void OnCharacterClicked(GameObject _go)
    {
        for (int i = 0; i < CharacterLabels.Length && i < characters.Count; i++)
        {
            if (CharacterLabels[i].gameObject == _go)
            {
                ShowCharacter(i);
                // The index sent is the character's position in the server's list.
                GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCharacterSelected(i);
                return;
            }
        }
    }

    private void OnCreateCharacterClicked(GameObject _go)
    {
        ApplicationController.PlayerTemplateEntry template = startingTemplates.Find(t => t.DisplayName == TemplateList.value);
        // Immortal is requested only when the toggle is shown and checked; a template name that
        // matches nothing sends a null id.
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCreateCharacter(CharacterNameInput.value, ImmortalToggle.gameObject.activeSelf && ImmortalToggle.value, template != null ? template.TemplateId : null);
    }

    /// <summary>
    /// Every step after the login panel holds a link to the login or game server, so going back
    /// closes it and resets the session to the login panel.
    /// </summary>
    public void OnBackClicked(GameObject _sender)
    {
        GameObjectSingleton<ApplicationController>.Instance.ExitGame(false, false);
        ShowPanel(LoginPanel);
    }
    #endregion
}
