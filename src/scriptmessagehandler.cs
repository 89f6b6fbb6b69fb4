/*
 * Routes named script messages from the server to client handlers that update the hotbar, skills,
 * casting, targeting, dialogs, time of day, chat, map markers, group and conflict state,
 * pathfinding flags, key bindings, land previews and URL opening. The static constructor fills a
 * name-to-handler table once, and HandleMessage looks up each incoming name and passes the payload
 * on unchanged. Each handler casts the ClientMessageData payload to the shape it expects: numbers
 * are read as double and narrowed, and object ids are read as ulong. The state kept across calls
 * is the cached DayNightCycle and the table of land preview cubes keyed by server id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using UnityEngine;

// Handler for various messages that for some reason require Server Side scripts
// to use layers of intermediary to send data to the client for UI updated, which
// are now bypassed for ease of server side scprit design.
public static class ScriptMessageHandler
{
    /// <summary>
    /// Runs once, before the class is first used, so the handler table and the land preview table
    /// both exist before any message or preview call reaches them.
    /// </summary>
    static ScriptMessageHandler()
    {
        // Keys must match the server's message names exactly, case included. A duplicate key would
        // make the initializer throw and stop the class from loading. Handlers declared with an
        // object parameter still fit Action<ClientMessageData>, because a method group may take a
        // base type of the delegate's parameter.
        scriptMessageHandlers = new Dictionary<string, Action<ClientMessageData>>
        {
            {"UpdateUserAction", HandleUpdateUserAction},
            {"SkillList", HandleSkillList},
            {"UpdateSkills", HandleUpdateSkills},
            {"ActivateCooldown", HandleActivateCooldown},
            {"SetActionActivated", HandleSetActionActivated},
            {"StartCasting", HandleStartCasting},
            
            {"SpellPrimed", HandleSpellPrimed},
            {"ClearPrimed", HandleClearPrimed},
            
            {"CancelSpellCast", CancelSpellCast},

            {"ChangeTarget", HandleChangeTarget},
            {"ShowDialog", HandleShowDialog},

            {"TimeUpdate", HandleTimeUpdate},

            {"EnterChat", HandleEnterChat},

            {"OpenURL", HandleOpenURL},

            {"PlayerRunSpeeds", HandleUpdatePlayerRunSpeeds},

            {"SetKarmaState", HandleSetKarmaState},

            {"UpdateChatChannels", HandleUpdateChatChannels},
            {"SetChatChannel", HandleSetChatChannel},

            {"EditObjectTransform", HandleEditObjectTransform},
            {"CancelObjectTransform", HandleCancelObjectTransform},

            {"UpdateMapMarkers", HandleUpdateMapMarkers},

            {"ClearCachedPanelPositions", HandleClearCachedPanelPositions},

            {"SetRTSCameraPosition", HandleSetRTSCameraPosition},

            {"UpdateGroupMembers", HandleUpdateGroupMembers},
            {"ClearGroup", HandleClearGroup},

            {"UpdateMobileConflictStatus", HandleUpdateMobileConflictStatus},
            {"ClearMobileConflicts", HandleClearMobileConflicts},

            {"ConfigurePathfinding", HandleConfigurePathfinding},

            {"SetCustomServerAction", HandleSetCustomServerAction},

            {"AllowMobileFrameDrags", HandleAllowMobileBarDrags},

            {"SetAchievementNotification", HandleSetAchievementNotification},

            {"ShowButtonBar", HandleShowButtonBar},

            {"ShowPvPToggle", HandleShowPvPToggle},

            {"ClearCachedPanelPositionById", HandleClearCachedPanelPositionById},

            {"UpdateLocalLandPreview", HandleUpdateLocalLandPreview},
            {"ClearLocalLandPreview", HandleClearLocalLandPreview},

            {"OpenStore", HandleOpenStore},

            {"OpenDLC", HandleOpenDLC},

            {"ShowWebOverlay", HandleOpenSteamWebOverlay},
        };

        // Starts empty. HandleUpdateLocalLandPreview adds entries and HandleClearLocalLandPreview
        // removes them.
        landPreviews = new Dictionary<string, VisualizerCube>();
    }	

    /// <summary>
    /// Filled only in the static constructor. Nothing here adds or removes entries later, so a name
    /// that is unknown at load time stays unknown.
    /// </summary>
    private static Dictionary<string, Action<ClientMessageData>> scriptMessageHandlers;//Holds the method calls for all of our messages

    /// <summary>
    /// Found lazily by the first TimeUpdate. If the scene has no DayNightCycle it stays null, and
    /// the search runs again on the next message.
    /// </summary>
    static private DayNightCycle timeComp = null;//cached component, used to set a time of day

    //this is where the magic happens. Takes any script messages that are sent.  If we have a method to link it, call it.
    public static void HandleMessage(string _messageName, ClientMessageData _data)
    {
        // A name missing from the table is only logged, so the server can send messages this
        // client does not know about. A handler that throws on a malformed payload is not caught
        // at this point.
        if (scriptMessageHandlers.ContainsKey(_messageName))
        {
            scriptMessageHandlers[_messageName](_data);
        }
        else
        {
            Debug.Log("[ScriptMessageHandler::HandleMessage] No handler for script message " + _messageName);
        }
    }

    //Called to set the available buttons the user has in their action bar.
    static void HandleUpdateUserAction(object _data)
    {
        // Without a local player there is no hotbar to fill, so the whole message is dropped.
        LocalPlayer player = GameObjectSingleton<ApplicationController>.Instance.Player;
        if (player == null)
        {
            return;
        }
        // The payload is an array of per-slot records, and each record is expected to be a
        // dictionary of named fields. A record of any other shape is logged and skipped below.
        var messages = ((ClientMessageData<ClientMessageData[]>) _data).Value;

        foreach (ClientMessageData messageObject in messages)
        {
            var dict = messageObject as ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>;
            if (dict == null)
            {
                Debug.Log("[ScriptMessageHandler::HandleUpdateUserAction] Malformed server user action");
                continue;
            }

            // Keys are converted to strings so fields can be read by name. A key whose value is
            // not a string fails the cast, and two keys with the same text make ToDictionary
            // throw.
            Dictionary<string, ClientMessageData> message = dict.Value
                .ToDictionary(item => (string)item.Key.UntypedValue, item => item.Value);

            int slot = 0;
            if (!message.TryGetValue("Slot", out var tmpmessage))
            {
                Debug.Log("[ScriptMessageHandler::HandleUpdateUserAction] Server user action missing slot");
                continue;
            }
            else
            {
                // The slot arrives as a double and is shifted to zero-based: Slot 1 becomes index
                // 0 and Slot 12 becomes 11. Slot 0 or a negative slot gives an index below zero,
                // and that record is skipped.
                slot = (int) (double) tmpmessage.UntypedValue - 1; // Sent over with 1-based indexing
                if (slot < 0)
                {
                    Debug.Log("[ScriptMessageHandler::HandleUpdateUserAction] Server user action using invalid slot");
                    continue;
                }
            }

            // When ID is absent, id stays null, and further down this clears the slot instead of
            // building an action.
            string id = null;
            if (message.TryGetValue("ID", out tmpmessage))
            {
                id = (string) tmpmessage.UntypedValue;
            }

            // ActionType defaults to an empty string. It is passed to ServerUserAction.Create to
            // choose the action object and is also stored on that object.
            string actionType = "";
            if (message.TryGetValue("ActionType", out tmpmessage))
            {
                actionType = (string) tmpmessage.UntypedValue;
            }
            
            // The cooldown of the action already in the slot is read before the slot is replaced.
            // A redefinition therefore keeps its remaining and total cooldown instead of
            // restarting at zero.
            int cooldown = 0;
            int cooldownFull = 0;
            if(player.HotbarActions[slot] != null)
            {
                cooldown = player.HotbarActions[slot].CooldownRemainingMS;
                cooldownFull = player.HotbarActions[slot].CooldownTotalMS;
            }
            
            // If id is missing we use it as a way to clear a slot
            if (id == null)
            {
                player.HotbarActions[slot] = null;
            }
            else
            {
                // Each optional field below is applied only when its key is present. An absent
                // field keeps whatever Create gave the new action.
                ServerUserAction action = ServerUserAction.Create(actionType);

                action.ServerId = id;
                action.ActionType = actionType;

                if (message.TryGetValue("DisplayName", out tmpmessage))
                {
                    action.DisplayName = (string) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Tooltip", out tmpmessage))
                {
                    action.BaseTooltip = (string) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Icon", out tmpmessage))
                {
                    action.IconSprite = (string) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("IconText", out tmpmessage))
                {
                    action.IconText = (string) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("IconObject", out tmpmessage))
                {
                    // The object id arrives as a double and is truncated to uint.
                    action.IconObject = (uint) (double) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("IconObjectColor", out tmpmessage))
                {
                    // ParseColor reads the colour text starting at character 0.
                    action.IconObjectColor = NGUITools.ParseColor((string) tmpmessage.UntypedValue, 0);
                }

                if (message.TryGetValue("IconObjectHue", out tmpmessage))
                {
                    // Unlike the neighbouring fields, the hue is type-checked first. A non-numeric
                    // hue is ignored instead of failing the cast.
                    if (tmpmessage.UntypedValue is double)
                    {
                        action.IconObjectHue = (int) (double) tmpmessage.UntypedValue;
                    }
                }

                if (message.TryGetValue("IconCount", out tmpmessage))
                {
                    action.IconCount = (uint) (double) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Enabled", out tmpmessage))
                {
                    action.ServerEnabled = (bool) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Locked", out tmpmessage))
                {
                    action.Locked = (bool) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("ServerCommand", out tmpmessage))
                {
                    action.ServerCommand = (string) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("TargetObject", out tmpmessage))
                {
                    // Cast straight to ulong with no double step, so the server has to send this
                    // field as an object id rather than as a number.
                    action.TargetObject = (ulong) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Requirements", out tmpmessage))
                {
                    // When Requirements is present, the list is rebuilt from it, so an empty array
                    // leaves the action with none. When the key is absent, the requirements stay
                    // as Create set them.
                    action.ClearRequirements();

                    ClientMessageData[] requirements = ((ClientMessageData<ClientMessageData[]>) tmpmessage).Value;
                    if (requirements != null && requirements.Length > 0)
                    {
                        foreach (ClientMessageData requirementData in requirements)
                        {
                            ClientMessageData[] requirement =
                                ((ClientMessageData<ClientMessageData[]>) requirementData).Value;
                            // Each requirement must be a [name, value] pair. For example,
                            // ["SomeStat", 20] adds a requirement named SomeStat with value 20.
                            // Entries of any other length are skipped without a log.
                            if (requirement.Length == 2)
                            {
                                action.AddRequirement((string) requirement[0].UntypedValue,
                                    (double) requirement[1].UntypedValue);
                            }
                        }
                    }
                }
                // The cooldown captured before the slot was replaced is copied onto the new action
                // after all other fields are set.
                action.CooldownRemainingMS = cooldown;
                action.CooldownTotalMS = cooldownFull;

                player.HotbarActions[slot] = action;

                // Only elements that show this slot on the current hotbar page are redrawn. A page
                // holds 10 buttons, so on page 2 the element with HotbarIndex 3 maps to slot
                // 2*10+3 = 23 and is refreshed only when slot is 23.
                foreach (UserActionElement element in UserActionElement.AllElements)
                {
                    if (element.AssignedHotbarAction != null)
                    {
                        if (HotbarItemAction.CurrentPage * 10 + element.AssignedHotbarAction.HotbarIndex == slot)
                        {
                            element.UpdateAppearance();
                        }
                    }
                }
            }
        }
    }

    //Handles the sending of the actual list of skills for the player.
    static void HandleSkillList(ClientMessageData _data)
    {
        // Each skill entry is read by position as [name, display name, type, tooltip]. Entries are
        // written into the shared StaticSkillInfo table keyed by name, so a later entry with the
        // same name overwrites an earlier one.
        foreach (ClientMessageData skill in _data.UntypedValue as ClientMessageData[])
        {
            ClientMessageData[] skillitr = skill.UntypedValue as ClientMessageData[];
            if (skillitr != null && skillitr.Length > 0)
            {
                string name = (string) skillitr[0].UntypedValue;
                string displayname = (string) skillitr[1].UntypedValue;
                string type = (string) skillitr[2].UntypedValue;
                string tooltip = (string) skillitr[3].UntypedValue;

                // Every listed skill starts with IsUsable false.
                DestructibleInstance.StaticSkillInfo[name] = new DestructibleInstance.StaticSkillData
                {
                    DisplayName = displayname, SkillType = type, TooltipString = tooltip, IsUsable = false
                };
            }
        }
    }

    /// <summary>
    /// Visits every UI element and calls _action on each server action whose ServerId and
    /// ActionType both match. An element may hold the action directly or inside a HotbarItemAction,
    /// and both forms are checked. An action shown by several elements can therefore be passed to
    /// _action more than once.
    /// </summary>
    static void ForEachMatchingServerAction(string _serverId, string _actionType, Action<ServerUserAction> _action)
    {
        foreach (UserActionElement element in UserActionElement.AllElements)
        {
            if (element != null && element.AssignedAction != null)
            {
                if (element.AssignedAction is HotbarItemAction)
                {
                    HotbarItemAction hotbarAction = (HotbarItemAction) element.AssignedAction;
                    if (hotbarAction.ServerAction != null &&
                        hotbarAction.ServerAction.ServerId == _serverId &&
                        hotbarAction.ServerAction.ActionType == _actionType)
                    {
                        _action(hotbarAction.ServerAction);
                    }
                }

                else if (element.AssignedAction is ServerUserAction)
                {
                    ServerUserAction action = (ServerUserAction) element.AssignedAction;
                    if (action.ServerId == _serverId && action.ActionType == _actionType)
                    {
                        _action(action);
                    }
                }
            }
        }
    }

    //This puts the visual cooldown state on the button.
    static void HandleActivateCooldown(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }
        // Payload order is [action type, server id, cooldown seconds].
        var messageDatas = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        string type = (string)messageDatas[0].UntypedValue;
        string serverId = (string)messageDatas[1].UntypedValue;
        double cooldownDuration = (double)messageDatas[2].UntypedValue;

        // Seconds become milliseconds, for example 1.5 gives 1500. Only the remaining time is set,
        // and CooldownTotalMS is left as it was.
        ForEachMatchingServerAction(serverId, type, (item) => { item.CooldownRemainingMS = (int)(cooldownDuration * 1000); });
    }

    //This handles the visual spellcast state on the button.
    static void HandleSetActionActivated(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }

        // Payload order is [action type, server id, activated flag]. The flag is written to every
        // matching action.
        var messageDatas = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        string type = (string) messageDatas[0].UntypedValue;
        string serverId = (string) messageDatas[1].UntypedValue;
        bool isActivated = (bool) messageDatas[2].UntypedValue;

        ForEachMatchingServerAction(serverId, type, (item) => { item.Activated = isActivated; });
    }

    //This starts casting when the server decides it's time.
    static void HandleStartCasting(object _data)
    {
        // The payload is a bare duration sent as a double and narrowed to float for the input
        // controller.
        double duration = (double) ((ClientMessageData) _data).UntypedValue;
        InputController.Instance.StartCasting((float) duration);
    }

    //This handles updating the skill bonuses onto players.
    static void HandleUpdateSkills(object _data)
    {
        // Each entry is [skill, value, bonus, cost, max] with an optional sixth field that holds a
        // mobile id. Entries with fewer than five fields are skipped.
        ClientMessageData[] messageDatas = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        if (messageDatas != null)
        {
            foreach (ClientMessageData messageData in messageDatas)
            {
                ClientMessageData[] dataSet = (ClientMessageData[]) messageData.UntypedValue;
                if (dataSet != null && dataSet.Length >= 5)
                {
                    string skill = (string) dataSet[0].UntypedValue;
                    double value = (double) dataSet[1].UntypedValue;
                    double bonus = (double) dataSet[2].UntypedValue;
                    double cost = (double) dataSet[3].UntypedValue;
                    double max = (double) dataSet[4].UntypedValue;

                    MobileInstance mobileInstance = null;
                    // Exactly six fields targets the mobile with that id. Five fields, or more
                    // than six, targets the local player. If the lookup finds no mobile, the entry
                    // is ignored.
                    if (dataSet.Length == 6)
                    {
                        ulong mobileId = (ulong) dataSet[5].UntypedValue;
                        mobileInstance = ClientObjectManager.Instance.GetMobileObjectById(mobileId);
                    }
                    else
                    {
                        mobileInstance = GameObjectSingleton<ApplicationController>.Instance.Player;
                    }

                    if (mobileInstance != null)
                    {
                        mobileInstance.SetSkillValue(skill, value, bonus, cost, max);
                    }
                }
            }
        }
    }

    //Handles setting the primed ability state on the player.
    static void HandleSpellPrimed(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }
        var values = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        // With fewer than three values the primed state is left as it was.
        if (values != null && values.Length >= 3)
        {
            string primedSpell = (string) values[0].UntypedValue; // Name of the server action primed
            string primedSpellType = (string) values[1].UntypedValue; // Type of GUI element binding with the server action
            double guiIndex = (double) values[2].UntypedValue; // Index of the action's button on the GUI in hotbar order, 0-indexed
            GameObjectSingleton<ApplicationController>.Instance.Player.HandleSpellPrimed(primedSpell, primedSpellType,
                guiIndex);
        }
    }

    //Handles clearing the primed ability state on the player.
    static void HandleClearPrimed(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }
        GameObjectSingleton<ApplicationController>.Instance.Player.HandleClearPrimed();
    }
    
    //Cancels the player's spellcast during cast time.
    static void CancelSpellCast(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }
        
        // Stops the cast and also drops any pending target request, so a target pick does not
        // outlive the cancelled cast.
        InputController.Instance.StopCasting();
        GameObjectSingleton<ApplicationController>.Instance.InputController.CancelTargetRequest();
    }

    //Handles changing the player's target.
    static void HandleChangeTarget(object _data)
    {
        // A null payload clears the current target.
        if (_data == null)
        {
            InputController.Instance.SetCurrentTarget(null);
            return;
        }
        
        ulong targetId = (ulong) ((ClientMessageData) _data).UntypedValue;
        // If the id matches no known object, the lookup result is passed on as it is, and the
        // target is cleared when that result is null.
        DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(targetId);
        InputController.Instance.SetCurrentTarget(dynamicObject);
    }

    //This allows for the triggering of the custom dialog box.
    //DialogIds need to be unique from any other dialog, but can be any string passed by the server.
    //Each time we call this, we will make a separate dialog, all spawned from TwoButtonDialog.
    //A dialog id always begins with targetId to make it even more unique if another script adds a dialog with that name
    static void HandleShowDialog(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player == null)
        {
            return;
        }

        // Payload is [target id, dialog id, title, message, button 1, button 2]. With fewer than
        // six values no dialog is shown.
        ClientMessageData[] values = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        if (values != null && values.Length >= 6)
        {
            ulong targetId = (ulong) values[0].UntypedValue;
            string dialogId = (string) values[1].UntypedValue;
            string title = (string) values[2].UntypedValue;
            string message = (string) values[3].UntypedValue;
            string button1 = (string) values[4].UntypedValue;
            string button2 = (string) values[5].UntypedValue;

            // The panel key joins the two ids with no separator, for example target 42 and dialog
            // "Quit" give "42Quit".
            string uniqueIdString = targetId.ToString() + dialogId;
            FloatingPanel untypedPanel =
                FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.TwoButtonDialogPrefab,
                    uniqueIdString);
            TwoButtonDialog dialog = untypedPanel as TwoButtonDialog;
            // The target id and dialog id are handed to the dialog so that DialogCallback gets
            // them back and can route the reply to the same script object.
            dialog.Initialize(DialogCallback, targetId, dialogId, title, message, button1, button2);
        }
    }

    //Generic callback to return any dialog box results to the server during script handling.
    //players will not know which target they are getting info back for since thats never shown to anyone.
    private static void DialogCallback(ulong targetId, string dialogId, int buttonResult)
    {
        // Sends a command such as "dialogResult Quit 1" to the target object, where the last word
        // is the index of the pressed button. The dialog id is inserted exactly as received.
        GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand(
            "dialogResult " + dialogId + " " + buttonResult, targetId);
    }

    //Server side tries to update the day/night cycle settings when it needs to.
    //Allows for forcibly setting the client's time on the day/night cycle.
    static void HandleTimeUpdate(object _data)
    {
        // The scene lookup happens once and is then reused from timeComp.
        if (timeComp == null)
        {
            timeComp = GameObject.FindObjectOfType<DayNightCycle>();
        }

        if (timeComp == null)
        {
            return;
        }

        ClientMessageData[] values = ((ClientMessageData<ClientMessageData[]>) _data).Value;

        // The first value, the current time in seconds, is always applied.
        timeComp.currentTimeSecs = (double) values[0].UntypedValue;

        // Day and night durations are applied only together, when at least three values arrive.
        // For example, [300, 600, 300] sets all three, while [300, 600] sets only the current
        // time.
        if (values.Length >= 3)
        {
            timeComp.dayDurationSecs = (double) values[1].UntypedValue;
            timeComp.nightDurationSecs = (double) values[2].UntypedValue;
        }

        // The sunrise transition speed is read only when exactly four values are sent.
        if (values.Length == 4)
        {
            timeComp.sunriseTransitionSpeed = (double) values[3].UntypedValue;
        }

    }

    //Lets the server make the player talk on chat without doing it themselves.
    static void HandleEnterChat(object _data)
    {
        // The text is typed into the chat window as if the player had entered it.
        string textToEnter = (string) ((ClientMessageData) _data).UntypedValue;
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.EnterChat(textToEnter);
    }

    //Opens a URL provided by the server.
    static void HandleOpenURL(object _data)
    {
        string url = (string) ((ClientMessageData) _data).UntypedValue;
        // Only absolute http or https URLs are opened. Anything else is logged and dropped.
        if (!IsWebUrl(url))
        {
            Debug.Log("[ScriptMessageHandler::HandleOpenURL] Ignoring URL that is not http or https");
            return;
        }

        Application.OpenURL(url);
    }

    /// <summary>
    /// Returns true only when the text parses as an absolute URI with the http or https scheme. A
    /// relative path or any other scheme, such as file, returns false.
    /// </summary>
    private static bool IsWebUrl(string url)
    {
        Uri uri;
        return !string.IsNullOrEmpty(url)
            && Uri.TryCreate(url, UriKind.Absolute, out uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    //The server made it so you can runwalk on a server and it sends that to the client via a set.
    static void HandleUpdatePlayerRunSpeeds(object _data)
    {
        ClientMessageData[] messageDatas = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        if (messageDatas != null && messageDatas.Length > 0)
        {
            // The whole array replaces the valid run speeds, with each double narrowed to float. A
            // null or empty list keeps the old speeds.
            LocalPlayer.ValidRunSpeeds = messageDatas.Select(item => (float) (double) item.UntypedValue).ToArray();
        }
    }

    //The server sets the karma state shown by the PVP toggle button, or its initial value if the button doesn't exist yet.
    static void HandleSetKarmaState(object _data)
    {
        string karmaState = (string) ((ClientMessageData) _data).UntypedValue;

        if (KarmaToggleButton.Instance != null)
        {
            KarmaToggleButton.Instance.SetKarmaState(karmaState);
        }
        else
        {
            KarmaToggleButton.InitialValue = karmaState;
        }
    }

    //This handles updating the channel menu with a passed List of Channels.
    //Note the one in ChatChannelSelector is just Name,Command combined for channeling.
    static void HandleUpdateChatChannels(object _data)
    {
        if (ChatChannelSelector.Instance == null)
        {
            Debug.LogWarning("HandleUpdateChatChannels called before ChatChannelSelector Start was called");
            return;
        }

        ClientMessageData[] data = ((ClientMessageData<ClientMessageData[]>) _data).Value;

        // An empty payload still calls UpdateChannelList, but with an empty array.
        List<ChatChannelSelector.ChatChannel> channels = new List<ChatChannelSelector.ChatChannel>();
        if (data.Length > 0)
        {
            foreach (ClientMessageData channel in data)
            {
                ClientMessageData[] channelData = ((ClientMessageData<ClientMessageData[]>) channel).Value;
                // Only [name, command] pairs are kept. Entries of any other length are skipped
                // without a log.
                if (channelData.Length == 2)
                {
                    string name = (string) channelData[0].UntypedValue;
                    string command = (string) channelData[1].UntypedValue;
                    channels.Add(new ChatChannelSelector.ChatChannel {Name = name, Command = command});
                }
            }
        }

        ChatChannelSelector.Instance.UpdateChannelList(channels.ToArray());
    }

    static void HandleSetChatChannel(object _data)
    {
        string channel = (string) ((ClientMessageData) _data).UntypedValue;
        // A null channel name, or a selector that does not exist yet, is ignored.
        if (channel != null && ChatChannelSelector.Instance != null)
        {
            ChatChannelSelector.Instance.ChangeChannel(channel);
        }
    }
    
    private static void HandleEditObjectTransform(object _data)
    {
        ClientMessageData[] messageData = ((ClientMessageData<ClientMessageData[]>)_data).Value;
        if (messageData.Length != 4)
        {
            Debug.Log("[ScriptMessageHandler::HandleEditObjectTransform] Invalid parameters to EditObjectTransform message.");
        }

        // Payload is [target id, sender script hash, parameter string, camera flag]. The camera
        // flag is optional and defaults to false.
        ulong targetId = (ulong)messageData[0].UntypedValue;
        ulong senderScriptHash = (ulong)messageData[1].UntypedValue;
        string params_ = (string)messageData[2].UntypedValue;
        bool clientNeedsCameraEnabled = false;
        if (messageData.Length > 3)
        {
            clientNeedsCameraEnabled = (bool)messageData[3].UntypedValue;
        }

        ClientObjectTransformEditor editor = GameObjectSingleton<ApplicationController>.Instance.GameUI.ClientObjectTransformEditorParent;
        DynamicObject obj = ClientObjectManager.Instance.GetDynamicObjectById(targetId);
        // Nothing happens unless both the editor and the target object exist. The editor is
        // activated before BeginTransform so that it is live when the edit starts.
        if (editor != null && obj != null)
        {
            editor.gameObject.SetActive(true);
            editor.BeginTransform(obj, senderScriptHash, params_, clientNeedsCameraEnabled);
        }
    }

    private static void HandleCancelObjectTransform(object _data)
    {
        // Ends the edit in progress as cancelled, without notice, according to the two flags.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.ClientObjectTransformEditorParent.CompleteTransform(true, true); // virtuallyCancelled, silentCancel
    }

    private static void HandleUpdateMapMarkers(object _data)
    {
        ClientMessageData[] messageData = ((ClientMessageData<ClientMessageData[]>) _data).Value;

        // The marker list is rebuilt from scratch, so markers missing from the message disappear.
        // A null payload clears them all.
        List<MapIconEntry> markers = new List<MapIconEntry>();
        if (messageData != null)
        {
            foreach (ClientMessageData messageObject in messageData)
            {
                MapIconEntry entry = new MapIconEntry();

                var dict = messageObject as ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>;
                if (dict == null)
                {
                    Debug.Log("[ScriptMessageHandler::HandleUpdateMapMarkers] Malformed server map marker");
                    continue;
                }

                Dictionary<string, ClientMessageData> message = dict.Value
                    .ToDictionary(item => (string) item.Key.UntypedValue, item => item.Value);
                
                ClientMessageData tmpmessage;
                // Icon and Location are required. A marker that lacks either, or has the wrong
                // type, is logged and skipped. The remaining fields are type-checked and fall back
                // to defaults.
                if (!message.TryGetValue("Icon", out tmpmessage) || !(tmpmessage.UntypedValue is string))
                {
                    Debug.Log("[ScriptMessageHandler::HandleUpdateMapMarkers] Malformed server map marker");
                    continue;
                }
                else
                {
                    entry.SpriteName = (string) tmpmessage.UntypedValue;
                }

                if (!message.TryGetValue("Location", out tmpmessage) || !(tmpmessage.UntypedValue is Vec3))
                {
                    Debug.Log("[ScriptMessageHandler::HandleUpdateMapMarkers] Malformed server map marker");
                    continue;
                }
                else
                {
                    Vec3 pos = (Vec3) tmpmessage.UntypedValue;
                    // The server Vec3 is converted into a 2D client map position.
                    entry.Location = UnityUtil.ConvertToClientPos2(pos);
                }

                if (message.TryGetValue("Tooltip", out tmpmessage) && (tmpmessage.UntypedValue is string))
                {
                    entry.Tooltip = (string) tmpmessage.UntypedValue;
                }

                // Both visibility flags default to true, so a marker appears on the map and the
                // minimap unless the message says otherwise.
                entry.MapVisibility = true;
                if (message.TryGetValue("MapVisibility", out tmpmessage) && (tmpmessage.UntypedValue is bool))
                {
                    entry.MapVisibility = (bool) tmpmessage.UntypedValue;
                }

                entry.MinimapVisibility = true;
                if (message.TryGetValue("MinimapVisibility", out tmpmessage) && (tmpmessage.UntypedValue is bool))
                {
                    entry.MinimapVisibility = (bool) tmpmessage.UntypedValue;
                }

                // Width and Height are truncated to int, for example 24.9 becomes 24. When absent,
                // they keep MapIconEntry's own defaults.
                if (message.TryGetValue("Width", out tmpmessage) && (tmpmessage.UntypedValue is double))
                {
                    entry.Width = (int) (double) tmpmessage.UntypedValue;
                }

                if (message.TryGetValue("Height", out tmpmessage) && (tmpmessage.UntypedValue is double))
                {
                    entry.Height = (int) (double) tmpmessage.UntypedValue;
                }

                markers.Add(entry);
            }
        }

        // The array is stored on GameUI whether or not a minimap exists. The minimap receives the
        // new list only when its instance is present.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.MapMarkers = markers.ToArray();

        if (Minimap.Instance != null)
        {
            Minimap.Instance.UpdateMarkers(GameObjectSingleton<ApplicationController>.Instance.GameUI.MapMarkers);
        }
    }

    private static void HandleClearCachedPanelPositions(object _data)
    {
        FloatingPanelManager.Instance.ClearCachedPanelPositions();
    }

    private static void HandleSetRTSCameraPosition(object _data)
    {
        // The payload is a server-space Vec3, converted to client space before the camera jumps.
        Vec3 clientPos = (Vec3) ((ClientMessageData) _data).UntypedValue;

        // Turns god view on if it is off. The jump happens only if god view is on afterwards, so a
        // toggle that did not take effect leaves the camera where it was.
        if (!ToggleGodView.IsOn)
        {
            new ToggleGodView().Execute();
        }
        
        if (ToggleGodView.IsOn)
        {
            RtsCamera.Instance.JumpTo(UnityUtil.ConvertToClientPos(clientPos));
        }
    }

    private static void HandleUpdateGroupMembers(object _data)
    {
        // The list is cleared first, so the message fully replaces the group, and an empty payload
        // leaves it empty. The player is used without a null check.
        GameObjectSingleton<ApplicationController>.Instance.Player.GroupMembers.Clear();

        ClientMessageData[] messageData = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        if (messageData != null && messageData.Length > 0)
        {
            foreach (ClientMessageData data in messageData)
            {
                ulong id = (ulong) data.UntypedValue;
                GameObjectSingleton<ApplicationController>.Instance.Player.GroupMembers.Add(id);
            }
        }
    }

    private static void HandleClearGroup(object _data)
    {
        GameObjectSingleton<ApplicationController>.Instance.Player.GroupMembers.Clear();
    }

    private static void HandleUpdateMobileConflictStatus(object _data)
    {
        ClientMessageData[] messageData = ((ClientMessageData<ClientMessageData[]>) _data).Value;
        // Payload is [conflict id, type, optional duration]. With fewer than two values the
        // message is ignored.
        if (messageData.Length >= 2)
        {
            ulong conflictId = (ulong) messageData[0].UntypedValue;
            string conflictType = null;
            if (messageData.Length >= 2)
            {
                conflictType = (string) messageData[1].UntypedValue;
            }

            float conflictDuration = 0.0f;
            if (messageData.Length >= 3)
            {
                conflictDuration = (float) (double) messageData[2].UntypedValue;
            }

            if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
            {
                // A null or empty type removes the conflict. Any other type adds the entry or
                // replaces it.
                if (conflictType == null || conflictType == "")
                {
                    GameObjectSingleton<ApplicationController>.Instance.Player.Conflicts.Remove(conflictId);
                }
                else
                {
                    LocalPlayer.ConflictStatus status = new LocalPlayer.ConflictStatus();
                    // Expiry is an absolute game time: at Time.time 100 with a duration of 30, it
                    // expires at 130. With no duration it is set to the current time.
                    status.ExpirationTime = Time.time + conflictDuration;
                    status.Type = conflictType;
                    GameObjectSingleton<ApplicationController>.Instance.Player.Conflicts[conflictId] = status;
                }
            }
        }
    }

    private static void HandleClearMobileConflicts(object _data)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.Player != null)
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.Conflicts.Clear();
        }
    }

    private static void HandleConfigurePathfinding(object _data)
    {
        // Codes are compared exactly, case included, and unknown codes do nothing. The allow flag,
        // the force flag and the mobile-target flag are separate fields, so each pair of codes
        // changes only its own field.
        string configCode = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(configCode))
        {
            return;
        }

        if (configCode == "DisablePathfinding")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding = false;
            return;
        }

        if (configCode == "EnablePathfinding")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFinding = true;
            return;
        }
        
        if (configCode == "ForcePathfindingEnabled")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding = true;
            return;
        }
        
        if (configCode == "ForcePathfindingDisabled")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerForceEnablePathfinding = false;
            return;
        }
        
        if (configCode == "DisablePathToMobile")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget = false;
            return;
        }
        
        if (configCode == "EnablePathToMobile")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowPathFindToMobileTarget = true;
            return;
        }
    }

    private static void HandleSetCustomServerAction(object _data)
    {
        string data = ((ClientMessageData<string>) _data).Value;

        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        
        // DefaultKeyName, CurrentKeyMappingString, KeyDisplayName
        string[] dataParts = data.Split(',');
        // Needs at least three comma-separated parts, and any parts after the third are ignored.
        // For example, "A,B,C" maps the default key A to B and gives it the display name C.
        if (dataParts == null || dataParts.Length < 3)
        {
            return;
        }

        // KeySettings
        GameObjectSingleton<ApplicationController>.Instance.InputController.SetKeyMappingFromServer(dataParts[0], dataParts[1]);
        // Both calls use the first part, the default key name, to find the binding.
        GameObjectSingleton<ApplicationController>.Instance.InputController.SetKeyBindNameFromServer(dataParts[0], dataParts[2]);
    }

    private static void HandleAllowMobileBarDrags(object _data)
    {
        string data = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        // Only the exact lowercase strings true and false change the flag. Any other text leaves
        // it unchanged.
        if (data == "true")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowMobileBarDrags = true;
            return;
        }

        if (data == "false")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.ServerAllowMobileBarDrags = false;
            return;
        }
    }

    private static void HandleSetAchievementNotification(object _data)
    {
        // A true payload adds the achievement notification to the button bar, and false clears it.
        bool data = ((ClientMessageData<bool>) _data).Value;
        if (data)
        {
            ButtonBar.Instance.AddAchievementNotification();
        }
        else
        {
            ButtonBar.Instance.ClearAchievementNotification();
        }
    }

    private static void HandleShowButtonBar(object _data)
    {
        bool data = ((ClientMessageData<bool>) _data).Value;
        // The button bar's GameObject is shown or hidden directly by the flag.
        ButtonBar.Instance.gameObject.SetActive(data);
    }

    private static void HandleShowPvPToggle(object _data)
    {
        bool data = ((ClientMessageData<bool>) _data).Value;
        // The PvP toggle's GameObject is shown or hidden directly by the flag, with no null check
        // on the instance.
        KarmaToggleButton.Instance.gameObject.SetActive(data);
    }
    
    private static void HandleClearCachedPanelPositionById(object _data)
    {
        string panelId = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(panelId))
        {
            return;
        }
        
        FloatingPanelManager.Instance.ClearCachedPanelPositionById(panelId);
    }

    /// <summary>
    /// Preview cubes keyed by the server's id. Each cube lives until HandleClearLocalLandPreview
    /// destroys it and removes the id.
    /// </summary>
    private static Dictionary<string, VisualizerCube> landPreviews;
    private static void HandleUpdateLocalLandPreview(object _data)
    {
        ClientMessageData[] dataArray = ((ClientMessageData<ClientMessageData[]>) _data).Value;

        if (dataArray == null)
        {
            return;
        }

        // Payload is [id, colour, minZ, minX, maxZ, maxX, vertical offset], with Z before X in
        // each pair. With fewer than seven values the message is ignored.
        if (dataArray.Length < 7)
        {
            return;
        }

        string id = ((ClientMessageData<string>)dataArray[0]).Value;
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        string colorString = ((ClientMessageData<string>)dataArray[1]).Value;

        float minZ = (float)((ClientMessageData<double>)dataArray[2]).Value;
        float minX = (float)((ClientMessageData<double>)dataArray[3]).Value;
        float maxZ = (float)((ClientMessageData<double>)dataArray[4]).Value;
        float maxX = (float)((ClientMessageData<double>)dataArray[5]).Value;
        float requestedCenterY = (float)((ClientMessageData<double>)dataArray[6]).Value;

        //div 2
        float cubeCenterX = (minX >= maxX) ? maxX + (minX - maxX) / 2 : minX + (maxX - minX) / 2;
        // The centre is the midpoint whichever bound is larger. For example, minX 10 and maxX 4
        // give 4 + 6/2 = 7.
        float cubeCenterZ = (minZ >= maxZ) ? maxZ + (minZ - maxZ) / 2 : minZ + (maxZ - minZ) / 2;
        // Ground height is sampled only at the centre, so the whole box uses that single height.
        float staticY = UnityUtil.GetStaticSurfaceY(new Vector3(cubeCenterX, 0, cubeCenterZ));

        bool createdNew = true;

        // A cube is spawned only for an id not seen before. Later messages with the same id
        // reshape the existing cube.
        if (!landPreviews.ContainsKey(id))
        {
            GameObject landPrevSpawned = GameObject.Instantiate(GameObjectSingleton<ApplicationController>.Instance.GameUI.VisualizerCubePrefab, Vector3.zero, new Quaternion());
            landPreviews[id] = landPrevSpawned.GetComponent<VisualizerCube>();
            createdNew = false;
        }

        // Eight corners: four at staticY + requestedCenterY and four at staticY -
        // requestedCenterY, so the box reaches that far above and below the ground. For example,
        // ground 5 with offset 2 gives y 7 and y 3.
        landPreviews[id].Points = new Vector3[]
        {
                        
            //points
            new Vector3(minX, staticY + requestedCenterY, minZ),
            new Vector3(maxX, staticY + requestedCenterY, minZ),
            new Vector3(maxX, staticY + requestedCenterY,maxZ),
            new Vector3(minX, staticY + requestedCenterY, maxZ),
                        
            //and ypos for moar size/make it 3D
            new Vector3(minX, staticY - requestedCenterY, minZ),
            new Vector3(maxX, staticY - requestedCenterY,minZ),
            new Vector3(maxX, staticY - requestedCenterY, maxZ),
            new Vector3(minX, staticY - requestedCenterY, maxZ)

        };

        Color finalColor;

        finalColor = NGUITools.ParseColor(colorString, 0);
        // Alpha is forced to 0.2, so the box is see-through whatever alpha the colour string
        // carried.
        landPreviews[id].CubeColor = new Color(finalColor.r, finalColor.g, finalColor.b, 0.2f);

        if (createdNew)
        {
            landPreviews[id].Refresh();
        }
    }

    private static void HandleClearLocalLandPreview(object _data)
    {
        string id = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // Unknown ids are ignored, so repeating a clear for the same id does nothing.
        if (!landPreviews.ContainsKey(id))
        {
            return;
        }

        // The cube's GameObject is destroyed before its id is removed, so no table entry is left
        // pointing at a live cube.
        GameObject.Destroy(landPreviews[id].gameObject);
        landPreviews.Remove(id);
    }

    private static void HandleOpenStore(object _data)
    {
        string panelId = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(panelId))
        {
            return;
        }

        // A non-empty panel id is passed straight to the in-game store panel.
        GameObjectSingleton<ApplicationController>.Instance.GameUI.InGameStorePanel.OpenStore(panelId);
    }

    //The DLC browser panel is no longer used, so this message is ignored.
    private static void HandleOpenDLC(object _data)
    {
        string panelId = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(panelId))
        {
            return;
        }
    }
	
    private static void HandleOpenSteamWebOverlay(object _data)
    {
        string url = ((ClientMessageData<string>) _data).Value;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // Applies the same http/https check as HandleOpenURL, then opens the URL with
        // Application.OpenURL.
        if (!IsWebUrl(url))
        {
            Debug.Log("[ScriptMessageHandler::HandleOpenSteamWebOverlay] Ignoring URL that is not http or https");
            return;
        }
        
        Application.OpenURL(url);
    }
}
