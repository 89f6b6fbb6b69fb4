using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtil;
using MessageCore;
using ShardsXML;
using ShardsMessages;
using ShardsMessages.ClientToRegion;
using ShardsMessages.LoginToClient;
using ShardsMessages.RegionToClient;
using ShardsMessages.SharedClientMessages;
using ShardsMessages.ClientToLogin;
using UnityEngine;
using Client.Commerce;
using EasyAntiCheat.Client;

public class ClientModule : MessageModule
{
	public static List<string> messageNamespaces = new List<string>()
	{
		"Client",
		"ClientLogin",
		"LoginShared",
	};

    public bool IsTransferring;

    public ClientModule(MessageSystem _messageSystem)
        : base(_messageSystem, "client", messageNamespaces)
    {
        // Authentication / Login Messages
        RegisterHandler(ShardsMessages.SharedClientMessages.LoginFailedMessage.MessageName, HandleRegionLoginFailedMessage);
        RegisterHandler(CharacterListMessage.MessageName, HandleCharacterListMessage);
        RegisterHandler(TransferRegionMessage.MessageName, HandleTransferRegionMessage);
        RegisterHandler(LoginWaitMessage.MessageName, HandleLoginWaitMessage);

        // Gameplay Messages
        RegisterHandler(WorldStateMessage.MessageName, HandleWorldStateMessage);
        RegisterHandler(IncomingChatMessage.MessageName, HandleIncomingChatMessage);
        RegisterHandler(SystemMessage.MessageName, HandleSystemMessage);
        RegisterHandler(ObjectUpdateMessage.MessageName, HandleObjectUpdateMessage);
        RegisterHandler(ObjectEventMessage.MessageName, HandleObjectEventMessage);
        RegisterHandler(PermanentObjectStateUpdateMessage.MessageName, HandlePermanentObjectStateUpdateMessage);
        RegisterHandler(OpenContainerMessage.MessageName, HandleOpenContainerMessage);
        RegisterHandler(ShardsMessages.RegionToClient.CloseContainerMessage.MessageName, HandleCloseContainerMessage);
        RegisterHandler(IncomingScriptClientMessage.MessageName, HandleIncomingScriptClientMessage);
        RegisterHandler(RequestClientTargetMessage.MessageName, HandleRequestClientTargetMessage);
        RegisterHandler(OpenDynamicWindowMessage.MessageName, HandleOpenDynamicWindowMessage);
        RegisterHandler(CloseDynamicWindowMessage.MessageName, HandleCloseDynamicWindowMessage);
        RegisterHandler(OpenHtmlWindowMessage.MessageName, HandleOpenHtmlWindowMessage);
        RegisterHandler(CloseHtmlWindowMessage.MessageName, HandleCloseHtmlWindowMessage);
        RegisterHandler(ExecuteJavascriptMessage.MessageName, HandleExecuteJavascriptMessage);
        RegisterHandler(ContextMenuItemsMessage.MessageName, HandleContextMenuItemsMessage);
        RegisterHandler(OpenCustomContextMenuMessage.MessageName, HandleOpenCustomContextMenuMessage);
        RegisterHandler(ChangeAttachedObjectMessage.MessageName, HandleChangeAttachedObjectMessage);
        RegisterHandler(TransferInitiatedMessage.MessageName, HandleTransferInitiatedMessage);
        RegisterHandler(TransferFailedMessage.MessageName, HandleTransferFailedMessage);

        // In Game Store Messages
        RegisterHandler(InGameStorePurchaseItemResponseMessage.MessageName, HandleInGameStorePurchaseItemResponseMessage);
        RegisterHandler(InGameStorePurchaseGemsResponseMessage.MessageName, HandleInGameStorePurchaseGemsResponseMessage);
        RegisterHandler(InGameStoreGetUserDataResponseMessage.MessageName, HandleInGameStoreGetUserDataResponseMessage);
        RegisterHandler(InGameStoreGetSectionsResponseMessage.MessageName, HandleInGameStoreGetSectionsResponseMessage);
        RegisterHandler(InGameStoreGetItemsForSectionResponseMessage.MessageName, HandleInGameStoreGetItemsForSectionResponseMessage);
        RegisterHandler(InGameStoreGetGemCostsResponseMessage.MessageName, HandleInGameStoreGetGemCostsResponseMessage);
        RegisterHandler(InGameStoreFinalizeGemPurchaseResponseMessage.MessageName, HandleInGameStoreFinalizeGemPurchaseResponseMessage);
        RegisterHandler(InGameStoreRedeemPromoKeyResponseMessage.MessageName, HandleInGameStoreRedeemPromoKeyResponseMessage);
        RegisterHandler(InGameStoreGetSubscriptionCostsResponseMessage.MessageName, HandleInGameStoreGetSubscriptionCostsResponseMessage);
        RegisterHandler(InGameStorePurchaseSubscriptionResponseMessage.MessageName, HandleInGameStorePurchaseSubscriptionResponseMessage);
        RegisterHandler(InGameStoreFinalizeSubscriptionPurchaseResponseMessage.MessageName, HandleInGameStoreFinalizeSubscriptionPurchaseResponseMessage);

        // ServerList Messages
        RegisterHandler(ServerListMessage.MessageName, HandleServerListUpdate);

       // Client login to client messages
        RegisterHandler(LoginSuccessMessage.MessageName, HandleLoginSuccessMessage);
        RegisterHandler(ShardsMessages.LoginToClient.LoginFailedMessage.MessageName, HandleLoginFailedMessage);
        RegisterHandler(ServerSelectResponseMessage.MessageName, HandleServerSelectResponseMessage);
        RegisterHandler(LoginQueueUpdateMessage.MessageName, HandleLoginQueueUpdateMessage);
        RegisterHandler(LoginLinkOrCreateAccountMessage.MessageName, HandleLoginLinkOrCreateAccountMessage);
        RegisterHandler(LoginLinkAccountFailedMessage.MessageName, HandleLoginLinkAccountFailedMessage);

        // EAC Messages
        InitEAC();
    }

    private void InitEAC()
    {
        EasyAntiCheat.Client.Hydra.Runtime.ConnectionReset();
        if (!EasyAntiCheat.Client.Hydra.Runtime.IsActive())
        {
            Debug.Log("EAC is NOT active, make sure to launch the game using the EAC launcher");
            return;
        }
        Debug.Log("Listening for EAC messages from the server");
        RegisterHandler(ShardsMessages.RegionToClient.ServerEACMessage.MessageName, HandleServerEACMessage);
    }

    private void HandleServerEACMessage(IncomingMessage _message)
    {
        
        ServerEACMessage serverEACMessage = messageSystem.DeserializeData<ServerEACMessage>(_message.Message.Data);
        Debug.Log(string.Format("[ClientModule::HandleServerEACMessage] length: {0} message: {1}", serverEACMessage.MessageLength,Convert.ToString(serverEACMessage.Message)));
        Debug.Log(string.Format("Incoming message length {0}, desired length: {1}", serverEACMessage.Message.Length, serverEACMessage.MessageLength));
        EasyAntiCheat.Client.Hydra.Runtime.PushNetworkMessage(serverEACMessage.Message, serverEACMessage.MessageLength);
    }
    public void SendOutboundEACMessage(byte[] message, int messageLength)
    {
        Debug.Log("Client: Sending EAC runtime response to server");

        messageSystem.SerializeAndSendMessage(
           ShardsMessages.ClientToRegion.EACMessage.MessageName,
              new ShardsMessages.ClientToRegion.EACMessage
              {
                  Message = message.Take(messageLength).ToArray(),
                  MessageLength = messageLength,
              });
    }

    public void Shutdown()
	{
	}

    private void HandleLoginSuccessMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            throw new Exception("[ClientModule::HandleLoginFailedMessage] Not in login state");
        }
        Debug.Log("[ClientModule::HandleLoginSuccessMessage]");
        LoginSuccessMessage loginSuccessMessage = messageSystem.DeserializeData<LoginSuccessMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginSuccess(loginSuccessMessage.UserId, loginSuccessMessage.NewsMessage);
    }

    private void HandleLoginFailedMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            throw new Exception("[ClientModule::HandleLoginFailedMessage] Not in login state");
        }
        Debug.Log("[ClientModule::HandleLoginFailedMessage]");
        ShardsMessages.LoginToClient.LoginFailedMessage loginFailedMessage = messageSystem.DeserializeData<ShardsMessages.LoginToClient.LoginFailedMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginFailed(loginFailedMessage.Reason, "LoginServerLogin");
    }

    private void HandleServerSelectResponseMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log("[ClientModule::ServerSelectResponseMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        ServerSelectResponseMessage serverSelectResponseMessage = messageSystem.DeserializeData<ServerSelectResponseMessage>(_message.Message.Data);
        Debug.Log("[ClientModule::ServerSelectResponseMessage] Success: " + serverSelectResponseMessage.Success.ToString() + ", Reason: " + serverSelectResponseMessage.Reason);
        GameObjectSingleton<ApplicationController>.Instance.OnServerSelectResponse(serverSelectResponseMessage.Success, serverSelectResponseMessage.Reason);
    }

    private void HandleLoginQueueUpdateMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log("[ClientModule::HandleRegionLoginFailedMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        Debug.Log("[ClientModule::HandleRegionLoginFailedMessage]");
        LoginQueueUpdateMessage loginQueueUpdateMessage = messageSystem.DeserializeData<LoginQueueUpdateMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginQueueUpdate(loginQueueUpdateMessage.Position, loginQueueUpdateMessage.Size);
    }

    private void HandleLoginLinkOrCreateAccountMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log("[ClientModule::HandleLoginLinkOrCreateAccountMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        Debug.Log("[ClientModule::HandleLoginLinkOrCreateAccountMessage]");
        GameObjectSingleton<ApplicationController>.Instance.OnLoginCreateOrLinkAccount();
    }

    private void HandleLoginLinkAccountFailedMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log("[ClientModule::HandleLoginLinkAccountFailedMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        Debug.Log("[ClientModule::HandleLoginLinkAccountFailedMessage]");
        LoginLinkAccountFailedMessage loginLinkAccountFailedMessage = messageSystem.DeserializeData<LoginLinkAccountFailedMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginCreateOrLinkAccountFailure(loginLinkAccountFailedMessage.Reason);
    }

    // Authentication / Login Handlers
    private void HandleRegionLoginFailedMessage(IncomingMessage _message)
	{
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleRegionLoginFailedMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleRegionLoginFailedMessage]");
        ShardsMessages.SharedClientMessages.LoginFailedMessage loginFailedMessage = messageSystem.DeserializeData<ShardsMessages.SharedClientMessages.LoginFailedMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginFailed(loginFailedMessage.Reason, loginFailedMessage.ErrorCode);
    }

    private void HandleLoginWaitMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleLoginWaitMessage] Not in login state");
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
            return;
        }
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleLoginWaitMessage]");
        LoginWaitMessage loginWaitMessage = messageSystem.DeserializeData<LoginWaitMessage>(_message.Message.Data);
        GameObjectSingleton<ApplicationController>.Instance.OnLoginWait(loginWaitMessage.Reason);
    }

    // Gameplay handlers
    private void HandleWorldStateMessage(IncomingMessage _message)
	{
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleWorldStateMessage]");

        WorldStateMessage message = messageSystem.DeserializeData<WorldStateMessage>(_message.Message.Data);

        GameObjectSingleton<ApplicationController>.Instance.AccessLevel = message.AccessLevel;
        GameObjectSingleton<ApplicationController>.Instance.EditMode = message.EditMode;

        GameObjectSingleton<ApplicationController>.Instance.StartGame(
            message.WorldName,
            message.ModBundleData != null ? message.ModBundleData.Select(item => ModBundleData.CreateFromServerData(item)) : null,
            message.LoadingText,
            message.LoadingImage
        );
    }

    private void HandleCharacterListMessage(IncomingMessage _message)
    {
        if (GameObjectSingleton<ApplicationController>.Instance.CurGameState != ApplicationController.GameState.Login)
        {
            throw new Exception(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleCharacterListMessage] Not in login state");
        }

        CharacterListMessage characterListMessage = messageSystem.DeserializeData<CharacterListMessage>(_message.Message.Data);

        List<ApplicationController.CharListEntry> charList = new List<ApplicationController.CharListEntry>();
        if (characterListMessage.Characters != null)
        {
            charList = characterListMessage.Characters.Select(item => new ApplicationController.CharListEntry
            {
                CharacterName = item.CharacterName,
                ImmortalType = item.ImmortalType,
                Appearance = BuildAppearance(item.HeaderData)
            }).ToList();
        }

        List<ApplicationController.PlayerTemplateEntry> startingTemplates = null;
        if (characterListMessage.StartingTemplates != null)
        {
            startingTemplates = characterListMessage.StartingTemplates.Select(item => new ApplicationController.PlayerTemplateEntry
            {
                TemplateId = item.TemplateId,
                DisplayName = item.DisplayName
            }).ToList();
        }

        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleCharacterListMessage] Character Count: " + charList.Count);
        GameObjectSingleton<ApplicationController>.Instance.CharListCallback(charList, startingTemplates,
            characterListMessage.AvailableImmortalType, characterListMessage.AllowedCharacterSlots, characterListMessage.LockedCharacterSlots);
    }

    private ObjectPreviewer.ObjectAppearance BuildAppearance(CharListHeaderData _charHeaderData)
    {
        if (_charHeaderData == null || _charHeaderData.HeaderObjects == null || _charHeaderData.HeaderObjects.Length<1)
        {
            return null;
        }

        CharListObjectData primaryObject = _charHeaderData.HeaderObjects[0];

        var appearance = new ObjectPreviewer.ObjectAppearance();

        appearance.ClientId = primaryObject.ClientId;
        appearance.Hue = primaryObject.Hue;
        appearance.Color = primaryObject.Color;
        appearance.Scale = UnityUtil.CreateFromVec3(primaryObject.Scale);
        appearance.Variation = primaryObject.Variation;

        if (_charHeaderData.HeaderObjects.Length > 1)
        {
            for (int icnt = 1; icnt < _charHeaderData.HeaderObjects.Length; ++icnt)
            {
                CharListObjectData chlod = _charHeaderData.HeaderObjects[icnt];
                ObjectPreviewer.ObjectAppearance newApr = new ObjectPreviewer.ObjectAppearance();
                newApr.ClientId = chlod.ClientId;
                newApr.Hue = chlod.Hue;
                newApr.Color = chlod.Color;
                newApr.Scale = UnityUtil.CreateFromVec3(chlod.Scale);
                newApr.Variation = chlod.Variation;
                appearance.EquippedObjects.Add(newApr);
            }
        }
        return appearance;
    }

    private void HandleTransferRegionMessage(IncomingMessage _message)
    {
        TransferRegionMessage transferMessage = messageSystem.DeserializeData<TransferRegionMessage>(_message.Message.Data);
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleTransferRegionMessage] Transfer to: " + transferMessage.ServerAddress);
        GameObjectSingleton<ApplicationController>.Instance.TransferRegion(transferMessage.ServerAddress, transferMessage.RegionAddress, transferMessage.WorldName);
    }

    private void HandleIncomingChatMessage(IncomingMessage _message)
    {
        if (!InGameState()) {
            UnityEngine.Debug.LogWarning("IncomingChatMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.IncomingChatMessage>(_message.Message.Data);

        foreach (ShardsMessages.RegionToClient.ChatMessage chatMessage in message.ChatMessages)
        {
            DestructibleInstance speaker = ClientObjectManager.Instance.GetDestructibleObjectById(chatMessage.SpeakerObjectId);

            if (speaker != null)
            {
                if (chatMessage.Type == "combat")
                {
                    speaker.OnCombatMessageArrived(chatMessage.Message);
                }
                else
                {
                    speaker.OnChatArrived(chatMessage.Message);

                    if (speaker is MobileInstance)
                    {
                        if ((speaker as MobileInstance).IsPlayer || chatMessage.Type == "event" || chatMessage.Type == "record")
                        {
                            if (chatMessage.Type != "discard")
                            {
                                GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.OnChatArrived(chatMessage.CharacterName, chatMessage.Message);
                            }
                        }
                    }
                }
            }
            else
            {
                if (chatMessage.Type == "PlayerChat")
                {
                    GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.OnChatArrived(chatMessage.CharacterName, chatMessage.Message);
                }
            }
        }
    }

    private void HandleSystemMessage(IncomingMessage _message)
    {
        if (!InGameState()) {
            UnityEngine.Debug.LogWarning("SystemMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.SystemMessage>(_message.Message.Data);

        if (message.Type == "event") {
            GameObjectSingleton<ApplicationController>.Instance.GameUI.HandleSystemMessageEvent(message.Message);
        }
        else if (message.Type == "info") {
            GameObjectSingleton<ApplicationController>.Instance.GameUI.HandleSystemMessageInfo(message.Message);
        }

        if (GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow != null) {
            GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow.SystemMessage(message.Message, message.Type);
        }
    }

    private void HandleObjectUpdateMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("ObjectUpdateMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.ObjectUpdateMessage>(_message.Message.Data);

        ClientObjectManager.Instance.ProcessObjectUpdates(message.ObjectUpdates);
    }

    private void HandleObjectEventMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("ObjectEventMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.ObjectEventMessage>(_message.Message.Data);

        foreach (ObjectEventData eventData in message.ObjectEvents)
        {
            if(eventData is ObjectEventAnimationData)
            {
                HandlePlayAnimationEvent(eventData as ObjectEventAnimationData);
            }
            else if(eventData is ObjectEventEffectData)
            {
                HandlePlayEffectEvent(eventData as ObjectEventEffectData);
            }
            else if(eventData is ObjectEventStopEffectData)
            {
                HandleStopEffectEvent(eventData as ObjectEventStopEffectData);
            }
            else if(eventData is ObjectEventSoundData)
            {
                HandlePlayObjectSoundEvent(eventData as ObjectEventSoundData);
            }
            else if(eventData is ObjectEventStopSoundData)
            {
                HandleStopObjectSoundEvent(eventData as ObjectEventStopSoundData);
            }
            else if (eventData is ObjectEventMusicData)
            {
                HandlePlayMusicEvent(eventData as ObjectEventMusicData);
            }
        }
    }

    private void HandlePermanentObjectStateUpdateMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("PermanentObjectStateUpdateMessage receieved before we have entered the game state");
            return;
        }

        PermanentObjectStateUpdateMessage message = messageSystem.DeserializeData<PermanentObjectStateUpdateMessage>(_message.Message.Data);

        if (!ClientObjectManager.Instance.PermanentObjectsInitialized)
        {
            ClientObjectManager.Instance.InitializePermanentObjectStates(message.PermanentObjectStateUpdates);
        }
        else
        {
            if (message.PermanentObjectStateUpdates != null)
            {
                foreach (PermanentObjectStateUpdateData permanentObjectUpdate in message.PermanentObjectStateUpdates)
                {
                    if (permanentObjectUpdate.PermanentId == 0) {
                        // wildcard entry -- discard all our cache
                        ClientObjectManager.Instance.ResetPemanentObjectStates();
                    }
                    else {
                        ClientObjectManager.Instance.SetPermanentObjectState((int)permanentObjectUpdate.PermanentId, permanentObjectUpdate.StateIndex);
                    }
                }
            }
        }
    }

    private void HandleOpenContainerMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("OpenContainerMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.OpenContainerMessage>(_message.Message.Data);
        ClientObjectManager.Instance.OpenContainer(message.ContainerId);
    }

	private System.Collections.IEnumerator WaitForContainer(ulong _objectId)
	{
		int tries = 0;
		while (tries < 10) {
			yield return new UnityEngine.WaitForEndOfFrame();
			tries += 1;
			GameObject container = ClientObjectManager.Instance.GetObjectById (_objectId);
			if (container != null)
			{
				ContainerObject containerScript = container.GetComponent<ContainerObject>();
				if (containerScript != null)
				{
					containerScript.SetOpen(true);
				}
			}
		}
	}

    private void HandleCloseContainerMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("CloseContainerMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.CloseContainerMessage>(_message.Message.Data);
        GameObject container = ClientObjectManager.Instance.GetObjectById(message.ContainerId);
        if (container == null)
        {
            throw new Exception("[ClientModule::HandleCloseContainerMessage] Recieved HandleCloseContainerMessage for object " + message.ContainerId + " does not exist in scene");
        }

        ContainerObject containerScript = container.GetComponent<ContainerObject>();
        if (containerScript != null)
        {
            containerScript.SetOpen(false);
        }
    }

    private void HandleIncomingScriptClientMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("IncomingScriptClientMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.IncomingScriptClientMessage>(_message.Message.Data);

        foreach (ScriptClientMessage clientMessage in message.ClientMessages)
        {
            ScriptMessageHandler.HandleMessage(clientMessage.ClientMessageName, clientMessage.MessageData);
        }
    }

    private void HandleRequestClientTargetMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("RequestClientTargetMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.RequestClientTargetMessage>(_message.Message.Data);

        if (message.RequestType == ShardsMessages.RegionToClient.RequestClientTargetMessage.TargetType.TargetServerAnyObj)
        {
            InputController.Instance.CurTargetRequestType = InputController.TargetRequestType.ServerAnyObj;
        }
        else if (message.RequestType == ShardsMessages.RegionToClient.RequestClientTargetMessage.TargetType.TargetServerDynObj)
        {
            InputController.Instance.CurTargetRequestType = InputController.TargetRequestType.ServerDynObj;
        }
        else if (message.RequestType == ShardsMessages.RegionToClient.RequestClientTargetMessage.TargetType.TargetLoc)
        {
            InputController.Instance.CurTargetRequestType = InputController.TargetRequestType.ServerLoc;
            if (message.PreviewId != 0)
            {
                InputController.Instance.CreatePlacementPreview(message.PreviewId, message.PreviewCustomAssetBundle, UnityUtil.CreateFromVec3(message.rot), UnityUtil.CreateFromVec3(message.scale));
            }
        }

        InputController.Instance.UpdateTargetQuickKeys();
    }

    private void HandleOpenDynamicWindowMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("OpenDynamicWindowMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.OpenDynamicWindowMessage>(_message.Message.Data);

        if (message.WindowFormat != null && message.WindowFormat.WindowElements != null && message.WindowFormat.WindowElements.Length > 0)
        {
            string panelId = message.WindowId;
            bool hasStoredPosition = FloatingPanelManager.Instance.HasPanelPosition(panelId);
            var window = FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.DynamicWindowPrefab, panelId) as DynamicWindow;
            window.Initialize(DynamicWindowCallbackFunc, message.TargetId, message.WindowId, message.WindowFormat, hasStoredPosition);
            FloatingPanelManager.Instance.UpdatePanelDepths();
        }
    }

    private void DynamicWindowCallbackFunc(ulong _targetId, string _windowId, string _windowResult, KeyValuePair<string, string>[] _fields)
    {
        messageSystem.SerializeAndSendMessage(
            ShardsMessages.ClientToRegion.DynamicWindowResponseMessage.MessageName,
            new ShardsMessages.ClientToRegion.DynamicWindowResponseMessage
            {
                TargetId = _targetId,
                WindowId = _windowId,
                ResultString = _windowResult,
                TextFields = (_fields != null && _fields.Length > 0) ?
                    _fields.Select(item => new ShardsMessages.ClientToRegion.DynamicWindowField { FieldId = item.Key, FieldValue = item.Value }).ToArray() :
                    null
            }
        );
    }

    private void HandleCloseDynamicWindowMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("CloseDynamicWindowMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.CloseDynamicWindowMessage>(_message.Message.Data);
        FloatingPanelManager.Instance.RemovePanel(message.WindowId);
    }

    private void HandleOpenHtmlWindowMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("OpenHtmlWindowMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.OpenHtmlWindowMessage>(_message.Message.Data);

        if(message.WindowId != null && message.StartUrl != null)
        {
            string panelId = "html_" + message.WindowId;
            bool hasStoredPosition = FloatingPanelManager.Instance.HasPanel(panelId);
            HtmlWindow window = (hasStoredPosition) ? (HtmlWindow)FloatingPanelManager.Instance.GetPanel(panelId) : FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.HtmlWindowPrefab, panelId) as HtmlWindow;
            window.Initialize(panelId, message.ObjectId, message.StartUrl, message.Width, message.Height, message.StartX, message.StartY, message.WindowAnchor, hasStoredPosition);
        }
    }

    private void HandleCloseHtmlWindowMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("CloseHtmlWindowMessage receieved before we have entered the game state");
            return;
        }

        var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.CloseHtmlWindowMessage>(_message.Message.Data);
        FloatingPanelManager.Instance.RemovePanel("html_" + message.WindowId);
    }

    private void HandleExecuteJavascriptMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("ExecuteJavascriptMessage receieved before we have entered the game state");
            return;
        }

		var message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.ExecuteJavascriptMessage>(_message.Message.Data);

		if (message.WindowId != null && message.Javascript != null) {
			string panelId = "html_" + message.WindowId;
			if (FloatingPanelManager.Instance.HasPanelPosition (panelId)) {
				HtmlWindow window = (HtmlWindow)FloatingPanelManager.Instance.GetPanel (panelId);
				if (window) {
					window.ExecuteJavascriptString (message.Javascript);
				}
			}
		}
    }

    private void HandleContextMenuItemsMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("ContextMenuItemsMessage receieved before we have entered the game state");
            return;
        }

        ShardsMessages.RegionToClient.ContextMenuItemsMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.ContextMenuItemsMessage>(_message.Message.Data);
        string[] menuItems = message.MenuItems != null ? message.MenuItems : new string[] { };

        Debug.Log("HandleContextMenuItemsMessage " + message.ObjectId + " " +  menuItems.Length);
        ContextMenuPanel contextMenu = GameObjectSingleton<ApplicationController>.Instance.GameUI.ContextMenuPanel;
        contextMenu.Initialize(menuItems, (string menuItem) =>
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("use " + message.ObjectId + " " + menuItem);
        }, true, true);
    }

    private void HandleOpenCustomContextMenuMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("OpenCustomContextMenuMessage receieved before we have entered the game state");
            return;
        }

        ShardsMessages.RegionToClient.OpenCustomContextMenuMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.OpenCustomContextMenuMessage>(_message.Message.Data);

        ContextMenuPanel contextMenu = GameObjectSingleton<ApplicationController>.Instance.GameUI.ContextMenuPanel;
        contextMenu.Initialize(message.MenuItems, (string menuItem) =>
        {
            GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCustomContextMenuResponse(message.ResponseObj, message.ResponseId, menuItem);
        }, true, true);
    }

    private void HandleChangeAttachedObjectMessage(IncomingMessage _message)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("OpenCustomContextMenuMessage receieved before we have entered the game state");
            return;
        }

        ShardsMessages.RegionToClient.ChangeAttachedObjectMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.ChangeAttachedObjectMessage>(_message.Message.Data);
        ClientObjectManager.Instance.ChangeLocalPlayerObject(message.TargetId);
    }

    private void HandleTransferInitiatedMessage(IncomingMessage _message)
    {
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleTransferInitiatedMessage]");
        GameObjectSingleton<ApplicationController>.Instance.OnTransferInitiated();
    }

    private void HandleTransferFailedMessage(IncomingMessage _message)
    {
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::HandleTransferFailedMessage]");
        GameObjectSingleton<ApplicationController>.Instance.OnTransferFailed();
    }

    // ServerList handlers
    private void HandleServerListUpdate(IncomingMessage _message)
    {
        ServerListMessage serverListMessage = messageSystem.DeserializeData<ServerListMessage>(_message.Message.Data);
        Debug.Log("[ClientModule::HandleServerListUpdate] Received update: " + (serverListMessage.ServerList != null ? serverListMessage.ServerList.Length : 0));

        if (GameObjectSingleton<ApplicationController>.Instance.ServerListUpdateCallback != null)
        {
            var serverList = new List<ApplicationController.ServerListEntry>();
            if (serverListMessage.ServerList != null)
            {
                serverList = serverListMessage.ServerList.Select(item => new ApplicationController.ServerListEntry
                {
                    AddressStr = item.addressStr,
                    ServerName = item.serverName,
                    ServerDescription = item.serverDescription,
                    CurMaps = item.curMaps,
                    WhitelistRequired = item.whitelistRequired,
                    ModName = item.modName,
                    CurPlayers = item.curPlayers,
                    MaxPlayers = item.maxPlayers,
                    IsOfficial = item.isOffical
                }).ToList();
            }

            GameObjectSingleton<ApplicationController>.Instance.ServerListUpdateCallback(serverList);
        }
    }

    private void HandlePlayObjectSoundEvent(ObjectEventSoundData soundEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("PlayObjectSoundEvent receieved before we have entered the game state");
            return;
        }

        DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(soundEvent.ObjectId);
        if(dynamicObject == null)
        {
            Debug.Log("[ClientModule::HandlePlayObjectSoundMessage] Recieved HandlePlayObjectSoundMessage for object " + soundEvent.ObjectId + " does not exist in scene");
            return;
        }

        Dictionary<string, float> soundParameters = null;

        if (soundEvent.SoundParameter != null && soundEvent.SoundParameter.Length > 0)
        {
            soundParameters = new Dictionary<string, float>();
            foreach(var param in soundEvent.SoundParameter)
            {
                soundParameters.Add(param.ParameterName, param.ParameterValue);
            }
        }

        if (soundEvent.PrependAudioId)
        {
            if (soundEvent.IsUpdate)
            {
                dynamicObject.UpdateSound(soundEvent.SoundName, true, soundEvent.DurationSecs, "", false, soundParameters);
            }
            else
            {
                dynamicObject.PlaySoundWithIdentifierAtLoc(soundEvent.SoundName, soundEvent.DurationSecs, "", false, soundParameters);
            }
        }
        else
        {
            if (soundEvent.IsUpdate)
            {
                dynamicObject.UpdateSound(soundEvent.SoundName, false, soundEvent.DurationSecs, "", false, soundParameters);
            }
            else
            {
                dynamicObject.PlaySoundAtLoc(soundEvent.SoundName, soundEvent.DurationSecs, "", false, soundParameters);
            }
        }
    }

    private void HandleStopObjectSoundEvent(ObjectEventStopSoundData stopEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("StopObjectSoundEvent receieved before we have entered the game state");
            return;
        }

        DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(stopEvent.ObjectId);
        if (dynamicObject == null)
        {
            throw new Exception("[ClientModule::HandlePlayObjectSoundMessage] Recieved HandlePlayObjectSoundMessage for object " + stopEvent.ObjectId + " does not exist in scene");
        }

        dynamicObject.StopSound(stopEvent.SoundName, stopEvent.PrependAudioId, stopEvent.FadeDelay);
    }

    private void HandlePlayMusicEvent(ObjectEventMusicData musicEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("PlayMusicEvent receieved before we have entered the game state");
            return;
        }

        if (musicEvent.MusicName == "")
        {
            GameObjectSingleton<ApplicationController>.Instance.Player.StopMusic();
        }
        else
        {
            FMOD.Studio.EventDescription eventDescription;
            var ret = FMODUnity.RuntimeManager.StudioSystem.getEvent(musicEvent.MusicName, out eventDescription);
            if (ret == FMOD.RESULT.OK)
            {
                GameObjectSingleton<ApplicationController>.Instance.Player.PlayMusic(musicEvent.MusicName);
            }
        }
    }

    private void HandlePlayAnimationEvent(ObjectEventAnimationData animationEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("PlayAnimationEvent receieved before we have entered the game state");
            return;
        }

        MobileInstance mobileInstance = ClientObjectManager.Instance.GetMobileObjectById(animationEvent.ObjectId);
        DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(animationEvent.ObjectId);

        if (mobileInstance != null)
        {
            if (mobileInstance.GetObjectProperty<bool>("IsDead") == false)
                mobileInstance.PlayAnimation(animationEvent.AnimationName);
        }
        else if (dynamicObject)
        {
            dynamicObject.PlayAnimation(animationEvent.AnimationName);
        }
    }

    private void HandlePlayEffectEvent(ObjectEventEffectData effectEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("PlayEffectEvent receieved before we have entered the game state");
            return;
        }

        if (effectEvent.SourceObjectId != 0 && effectEvent.TargetObjectId != 0)
        {
            //Effect from one object to another
            GameObject sourceObject = ClientObjectManager.Instance.GetObjectById(effectEvent.SourceObjectId);
            if(sourceObject != null)
            {
                GameObject targetObject = ClientObjectManager.Instance.GetObjectById(effectEvent.TargetObjectId);
                if (targetObject != null)
                {
                    ClientObjectManager.Instance.PlayProjectileEffect(effectEvent.EffectName, sourceObject, targetObject, effectEvent.VelocityUnitsPerSecond, effectEvent.DurationSecs, effectEvent.EffectArgs, effectEvent.DestroyDelaySecs, effectEvent.FlightSound);
                }
            }
        }
        else if (effectEvent.SourceObjectId != 0)
        {
            DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(effectEvent.SourceObjectId);
            if (dynamicObject != null)
            {
                dynamicObject.PlayEffect(effectEvent.EffectName, effectEvent.DurationSecs, effectEvent.EffectArgs);
            }
        }
        else
        {
            //Effect at a location
            Vector3 effectPos = UnityUtil.ConvertToClientPos(effectEvent.SourceLocation, false);
            ClientObjectManager.Instance.PlayEffectAtLocation(effectEvent.EffectName, effectPos, effectEvent.DurationSecs, effectEvent.EffectArgs);
        }
    }

    private void HandleStopEffectEvent(ObjectEventStopEffectData stopEffectEvent)
    {
        if (!InGameState())
        {
            UnityEngine.Debug.LogWarning("StopEffectEvent receieved before we have entered the game state");
            return;
        }

        if (stopEffectEvent.SourceObjectId != 0)
        {
            DynamicObject dynamicObject = ClientObjectManager.Instance.GetDynamicObjectById(stopEffectEvent.SourceObjectId);
            if (dynamicObject != null)
            {
                dynamicObject.StopEffect(stopEffectEvent.EffectName, stopEffectEvent.DestroyDelay);
            }
        }
        else
        {
            //Effect at a location
            Vector3 effectPos = UnityUtil.ConvertToClientPos(stopEffectEvent.SourceLocation, false);
            ClientObjectManager.Instance.StopEffectAtLocation(stopEffectEvent.EffectName, effectPos, stopEffectEvent.DestroyDelay);
        }
    }

    // In game store messages
    private void HandleInGameStoreGetUserDataResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreGetUserDataResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreGetUserDataResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreGetUserDataResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.GET_USER_DATA, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreGetSectionsResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreGetSectionsResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreGetSectionsResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreGetSectionsResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.GET_SECTIONS, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreGetItemsForSectionResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreGetItemsForSectionResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreGetItemsForSectionResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreGetItemsForSectionResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.GET_ITEMS_FOR_SECTION, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreGetGemCostsResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreGetGemCostsResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreGetGemCostsResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreGetGemCostsResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.GET_GEM_COSTS, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStorePurchaseItemResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStorePurchaseItemResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStorePurchaseItemResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStorePurchaseItemResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.PURCHASE_ITEM, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStorePurchaseGemsResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStorePurchaseGemsResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStorePurchaseGemsResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStorePurchaseGemsResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.PURCHASE_GEMS, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreFinalizeGemPurchaseResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreFinalizeGemPurchaseResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreFinalizeGemPurchaseResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreFinalizeGemPurchaseResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.FINALIZE_GEM_PURCHASE, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreRedeemPromoKeyResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreRedeemPromoKeyResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreRedeemPromoKeyResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreFinalizeGemPurchaseResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.REDEEM_PROMO_KEY, message.UUID, message.JSONResponse);
    }

    // In game store sub handlers
    private void HandleInGameStoreGetSubscriptionCostsResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreGetSubscriptionCostsResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreGetSubscriptionCostsResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreGetSubscriptionCostsResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.GET_SUBSCRIPTION_COSTS, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStorePurchaseSubscriptionResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStorePurchaseSubscriptionResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStorePurchaseSubscriptionResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStorePurchaseSubscriptionResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.PURCHASE_SUBSCRIPTION, message.UUID, message.JSONResponse);
    }

    private void HandleInGameStoreFinalizeSubscriptionPurchaseResponseMessage(IncomingMessage _message)
    {
        ShardsMessages.RegionToClient.InGameStoreFinalizeSubscriptionPurchaseResponseMessage message = messageSystem.DeserializeData<ShardsMessages.RegionToClient.InGameStoreFinalizeSubscriptionPurchaseResponseMessage>(_message.Message.Data);
        UnityEngine.Debug.Log("[ClientModule::HandleInGameStoreFinalizeSubscriptionPurchaseResponseMessage] uuid:" + message.UUID);
        GameObjectSingleton<ApplicationController>.Instance.InGameStoreRequestResultCallback(CommerceRequestTypes.CommerceRequestType.FINALIZE_SUBSCRIPTION_PURCHASE, message.UUID, message.JSONResponse);
    }

    protected override void OnModuleConnect(string _sessionId, string _moduleName)
    {
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::OnModuleConnect] Module connected: " + _moduleName);

        if (_moduleName == "gameplay" || _moduleName == "clusterControl")
        {
            messageSystem.SerializeAndSendMessage(LoginMessage.MessageName,
                 new LoginMessage
                 {
                     UserId = GameObjectSingleton<ApplicationController>.Instance.UserId,
                     ClientVersion = ApplicationController.c_clientVersion
                 });
        }
        else if (_moduleName == "login")
        {
            messageSystem.SerializeAndSendMessage(LoginHandshake.MessageName,
                new LoginHandshake
                {
                    Username = GameObjectSingleton<ApplicationController>.Instance.Username.ToString(),
                    Password = GameObjectSingleton<ApplicationController>.Instance.Password.ToString(),
                    AuthCode = GameObjectSingleton<ApplicationController>.Instance.AuthCode.ToString()
                });
        }
    }

    protected override void OnModuleDisconnect(string _sessionId, string _moduleName)
    {
        Debug.Log(DateTime.UtcNow.ToString("MM/dd HH:mm:ss tt") + " [ClientModule::OnModuleDisconnect] Module Disconnected: " + _moduleName);
        if (_moduleName == "gameplay" || _moduleName == "clusterControl")
        {
            GameObjectSingleton<ApplicationController>.Instance.ExitGame(false);
        }

        if (_moduleName == "login" && GameObjectSingleton<ApplicationController>.Instance.ShouldHaveLoginConnection)
        {
            GameObjectSingleton<ApplicationController>.Instance.OnLoginFailed("Disconnected from Login Server!", "LoginConnection3");
        }
    }

    public void SendServerSelected(string _addressStr)
    {
        messageSystem.SerializeAndSendMessage(ServerSelected.MessageName, 
                                              new ServerSelected
                                              {
                                                  AddressStr = _addressStr
                                              });
    }

    public void SendCharacterSelected(int _charIndex)
    {
        messageSystem.SerializeAndSendMessage(SelectCharacterMessage.MessageName, 
                                              new SelectCharacterMessage
                                              {
                                                  CharacterIndex = _charIndex
                                              });
    }

    public void SendCreateCharacter(string _characterName, bool _isImmortal, string _startingTemplate = null)
    {
        Debug.Log("[ClientModule::SendCreateCharacter] characterName: " + _characterName);
        messageSystem.SerializeAndSendMessage(CreateCharacterMessage.MessageName, 
                                              new CreateCharacterMessage
                                              {
                                                  CharacterName = _characterName,
                                                  StartingTemplate = _startingTemplate,
                                                  IsImmortal = _isImmortal
                                              });
    }

    public void SendChat(string _chatString)
    {
        if (_chatString.Length > 0 && _chatString [0] == '/') {
            _chatString = ".x " + _chatString.Substring (1);
        }
        messageSystem.SerializeAndSendMessage(ShardsMessages.ClientToRegion.ChatMessage.MessageName,
                                              new ShardsMessages.ClientToRegion.ChatMessage
                                              {
                                                  ChatString = _chatString
                                              });
    }

    public void SendScriptCommand(string _scriptCommand, ulong _targetId = 0)
    {
        Debug.Log("[ClientModule::SendScriptCommand] Sending script command: " + _scriptCommand);
        if (_targetId == 0)
        {
            SendChat(".x " + _scriptCommand);
        }
        else
        {
             SendChat(".xo " + _targetId + " " + _scriptCommand);
        }
    }

    public void SendGameLoaded()
    {
        Debug.Log("[ClientModule::SendGameLoaded]");
        IsTransferring = false;
        messageSystem.SerializeAndSendMessage(GameLoadedMessage.MessageName,
            new GameLoadedMessage());
    }

    public void SendPlayerMove(Vector3 _startPosition, CoreUtil.ShardEngineMath.Vec2[] _path, float _speed)
    {
        messageSystem.SerializeAndSendMessage(PlayerMoveMessage.MessageName,
                                              new PlayerMoveMessage
                                              {
                                                StartPos = UnityUtil.ConvertToServerPos(_startPosition),
                                                Path = _path,
                                                Speed = _speed
                                              });
    }

    public void SendFacing(Vector3 _playerPosition, float _facingAngle)
    {
        messageSystem.SerializeAndSendMessage(PlayerSetFacingMessage.MessageName,
                                              new PlayerSetFacingMessage
                                              {
                                                  Position = UnityUtil.ConvertToServerPos(_playerPosition),
                                                  FacingAngle = _facingAngle
                                              });
    }

    public void SendRequestPickUp(ulong _objectId)
    {
        messageSystem.SerializeAndSendMessage(RequestPickUpMessage.MessageName,
                                              new RequestPickUpMessage
                                              {
                                                  ObjectId = _objectId
                                              });
    }

    public void SendRequestDrop(ulong _objectId, Vector3? _dropPos, ulong _dropObj, bool _wasDroppedInto = false)
    {
        bool locationSpecified = false;
        CoreUtil.ShardEngineMath.Vec3 dropLoc = CoreUtil.ShardEngineMath.Vec3.Zero;

        if (_dropPos != null)
        {
            Vector3 drop = _dropPos.Value;
            if (_dropObj == 0)
            {
                dropLoc = UnityUtil.ConvertToServerPos(drop);
            }
            else
            {
                dropLoc = UnityUtil.CreateFromVector3(drop);
            }
            locationSpecified = true;
        }

        messageSystem.SerializeAndSendMessage(RequestDropMessage.MessageName,
                                              new RequestDropMessage
                                              {
                                                  ObjectId = _objectId,
                                                  DropLocation = dropLoc,
                                                  DropObject = _dropObj,
                                                  LocationSpecified = locationSpecified,
                                                  WasDroppedInto = _wasDroppedInto
                                              });
    }

    public void SendRequestEquip(ulong _objectId, ulong _equippedOn)
    {
        messageSystem.SerializeAndSendMessage(RequestEquipMessage.MessageName,
                                              new RequestEquipMessage
                                              {
                                                  ObjectId = _objectId,
                                                  TargetObject = _equippedOn,
                                              });
    }

    public void SendTargetLocRequestResponse(bool success, Vector3 _loc, ulong _objectId)
    {
        CoreUtil.ShardEngineMath.Vec3 loc = CoreUtil.ShardEngineMath.Vec3.Zero;
        ulong id = 0;
        if (success)
        {
            loc = UnityUtil.ConvertToServerPos(_loc);
            id = _objectId;
        }
        messageSystem.SerializeAndSendMessage(ClientTargetResponseMessage.MessageName,
                                              new ClientTargetResponseMessage
                                              {
                                                  Success = success,
                                                  Loc = loc,
                                                  ObjectId = id,
                                              });
    }

    public void SendTargetAnyObjRequestResponse(bool success, bool isPermanent, ulong _objectId)
    {
        messageSystem.SerializeAndSendMessage(ClientTargetResponseMessage.MessageName,
                                              new ClientTargetResponseMessage
                                              {
                                                  Success = success,
                                                  IsPermanent = isPermanent,
                                                  ObjectId = _objectId,
                                              });
    }

    public void SendTargetDynObjRequestResponse(bool success, ulong _objectId)
    {
        messageSystem.SerializeAndSendMessage(ClientTargetResponseMessage.MessageName,
                                              new ClientTargetResponseMessage
                                              {
                                                  Success = success,
                                                  ObjectId = _objectId,
                                              });
    }

    public void SendRequestContextMenu(ulong _objectId)
    {
        messageSystem.SerializeAndSendMessage(RequestContextMenuMessage.MessageName,
                                              new RequestContextMenuMessage
                                              {
                                                  ObjectId = _objectId,
                                                  IsPermanent = false
                                              });
    }

    public void SendCustomContextMenuResponse(ulong _responseObj, string _responseId, string _selectedOption)
    {
        messageSystem.SerializeAndSendMessage(CustomContextMenuResponseMessage.MessageName,
                                              new CustomContextMenuResponseMessage
                                              {
                                                  ResponseObj = _responseObj,
                                                  ResponseId = _responseId,
                                                  SelectedOption = _selectedOption
                                              });
    }

    public void SendUpdateRangeOverrideMessage(bool _shouldOverride, Vector3 _cameraPos)
    {
        messageSystem.SerializeAndSendMessage(UpdateRangeOverrideMessage.MessageName,
                                              new UpdateRangeOverrideMessage
                                              {
                                                  ShouldOverride = _shouldOverride,
                                                  OverridePosition = UnityUtil.ConvertToServerPos(_cameraPos)
                                              });
    }

	public void SendCloseContainerMessage(ulong _containerId)
    {
		messageSystem.SerializeAndSendMessage(ShardsMessages.ClientToRegion.CloseContainerMessage.MessageName,
											  new ShardsMessages.ClientToRegion.CloseContainerMessage
			{
				ContainerId = _containerId,
			}
		);
	}

    public void SendCreateAccount(string _emailAddress)
    {
        Debug.Log("[ClientModule::SendCreateAccount]");
        messageSystem.SerializeAndSendMessage(LoginCreateAccountForSteamID.MessageName,
             new LoginCreateAccountForSteamID
             {
                 EmailAddress = _emailAddress,
             });
    }

    public void SendLinkAccount(string _username, string _password)
    {
        Debug.Log("[ClientModule::SendLinkAccount]");
        messageSystem.SerializeAndSendMessage(LoginLinkAccountToSteamID.MessageName,
             new LoginLinkAccountToSteamID
             {
                 Username = _username,
                 Password = _password,
                 AuthCode = ""
             });
    }

    private bool InGameState()
	{
        return GameObjectSingleton<ApplicationController>.Instance.CurGameState == ApplicationController.GameState.Game;
    }

    public void DispatchStoreRequest(CommerceRequestTypes.CommerceRequestType cmd, string uuid, object[] args)
    {
        Debug.Log("[ClientModule::DispatchStoreRequest] " + cmd.ToString() + " " + uuid);
        switch (cmd)
        {
            case CommerceRequestTypes.CommerceRequestType.GET_USER_DATA:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreGetUserDataMessage.MessageName,
                        new InGameStoreGetUserDataMessage
                        {
                            UUID = uuid
                        });

                }
                break;
            case CommerceRequestTypes.CommerceRequestType.GET_GEM_COSTS:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreGetGemCostsMessage.MessageName,
                        new InGameStoreGetGemCostsMessage
                        {
                            UUID = uuid
                        });

                }
                break;
            case CommerceRequestTypes.CommerceRequestType.GET_SECTIONS:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreGetSectionsMessage.MessageName,
                        new InGameStoreGetSectionsMessage
                        {
                            UUID = uuid
                        });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.GET_ITEMS_FOR_SECTION:
                {
                    byte standalone = 0;
                    #if UNITY_STANDALONE
                        standalone = 1;
                    #endif

                    messageSystem.SerializeAndSendMessage(InGameStoreGetItemsForSectionMessage.MessageName,
                        new InGameStoreGetItemsForSectionMessage
                        {
                            UUID = uuid,
                            Section = (byte)args[0],
                            StandaloneClient = standalone
                        });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.PURCHASE_GEMS:
				{
					string authToken = null;
#if !UNITY_STANDALONE_WIN && !UNITY_STANDALONE_OSX
					authToken = SteamModule.Instance.LastAuthTokenReceived;
#endif					
					messageSystem.SerializeAndSendMessage(InGameStorePurchaseGemsMessage.MessageName,
						new InGameStorePurchaseGemsMessage
						{
							UUID = uuid,
							Amount = (int)args[0],
							AuthToken = authToken
						});
				}
                break;
            case CommerceRequestTypes.CommerceRequestType.PURCHASE_ITEM:
                {
                    int currencyType = (int)args[1];
                    messageSystem.SerializeAndSendMessage(InGameStorePurchaseItemMessage.MessageName,
                        new InGameStorePurchaseItemMessage
                        {
                            UUID = uuid,
                            ItemId = (string)args[0],
                            CurrencyType = (byte)currencyType
                        });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.FINALIZE_GEM_PURCHASE:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreFinalizeGemPurchaseMessage.MessageName,
                         new InGameStoreFinalizeGemPurchaseMessage
                         {
                             UUID = uuid,
                             OrderId = Convert.ToUInt64(args[0]),
                             AuthToken = SteamModule.Instance.LastAuthTokenReceived
                         });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.GET_SUBSCRIPTION_COSTS:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreGetSubscriptionCostsMessage.MessageName,
                         new InGameStoreGetSubscriptionCostsMessage
                         {
                             UUID = uuid
                         });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.PURCHASE_SUBSCRIPTION:
				{
					string authToken = null;
#if !UNITY_STANDALONE_WIN && !UNITY_STANDALONE_OSX
					authToken = SteamModule.Instance.LastAuthTokenReceived;
#endif
					messageSystem.SerializeAndSendMessage(InGameStorePurchaseSubscriptionMessage.MessageName,
						 new InGameStorePurchaseSubscriptionMessage
						 {
							 UUID = uuid,
							 Amount = (int)args[0],
							 AuthToken = authToken
						 });
				}
                break;
            case CommerceRequestTypes.CommerceRequestType.FINALIZE_SUBSCRIPTION_PURCHASE:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreFinalizeSubscriptionPurchaseMessage.MessageName,
                         new InGameStoreFinalizeSubscriptionPurchaseMessage
                         {
                             UUID = uuid,
                             OrderId = Convert.ToUInt64(args[0]),
                             AuthToken = SteamModule.Instance.LastAuthTokenReceived
                         });
                }
                break;
            case CommerceRequestTypes.CommerceRequestType.REDEEM_PROMO_KEY:
                {
                    messageSystem.SerializeAndSendMessage(InGameStoreRedeemPromoKeyMessage.MessageName,
                        new InGameStoreRedeemPromoKeyMessage
                        {
                            UUID = uuid,
                            Key = (string)args[0]
                        });
                }
                break;
        }
    }
}
