// Stand-in for the game server's chat and script commands (".x ..." and ".xo id ..."), as the client's actions send them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using ShardsMessages.SharedClientMessages;
using ChatIn = ShardsMessages.ClientToRegion.ChatMessage;
using ChatOut = ShardsMessages.RegionToClient.ChatMessage;

namespace GameServer
{
    internal partial class GameplayServer
    {
        private static readonly string[] EmoteMenu = { "Wave", "Bow", "Dance" };
        private const float ProjectileSpeed = 20;
        // A thrown object's template and its hue (ARGB hex) when ".x effect ThrownObject" names none.
        private static readonly string ThrownObjectArgs = "ClientId=" + SmallWorld.ThrownItemClientId + " Hue=FFC08040";

        // Window toggles: command -> window id, title, text.
        private static readonly Dictionary<string, string[]> Windows = new Dictionary<string, string[]>
        {
            { "toggleskillwindow", new[] { "SkillWindow", "Skills", "You have not learned any skills yet." } },
            { "toggleabilitywindow", new[] { "PrestigeBook", "Abilities", "You have no abilities yet." } },
            { "achievement", new[] { "PlayerAchievementWindow", "Achievements", "No achievements yet." } },
            { "friend", new[] { "FriendWindow", "Friends", "Your friends list is empty." } },
            { "guild", new[] { "GuildWindow", "Guild", "You are not in a guild." } },
            { "allegiance", new[] { "Allegiance", "Allegiance", "You have sworn no allegiance." } },
            { "challenge", new[] { "ChallengeWindow", "Challenges", "There are no open challenges." } },
            { "profession", new[] { "ProfessionGuideWindow", "Professions", "You have no profession yet." } },
            { "help", new[] { "HelpWindow", "Help", "Commands: use, target loc|obj|any, edit, transfer [world], dialog, menu, anim/sound/music NAME, effect NAME [Key=Value...], script NAME [ARG|json], time SECS, state ID N, stuck, lootall ID, send|sendall MESSAGE {json}." } },
        };

        private void HandleChat(string _id, ChatIn _message)
        {
            WithPlayer(_id, s =>
            {
                string text = (_message.ChatString ?? "").Trim();
                if (text.StartsWith(".xo "))
                {
                    string[] parts = text.Substring(4).Split(new[] { ' ' }, 2);
                    ulong target;
                    ulong.TryParse(parts[0], out target);
                    RunCommand(s, target, parts.Length > 1 ? parts[1] : "");
                }
                else if (text == ".x" || text.StartsWith(".x "))
                {
                    RunCommand(s, 0, text.Substring(2));
                }
                else if (text.Length > 0)
                {
                    ToWorld(IncomingChatMessage.MessageName, new IncomingChatMessage
                    {
                        ChatMessages = new[] { new ChatOut { SpeakerObjectId = s.Player.Id, Type = "PlayerChat", Message = text, CharacterName = s.Character.Name } }
                    });
                }
            });
        }

        private void RunCommand(GameSession _session, ulong _targetId, string _line)
        {
            string[] words = _line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string command = words[0].ToLowerInvariant();
            string arg = words.Length > 1 ? string.Join(" ", words.Skip(1)) : null;
            ulong argId;
            ulong.TryParse(words.Length > 1 ? words[1] : "", out argId);
            WorldObject player = _session.Player;
            ulong subject = _targetId != 0 ? _targetId : player.Id;
            string[] window;

            switch (command)
            {
                case "use":
                    Use(_session, argId != 0 ? argId : _targetId, words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                    break;
                case "lootall":
                    WorldObject container = world.Get(argId);
                    WorldObject backpack = world.Equipped(player, "Backpack");
                    if (container == null || !container.IsContainer || backpack == null || world.TopLevel(container).Owner != null && world.TopLevel(container) != player)
                    {
                        Info(_session, "There is nothing to loot.");
                        break;
                    }
                    foreach (WorldObject item in world.Objects.Values.Where(o => o.ContainerId == container.Id && !o.Equipped).ToList())
                    {
                        Move(item, backpack.Id, new Vec3(0.5, 0, 0.5), false);
                    }
                    break;
                case "targetobject":
                    _session.Target = argId;
                    break;
                case "target":
                    _session.TargetRequest = arg == "loc" || arg == "any" ? arg : "obj";
                    Send(_session.Id, RequestClientTargetMessage.MessageName, new RequestClientTargetMessage
                    {
                        RequestType = arg == "loc" ? RequestClientTargetMessage.TargetType.TargetLoc
                            : arg == "any" ? RequestClientTargetMessage.TargetType.TargetServerAnyObj
                            : RequestClientTargetMessage.TargetType.TargetServerDynObj,
                        scale = new Vec3(1, 1, 1),
                    });
                    break;
                case "togglecombat":
                    SetProperty(player, "CombatMode", !(bool)player.Props["CombatMode"]);
                    break;
                case "sneak":
                    SetProperty(player, "IsSneaking", arg == "on");
                    break;
                case "stance":
                    SetProperty(player, "CombatStance", arg == null ? "Passive" : char.ToUpperInvariant(arg[0]) + arg.Substring(1).ToLowerInvariant());
                    break;
                case "autotarget":
                    _session.AutoTarget = arg == "on";
                    break;
                case "karmastate":
                    SendScript(_session, "SetKarmaState", new ClientMessageData<string>(arg ?? ""));
                    break;
                case "cancelspellcast":
                    SendScript(_session, "CancelSpellCast", null);
                    break;
                case "stuck":
                    player.Pos = SmallWorld.Spawn;
                    Updates(SmallWorld.Update(player, new MobilePositionEntity { StartPos = player.Pos, Rotation = player.Rot.Y, MoveSpeedModifier = 1, WasBlocked = true }));
                    Info(_session, "You were moved to the spawn point.");
                    break;
                case "resetwindowpos":
                    SendScript(_session, "ClearCachedPanelPositions", null);
                    break;
                case "openstore":
                    SendScript(_session, "OpenStore", new ClientMessageData<string>("http://127.0.0.1:" + host.GamePort + "/store"));
                    break;
                case "togglecharacterwindow":
                    ToggleWindow(_session, "Character" + player.Id, _session.Character.Name, _session.Character.Template + ", Health 100 / 100", false,
                        new ShardsMessages.PortraitFormat { X = 10, Y = 40, Width = 100, Height = 110, TargetObject = player.Id });
                    break;
                case "map":
                    ToggleWindow(_session, "MapWindow", "Map", "You are in " + _session.World + " at " + player.Pos + ".", false,
                        new ShardsMessages.MapElementFormat { X = 10, Y = 40, Width = 280, Height = 110, MapName = _session.World, ShowPlayer = true, ShowDynamicMarkers = true });
                    break;
                case "togglegodwindow":
                    if (_session.Character.ImmortalType != null)
                    {
                        ToggleWindow(_session, "GodCommandWindow", "God Commands", "Nothing to command here.");
                    }
                    else
                    {
                        Info(_session, "Only immortals may do that.");
                    }
                    break;
                case "bugreport":
                case "helpreport":
                    ToggleWindow(_session, "ReportWindow", "Report", "Describe what happened:", true);
                    break;
                case "pets":
                    Info(_session, "You have no pets.");
                    break;
                case "edit":
                    SendScript(_session, "EditObjectTransform", Values(
                        new ClientMessageData<ulong>(argId != 0 ? argId : subject), new ClientMessageData<ulong>(player.Id),
                        new ClientMessageData<string>("edit"), new ClientMessageData<bool>(false)));
                    break;
                case "transform":
                    Transform(_session, words);
                    break;
                case "dialog":
                    SendScript(_session, "ShowDialog", Values(
                        new ClientMessageData<ulong>(player.Id), new ClientMessageData<string>("confirm"), new ClientMessageData<string>("Question"),
                        new ClientMessageData<string>(arg ?? "Are you sure?"), new ClientMessageData<string>("Yes"), new ClientMessageData<string>("No")));
                    break;
                case "dialogresult":
                    Info(_session, "You answered " + (words.Length > 2 ? words[2] : "?") + " to " + arg + ".");
                    break;
                case "menu":
                    Send(_session.Id, OpenCustomContextMenuMessage.MessageName, new OpenCustomContextMenuMessage { MenuItems = EmoteMenu, ResponseObj = player.Id, ResponseId = "emote" });
                    break;
                case "anim":
                    Event(new ObjectEventAnimationData { ObjectId = subject, AnimationName = arg });
                    break;
                case "effect":
                    Event(new ObjectEventEffectData
                    {
                        SourceObjectId = player.Id, TargetObjectId = _targetId, EffectName = words.Length > 1 ? words[1] : null, DurationSecs = 1,
                        VelocityUnitsPerSecond = ProjectileSpeed, EffectArgs = words.Length > 2 ? string.Join(" ", words.Skip(2)) : arg == "ThrownObject" ? ThrownObjectArgs : null,
                    });
                    break;
                case "sound":
                    Event(new ObjectEventSoundData { ObjectId = subject, SoundName = arg });
                    break;
                case "music":
                    Send(_session.Id, ObjectEventMessage.MessageName, new ObjectEventMessage { ObjectEvents = new ObjectEventData[] { new ObjectEventMusicData { MusicName = arg ?? "" } } });
                    break;
                case "script":
                    string[] parts = _line.Trim().Split(new[] { ' ' }, 3, System.StringSplitOptions.RemoveEmptyEntries);
                    string data = parts.Length > 2 ? parts[2] : null;
                    try
                    {
                        SendScript(_session, words.Length > 1 ? words[1] : "", data == null ? null : "[{\"".Contains(data[0]) ? MessageJson.Data(data) : Value(data));
                    }
                    catch (System.Exception e)
                    {
                        Info(_session, "script: " + e.Message);
                    }
                    break;
                case "time":
                    SendScript(_session, "TimeUpdate", Values(new ClientMessageData<double>(double.Parse(arg ?? "0", CultureInfo.InvariantCulture))));
                    break;
                case "state":
                    byte state;
                    if (argId != 0 && words.Length > 2 && byte.TryParse(words[2], out state))
                    {
                        SetPermanentState((uint)argId, state);
                    }
                    break;
                case "send":
                case "sendall":
                    SendCommand(_session, command, _line);
                    break;
                case "transfer":
                    _session.Account.TransferCharacter = _session.Character;
                    _session.Account.TransferWorld = arg ?? _session.World;
                    Send(_session.Id, TransferInitiatedMessage.MessageName, new TransferInitiatedMessage());
                    Send(_session.Id, TransferRegionMessage.MessageName, new TransferRegionMessage { ServerAddress = host.GameAddress, RegionAddress = "region-1", WorldName = _session.Account.TransferWorld });
                    break;
                default:
                    if (Windows.TryGetValue(command, out window))
                    {
                        ToggleWindow(_session, window[0], window[1], window[2]);
                    }
                    else if (command.StartsWith("customaction"))
                    {
                        Info(_session, "Custom action " + command.Substring(12) + " does nothing here.");
                    }
                    else
                    {
                        Info(_session, "Unknown command: " + words[0]);
                    }
                    break;
            }
        }

        // "transform <objId> <identifier> confirm px py pz rx ry rz sx sy sz" or "... cancel", from the transform editor.
        private void Transform(GameSession _session, string[] _words)
        {
            ulong id;
            float[] values = _words.Skip(4).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
            WorldObject obj = _words.Length > 1 && ulong.TryParse(_words[1], out id) ? world.Get(id) : null;
            if (obj == null || _words.Length < 13 || _words[3] != "confirm" || values.Any(float.IsNaN))
            {
                Info(_session, "Transform cancelled.");
                return;
            }
            obj.Pos = new Vec3(values[0], values[1], values[2]);
            obj.Rot = new Vec3(values[3], values[4], values[5]);
            obj.Scale = new Vec3(values[6], values[7], values[8]);
            ComponentEntity position = obj.Kind == Kind.Mobile
                ? new MobilePositionEntity { StartPos = obj.Pos, Rotation = obj.Rot.Y, MoveSpeedModifier = 1, WasBlocked = true }
                : (ComponentEntity)SmallWorld.PositionEntity(obj);
            Updates(SmallWorld.Update(obj, SmallWorld.Base(obj), position));
        }

        // Hotbar slot 1: a server action that asks for a target location.
        private void SendHotbar(GameSession _session)
        {
            var action = new Dictionary<ClientMessageData, ClientMessageData>
            {
                { Value("Slot"), new ClientMessageData<double>(1) },
                { Value("ID"), Value("target") },
                { Value("ActionType"), Value("Command") },
                { Value("DisplayName"), Value("Target") },
                { Value("ServerCommand"), Value("target loc") },
                { Value("Enabled"), new ClientMessageData<bool>(true) },
            };
            SendScript(_session, "UpdateUserAction", Values(new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(action)));
        }

        private void Event(ObjectEventData _event)
        {
            ToWorld(ObjectEventMessage.MessageName, new ObjectEventMessage { ObjectEvents = new[] { _event } });
        }

        private static ClientMessageData Value(string _text)
        {
            double number;
            if (_text == "true" || _text == "false")
            {
                return new ClientMessageData<bool>(_text == "true");
            }
            if (double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return new ClientMessageData<double>(number);
            }
            return new ClientMessageData<string>(_text);
        }

        private static ClientMessageData Values(params ClientMessageData[] _values)
        {
            return new ClientMessageData<ClientMessageData[]>(_values);
        }
    }
}
