// Stand-in for the game's game (region) server (module "gameplay"): characters, world entry, movement, items, menus, windows, store.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;
using MessageCore;
using ShardsMessages;
using ShardsMessages.ClientToRegion;
using ShardsMessages.RegionToClient;
using ShardsMessages.SharedClientMessages;
using ChatIn = ShardsMessages.ClientToRegion.ChatMessage;
using ChatOut = ShardsMessages.RegionToClient.ChatMessage;
using CloseContainerIn = ShardsMessages.ClientToRegion.CloseContainerMessage;
using CloseContainerOut = ShardsMessages.RegionToClient.CloseContainerMessage;

namespace GameServer
{
    internal class GameSession
    {
        public string Id;
        public Account Account;
        public Character Character;
        public string World;
        public bool InWorld;
        public ulong Target;
        public string TargetRequest;
        public bool AutoTarget;
        public readonly HashSet<ulong> OpenContainers = new HashSet<ulong>();
        public readonly HashSet<string> OpenWindows = new HashSet<string>();

        public WorldObject Player
        {
            get { return Character != null ? Character.Mobile : null; }
        }
    }

    internal partial class GameplayServer : ServerModule
    {
        private const int CharacterSlots = 4;

        private static readonly StartingTemplateEntry[] templates =
        {
            new StartingTemplateEntry { TemplateId = "warrior", DisplayName = "Warrior" },
            new StartingTemplateEntry { TemplateId = "mage", DisplayName = "Mage" },
        };

        private readonly Dictionary<string, GameSession> sessions = new Dictionary<string, GameSession>();
        private readonly SmallWorld world = new SmallWorld();

        public GameplayServer(MessageSystem _system, GameServerStandIn _host)
            : base(_system, "gameplay", _host)
        {
            On<LoginMessage>(LoginMessage.MessageName, HandleLogin);
            On<CreateCharacterMessage>(CreateCharacterMessage.MessageName, HandleCreateCharacter);
            On<SelectCharacterMessage>(SelectCharacterMessage.MessageName, HandleSelectCharacter);
            On<GameLoadedMessage>(GameLoadedMessage.MessageName, (id, m) => HandleGameLoaded(id));
            On<PlayerMoveMessage>(PlayerMoveMessage.MessageName, HandleMove);
            On<PlayerSetFacingMessage>(PlayerSetFacingMessage.MessageName, HandleFacing);
            On<RequestPickUpMessage>(RequestPickUpMessage.MessageName, (id, m) => WithPlayer(id, s => PickUp(s, world.Get(m.ObjectId))));
            On<RequestDropMessage>(RequestDropMessage.MessageName, HandleDrop);
            On<RequestEquipMessage>(RequestEquipMessage.MessageName, (id, m) => WithPlayer(id, s => Equip(s, world.Get(m.ObjectId), m.TargetObject == 0 ? s.Player : world.Get(m.TargetObject))));
            On<RequestContextMenuMessage>(RequestContextMenuMessage.MessageName, HandleContextMenu);
            On<CloseContainerIn>(CloseContainerIn.MessageName, HandleCloseContainer);
            On<ChatIn>(ChatIn.MessageName, HandleChat);
            On<ClientTargetResponseMessage>(ClientTargetResponseMessage.MessageName, HandleTargetResponse);
            On<DynamicWindowResponseMessage>(DynamicWindowResponseMessage.MessageName, HandleWindowResponse);
            On<CustomContextMenuResponseMessage>(CustomContextMenuResponseMessage.MessageName, HandleCustomMenuResponse);
            On<UpdateRangeOverrideMessage>(UpdateRangeOverrideMessage.MessageName, (id, m) => { });
            On<EACMessage>(EACMessage.MessageName, (id, m) => { });

            Store<InGameStoreGetUserDataMessage, InGameStoreGetUserDataResponseMessage>(InGameStoreGetUserDataMessage.MessageName, InGameStoreGetUserDataResponseMessage.MessageName, m => host.Billing.UserData());
            Store<InGameStoreGetSectionsMessage, InGameStoreGetSectionsResponseMessage>(InGameStoreGetSectionsMessage.MessageName, InGameStoreGetSectionsResponseMessage.MessageName, m => BillingStandIn.EmptyList("sections"));
            Store<InGameStoreGetItemsForSectionMessage, InGameStoreGetItemsForSectionResponseMessage>(InGameStoreGetItemsForSectionMessage.MessageName, InGameStoreGetItemsForSectionResponseMessage.MessageName, m => BillingStandIn.EmptyList("items"));
            Store<InGameStoreGetGemCostsMessage, InGameStoreGetGemCostsResponseMessage>(InGameStoreGetGemCostsMessage.MessageName, InGameStoreGetGemCostsResponseMessage.MessageName, m => BillingStandIn.EmptyList("gemCosts"));
            Store<InGameStoreGetSubscriptionCostsMessage, InGameStoreGetSubscriptionCostsResponseMessage>(InGameStoreGetSubscriptionCostsMessage.MessageName, InGameStoreGetSubscriptionCostsResponseMessage.MessageName, m => BillingStandIn.EmptyList("subscriptionCosts"));
            Store<InGameStorePurchaseItemMessage, InGameStorePurchaseItemResponseMessage>(InGameStorePurchaseItemMessage.MessageName, InGameStorePurchaseItemResponseMessage.MessageName, m => host.Billing.Purchase());
            Store<InGameStorePurchaseGemsMessage, InGameStorePurchaseGemsResponseMessage>(InGameStorePurchaseGemsMessage.MessageName, InGameStorePurchaseGemsResponseMessage.MessageName, m => host.Billing.Purchase());
            Store<InGameStoreFinalizeGemPurchaseMessage, InGameStoreFinalizeGemPurchaseResponseMessage>(InGameStoreFinalizeGemPurchaseMessage.MessageName, InGameStoreFinalizeGemPurchaseResponseMessage.MessageName, m => host.Billing.Purchase());
            Store<InGameStorePurchaseSubscriptionMessage, InGameStorePurchaseSubscriptionResponseMessage>(InGameStorePurchaseSubscriptionMessage.MessageName, InGameStorePurchaseSubscriptionResponseMessage.MessageName, m => host.Billing.Purchase());
            Store<InGameStoreFinalizeSubscriptionPurchaseMessage, InGameStoreFinalizeSubscriptionPurchaseResponseMessage>(InGameStoreFinalizeSubscriptionPurchaseMessage.MessageName, InGameStoreFinalizeSubscriptionPurchaseResponseMessage.MessageName, m => host.Billing.Purchase());
            Store<InGameStoreRedeemPromoKeyMessage, InGameStoreRedeemPromoKeyResponseMessage>(InGameStoreRedeemPromoKeyMessage.MessageName, InGameStoreRedeemPromoKeyResponseMessage.MessageName, m => host.Billing.Purchase());
        }

        public HashSet<string> UsersInGame()
        {
            return new HashSet<string>(sessions.Values.Where(s => s.Account != null).Select(s => s.Account.UserId));
        }

        public bool IsInGame(Account _account)
        {
            return sessions.Values.Any(s => s.Account == _account);
        }

        protected override void OnModuleConnect(string _sessionId, string _moduleName)
        {
            base.OnModuleConnect(_sessionId, _moduleName);
            sessions[_sessionId] = new GameSession { Id = _sessionId };
        }

        protected override void OnModuleDisconnect(string _sessionId, string _moduleName)
        {
            base.OnModuleDisconnect(_sessionId, _moduleName);
            GameSession s;
            if (!sessions.Remove(_sessionId, out s))
            {
                return;
            }
            if (s.Character != null && s.Character.Session == s)
            {
                s.Character.Session = null;
                if (s.InWorld)
                {
                    s.Player.Offline = true;
                    List<WorldObject> tree = world.Tree(s.Player);
                    tree.Reverse();
                    ToWorld(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = tree.Select(SmallWorld.Destroy).ToArray() });
                }
            }
            host.Login.SendServerListToAll();
        }

        #region Login phase
        private void HandleLogin(string _id, LoginMessage _message)
        {
            GameSession s = sessions[_id];
            Account account = host.FindByUserId(_message.UserId);
            if (_message.ClientVersion != host.Options.ClientVersion)
            {
                LoginFailed(s, "This server needs client version " + host.Options.ClientVersion + ", not " + _message.ClientVersion + ".", "ClientVersion");
                return;
            }
            if (account == null)
            {
                LoginFailed(s, "You are not signed in.", "UserId");
                return;
            }
            host.ReleaseReservation(account);
            s.Account = account;
            if (account.TransferCharacter != null)
            {
                Character character = account.TransferCharacter;
                account.TransferCharacter = null;
                EnterWorld(s, character, account.TransferWorld);
            }
            else
            {
                Send(_id, CharacterListMessage.MessageName, new CharacterListMessage
                {
                    Characters = account.Characters.Select(c => new CharacterListEntry
                    {
                        CharacterName = c.Name,
                        ImmortalType = c.ImmortalType,
                        HeaderData = new CharListHeaderData
                        {
                            HeaderObjects = new[] { new CharListObjectData { ClientId = SmallWorld.PlayerClientId, Color = 0xFFFFFFFF, Scale = new Vec3(1, 1, 1), Variation = c.Template } }
                        }
                    }).ToArray(),
                    StartingTemplates = templates,
                    AvailableImmortalType = host.Options.ImmortalType ?? "Immortal",
                    AllowedCharacterSlots = CharacterSlots,
                    LockedCharacterSlots = host.Options.LockedCharacterSlots,
                });
            }
            host.Login.SendServerListToAll();
        }

        private void HandleCreateCharacter(string _id, CreateCharacterMessage _message)
        {
            GameSession s = sessions[_id];
            string name = (_message.CharacterName ?? "").Trim();
            string reason = null;
            if (s.Account == null)
            {
                reason = "You are not signed in.";
            }
            else if (name.Length < 2)
            {
                reason = "Please choose a name of at least two letters.";
            }
            else if (host.Accounts.Values.SelectMany(a => a.Characters).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                reason = "The name " + name + " is taken.";
            }
            else if (s.Account.Characters.Count >= CharacterSlots)
            {
                reason = "All your character slots are in use.";
            }
            else if (_message.StartingTemplate != null && !templates.Any(t => t.TemplateId == _message.StartingTemplate))
            {
                reason = "There is no starting template " + _message.StartingTemplate + ".";
            }
            if (reason != null)
            {
                LoginFailed(s, reason, "CreateCharacter");
                return;
            }
            var character = new Character { Name = name, Template = _message.StartingTemplate ?? templates[0].TemplateId, ImmortalType = _message.IsImmortal || host.Options.ImmortalType != null ? host.Options.ImmortalType ?? "Immortal" : null };
            s.Account.Characters.Add(character);
            EnterWorld(s, character, host.Options.WorldName);
        }

        private void HandleSelectCharacter(string _id, SelectCharacterMessage _message)
        {
            GameSession s = sessions[_id];
            if (s.Account == null || _message.CharacterIndex < 0 || _message.CharacterIndex >= s.Account.Characters.Count)
            {
                LoginFailed(s, "There is no character " + _message.CharacterIndex + ".", "SelectCharacter");
                return;
            }
            EnterWorld(s, s.Account.Characters[_message.CharacterIndex], host.Options.WorldName);
        }

        private void LoginFailed(GameSession _session, string _reason, string _errorCode)
        {
            Send(_session.Id, LoginFailedMessage.MessageName, new LoginFailedMessage { Reason = _reason, ErrorCode = _errorCode });
        }

        private void EnterWorld(GameSession _session, Character _character, string _world)
        {
            _session.Character = _character;
            _session.World = _world;
            _character.Session = _session;
            Send(_session.Id, WorldStateMessage.MessageName, new WorldStateMessage
            {
                AccessLevel = _character.ImmortalType ?? "Mortal",
                EditMode = host.Options.EditMode,
                WorldName = _world,
                ModBundleData = host.Options.ModBundles.Count > 0 ? host.Options.ModBundles.ToArray() : null,
                LoadingText = "Entering " + _world + "...",
            });
        }

        private void HandleGameLoaded(string _id)
        {
            GameSession s = sessions[_id];
            if (s.Character == null)
            {
                return;
            }
            WorldObject player = world.PlayerFor(s.Character);
            bool arriving = !s.InWorld;
            player.Offline = false;
            s.InWorld = true;

            List<WorldObject> own = world.Tree(player);
            Send(_id, ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = own.Select(o => world.Create(o, s.Character)).ToArray() });
            Send(_id, ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = world.Visible().Except(own).Select(o => world.Create(o, s.Character)).ToArray() });
            Send(_id, PermanentObjectStateUpdateMessage.MessageName, new PermanentObjectStateUpdateMessage
            {
                PermanentObjectStateUpdates = world.PermanentStates.Select(p => new PermanentObjectStateUpdateData { PermanentId = p.Key, StateIndex = p.Value }).ToArray()
            });
            SendHotbar(s);
            Info(s, "Welcome to " + s.World + ", " + s.Character.Name + ".");
            if (arriving)
            {
                foreach (GameSession other in InWorldSessions().Where(o => o != s))
                {
                    Send(other.Id, ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = own.Select(o => world.Create(o, other.Character)).ToArray() });
                }
            }
        }
        #endregion

        #region Movement and items
        private void HandleMove(string _id, PlayerMoveMessage _message)
        {
            WithPlayer(_id, s =>
            {
                Vec3 start = _message.StartPos;
                Vec3[] path = (_message.Path ?? new Vec2[0]).Select(p => new Vec3(p.X, start.Y, p.Y)).ToArray();
                Vec3 end = path.Length > 0 ? path[path.Length - 1] : start;
                if (end != start)
                {
                    s.Player.Rot = new Vec3(0, start.YAngleTo(end), 0);
                }
                s.Player.Pos = end;
                Updates(SmallWorld.Update(s.Player, new MobilePositionEntity { StartPos = start, Path = path, Rotation = s.Player.Rot.Y, MoveSpeedModifier = 1 }));
            });
        }

        private void HandleFacing(string _id, PlayerSetFacingMessage _message)
        {
            WithPlayer(_id, s =>
            {
                s.Player.Pos = _message.Position;
                s.Player.Rot = new Vec3(0, _message.FacingAngle, 0);
                Updates(SmallWorld.Update(s.Player, new MobilePositionEntity { StartPos = s.Player.Pos, Rotation = _message.FacingAngle, MoveSpeedModifier = 1 }));
            });
        }

        // Portable objects in the world, in containers, or held by this player (not by another).
        private bool CanTake(GameSession _session, WorldObject _obj)
        {
            if (_obj == null || _obj.Kind == Kind.Mobile || _obj.Weight < 0)
            {
                return false;
            }
            WorldObject top = world.TopLevel(_obj);
            return top.Owner == null || top == _session.Player;
        }

        private void Refuse(GameSession _session, WorldObject _obj, string _reason)
        {
            Info(_session, _reason);
            if (_obj != null)
            {
                Send(_session.Id, ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = new[] { SmallWorld.Update(_obj, SmallWorld.PositionEntity(_obj)) } });
            }
        }

        private void PickUp(GameSession _session, WorldObject _obj)
        {
            if (!CanTake(_session, _obj))
            {
                Refuse(_session, _obj, "You can't pick that up.");
                return;
            }
            Move(_obj, _session.Player.Id, Vec3.Zero, false);
        }

        private void HandleDrop(string _id, RequestDropMessage _message)
        {
            WithPlayer(_id, s =>
            {
                WorldObject obj = world.Get(_message.ObjectId);
                if (!CanTake(s, obj))
                {
                    Refuse(s, obj, "You are not holding that.");
                    return;
                }
                if (_message.DropObject == 0)
                {
                    Move(obj, 0, _message.LocationSpecified ? _message.DropLocation : s.Player.Pos, false);
                    return;
                }
                WorldObject target = world.Get(_message.DropObject);
                if (target == s.Player)
                {
                    target = world.Equipped(s.Player, "Backpack");
                }
                else if (target != null && !target.IsContainer && target.ContainerId != 0 && !target.Equipped)
                {
                    target = world.Get(target.ContainerId);
                }
                string reason = null;
                if (target == null || !target.IsContainer)
                {
                    reason = "You can't put that there.";
                }
                else if (world.IsInside(target, obj))
                {
                    reason = "You can't put a container inside itself.";
                }
                else if (world.TopLevel(target).Owner != null && world.TopLevel(target) != s.Player)
                {
                    reason = "That is not yours.";
                }
                else if (obj.ContainerId != target.Id && world.CountItems(target) >= (double)target.Props["Capacity"])
                {
                    reason = "The " + target.Name + " is full.";
                }
                if (reason != null)
                {
                    Refuse(s, obj, reason);
                    return;
                }
                Move(obj, target.Id, _message.LocationSpecified ? _message.DropLocation : new Vec3(0.5, 0, 0.5), false);
            });
        }

        private void Equip(GameSession _session, WorldObject _obj, WorldObject _mobile)
        {
            string slot = _obj != null ? _obj.Props.GetValueOrDefault("EquipSlot") as string : null;
            if (!CanTake(_session, _obj) || slot == null || _mobile != _session.Player)
            {
                Refuse(_session, _obj, "You can't equip that.");
                return;
            }
            WorldObject current = world.Equipped(_mobile, slot);
            if (current != null && current != _obj)
            {
                WorldObject backpack = world.Equipped(_mobile, "Backpack");
                if (backpack == null || backpack == current)
                {
                    Refuse(_session, _obj, "You already wear something there.");
                    return;
                }
                Move(current, backpack.Id, new Vec3(0.5, 0, 0.5), false);
            }
            Move(_obj, _mobile.Id, Vec3.Zero, true);
        }

        private void Move(WorldObject _obj, ulong _containerId, Vec3 _pos, bool _equipped)
        {
            WorldObject oldContainer = world.Get(_obj.ContainerId);
            _obj.ContainerId = _containerId;
            _obj.Pos = _pos;
            _obj.Equipped = _equipped;
            var updates = new List<ObjectUpdateData> { SmallWorld.Update(_obj, SmallWorld.PositionEntity(_obj)) };
            foreach (WorldObject container in new[] { oldContainer, world.Get(_containerId) }.Where(c => c != null && c.IsContainer).Distinct())
            {
                world.CountItems(container);
                updates.Add(SmallWorld.Update(container, SmallWorld.PropsEntity(container, "NumItems")));
            }
            Updates(updates.ToArray());
        }

        private void SetProperty(WorldObject _obj, string _name, object _value)
        {
            _obj.Props[_name] = _value;
            Updates(SmallWorld.Update(_obj, SmallWorld.PropsEntity(_obj, _name)));
        }
        #endregion

        #region Menus, containers and windows
        private void HandleContextMenu(string _id, RequestContextMenuMessage _message)
        {
            WithPlayer(_id, s =>
            {
                WorldObject obj = _message.IsPermanent ? null : world.Get(_message.ObjectId);
                var items = new List<string>();
                if (obj != null)
                {
                    if (obj.Kind == Kind.Door)
                    {
                        items.Add((bool)obj.Props["IsOpen"] ? "Close" : "Open");
                    }
                    else if (obj.IsContainer)
                    {
                        items.Add("Open");
                    }
                    else if (obj.Kind == Kind.Mobile && obj != s.Player)
                    {
                        items.Add("Talk");
                    }
                    if (CanTake(s, obj) && obj.ContainerId != s.Player.Id)
                    {
                        items.Add("Pick Up");
                    }
                    if (obj.Props.ContainsKey("EquipSlot") && !obj.Equipped)
                    {
                        items.Add("Equip");
                    }
                    items.Add("Examine");
                }
                Send(_id, ContextMenuItemsMessage.MessageName, new ContextMenuItemsMessage { ObjectId = _message.ObjectId, MenuItems = items.ToArray() });
            });
        }

        private void Use(GameSession _session, ulong _objectId, string _interaction)
        {
            WorldObject obj = world.Get(_objectId);
            if (obj == null || world.TopLevel(obj).Offline)
            {
                Info(_session, "There is nothing there.");
                return;
            }
            string how = (_interaction ?? "use").ToLowerInvariant();
            if (how == "pick up" || how == "pickup")
            {
                PickUp(_session, obj);
            }
            else if (how == "equip")
            {
                Equip(_session, obj, _session.Player);
            }
            else if (how == "examine")
            {
                Info(_session, "You see " + obj.Name + (obj.IsContainer ? " (" + world.CountItems(obj) + " items)." : "."));
            }
            else if (obj.Kind == Kind.Door)
            {
                SetProperty(obj, "IsOpen", how == "open" ? true : how == "close" ? false : !(bool)obj.Props["IsOpen"]);
            }
            else if (obj.IsContainer)
            {
                if (world.TopLevel(obj).Owner != null && world.TopLevel(obj) != _session.Player)
                {
                    Info(_session, "That is not yours.");
                    return;
                }
                _session.OpenContainers.Add(obj.Id);
                Send(_session.Id, OpenContainerMessage.MessageName, new OpenContainerMessage { ContainerId = obj.Id });
            }
            else if (obj.Kind == Kind.Mobile && obj != _session.Player)
            {
                Send(_session.Id, IncomingChatMessage.MessageName, new IncomingChatMessage
                {
                    ChatMessages = new[] { new ChatOut { SpeakerObjectId = obj.Id, Type = "say", Message = "Greetings, " + _session.Character.Name + ".", CharacterName = obj.Name } }
                });
            }
            else
            {
                Info(_session, "You use the " + obj.Name + ". Nothing happens.");
            }
        }

        private void HandleCloseContainer(string _id, CloseContainerIn _message)
        {
            WithPlayer(_id, s =>
            {
                s.OpenContainers.Remove(_message.ContainerId);
                if (world.Get(_message.ContainerId) != null)
                {
                    Send(_id, CloseContainerOut.MessageName, new CloseContainerOut { ContainerId = _message.ContainerId });
                }
            });
        }

        private void ToggleWindow(GameSession _session, string _windowId, string _title, string _text, bool _withReportField = false, WindowElementFormat _extra = null)
        {
            if (_session.OpenWindows.Remove(_windowId))
            {
                Send(_session.Id, CloseDynamicWindowMessage.MessageName, new CloseDynamicWindowMessage { WindowId = _windowId });
                return;
            }
            _session.OpenWindows.Add(_windowId);
            var elements = new List<WindowElementFormat> { new LabelFormat { X = 10, Y = 10, Width = 280, Height = 100, FontSize = 18, Text = _text } };
            if (_withReportField)
            {
                elements.Add(new TextFieldFormat { X = 10, Y = 120, Width = 280, Height = 26, FieldId = "Text", InitialText = "" });
                elements.Add(new ButtonFormat { X = 10, Y = 160, Width = 100, Height = 26, ButtonType = "Default", Text = "Send", ReturnId = "send" });
            }
            if (_extra != null)
            {
                elements.Add(_extra);
            }
            elements.Add(new ButtonFormat { X = 190, Y = 160, Width = 100, Height = 26, ButtonType = "Default", Text = "Close", ReturnId = "close", CloseOnClick = true });
            Send(_session.Id, OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage
            {
                WindowId = _windowId,
                TargetId = _session.Player.Id,
                WindowFormat = new DynamicWindowFormat { WindowType = "Default", Title = _title, Width = 300, Height = 200, WindowElements = elements.ToArray() },
            });
        }

        private void HandleWindowResponse(string _id, DynamicWindowResponseMessage _message)
        {
            WithPlayer(_id, s =>
            {
                string result = _message.ResultString ?? "";
                if (result == "send")
                {
                    DynamicWindowField field = (_message.TextFields ?? new DynamicWindowField[0]).FirstOrDefault(f => f.FieldId == "Text");
                    Info(s, "Thank you. Your report was received: " + (field != null ? field.FieldValue : ""));
                    ToggleWindow(s, _message.WindowId, null, null);
                }
                else if (result == "" || result == "close")
                {
                    s.OpenWindows.Remove(_message.WindowId);
                }
                else
                {
                    Info(s, "You chose " + result + " in " + _message.WindowId + ".");
                }
            });
        }

        private void HandleTargetResponse(string _id, ClientTargetResponseMessage _message)
        {
            WithPlayer(_id, s =>
            {
                string kind = s.TargetRequest;
                s.TargetRequest = null;
                if (kind == null)
                {
                    return;
                }
                WorldObject obj = world.Get(_message.ObjectId);
                if (!_message.Success)
                {
                    Info(s, "Targeting cancelled.");
                }
                else if (kind == "loc")
                {
                    Info(s, "You target the location " + _message.Loc + ".");
                }
                else if (_message.IsPermanent)
                {
                    byte state;
                    world.PermanentStates.TryGetValue((uint)_message.ObjectId, out state);
                    SetPermanentState((uint)_message.ObjectId, (byte)(state == 0 ? 1 : 0));
                }
                else if (obj == null)
                {
                    Info(s, "That is not there.");
                }
                else
                {
                    s.Target = obj.Id;
                    Info(s, "You target " + obj.Name + ".");
                }
            });
        }

        private void HandleCustomMenuResponse(string _id, CustomContextMenuResponseMessage _message)
        {
            WithPlayer(_id, s =>
            {
                if (_message.ResponseId == "emote" && EmoteMenu.Contains(_message.SelectedOption))
                {
                    ToWorld(ObjectEventMessage.MessageName, new ObjectEventMessage
                    {
                        ObjectEvents = new ObjectEventData[] { new ObjectEventAnimationData { ObjectId = _message.ResponseObj, AnimationName = _message.SelectedOption.ToLowerInvariant() } }
                    });
                }
                else
                {
                    Info(s, "Nothing happens.");
                }
            });
        }

        private void SetPermanentState(uint _permanentId, byte _state)
        {
            world.PermanentStates[_permanentId] = _state;
            ToWorld(PermanentObjectStateUpdateMessage.MessageName, new PermanentObjectStateUpdateMessage
            {
                PermanentObjectStateUpdates = new[] { new PermanentObjectStateUpdateData { PermanentId = _permanentId, StateIndex = _state } }
            });
        }
        #endregion

        #region Sending
        private void Store<TRequest, TResponse>(string _request, string _response, Func<TRequest, string> _answer)
            where TRequest : InGameStoreRequestMessage
            where TResponse : InGameStoreResponseMessage, new()
        {
            On<TRequest>(_request, (id, m) => Send(id, _response, new TResponse { UUID = m.UUID, JSONResponse = _answer(m) }));
        }

        private void WithPlayer(string _id, Action<GameSession> _action)
        {
            GameSession s;
            if (sessions.TryGetValue(_id, out s) && s.InWorld)
            {
                _action(s);
            }
        }

        private IEnumerable<GameSession> InWorldSessions()
        {
            return sessions.Values.Where(s => s.InWorld).ToList();
        }

        private void ToWorld(string _messageName, object _message)
        {
            foreach (GameSession s in InWorldSessions())
            {
                Send(s.Id, _messageName, _message);
            }
        }

        private void Updates(params ObjectUpdateData[] _updates)
        {
            ToWorld(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = _updates });
        }

        private void Info(GameSession _session, string _text)
        {
            Send(_session.Id, SystemMessage.MessageName, new SystemMessage { Type = "info", Message = _text });
        }

        private void SendScript(GameSession _session, string _name, ClientMessageData _data)
        {
            Send(_session.Id, IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage
            {
                ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = _name, MessageData = _data } }
            });
        }
        #endregion
    }
}
