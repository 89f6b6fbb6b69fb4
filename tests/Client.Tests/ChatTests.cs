using System.Linq;
using System.Collections.Generic;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ToRegion = ShardsMessages.ClientToRegion;

namespace Client.Tests
{
    // Chat typed in the chat window goes out as ChatMessage; chat and system text from the
    // server reach the chat window and the system panels.
    public class ChatTests : SessionTest
    {
        private readonly ChatWindow chat;
        private readonly ChatChannelSelector channels;

        public ChatTests()
        {
            EnterWorld("Town");
            chat = App.GameUI.ChatWindow;
            channels = chat.GetComponentInChildren<ChatChannelSelector>();
            StandInHost.RunFrame();
        }

        private string Line(int _index)
        {
            GameObject line = chat.ChatLines[_index];
            string text = line.transform.Find("Label").GetComponent<UILabel>().text;
            // An inactive line or an empty label counts as no line and returns null.
            return line.activeSelf && text != "" ? text : null;
        }

        private void Type(string _text)
        {
            // The input has to be selected for Return to submit it; Return is held for one frame
            // and released for the next, so it reads as one press.
            chat.ChatEntryInput.isSelected = true;
            chat.ChatEntryInput.value = _text;
            StandInHost.SetKey(KeyCode.Return, true);
            StandInHost.RunFrame();
            StandInHost.SetKey(KeyCode.Return, false);
            StandInHost.RunFrame();
        }

        [Fact]
        public void TypedChatGoesOutWithTheChannelCommandAndSlashCommandsAsScriptCommands()
        {
            // A channel with command "g" prefixes the text with ".x g"; a slash command becomes
            // ".x" and the rest; a channel with an empty command sends the text unchanged.
            channels.UpdateChannelList(new[] { new ChatChannelSelector.ChatChannel { Name = "Guild", Command = "g" } });
            Type("hello all");
            Type("/w bob hi");
            channels.UpdateChannelList(new[] { new ChatChannelSelector.ChatChannel { Name = "Say", Command = "" } });
            Type("plain words");
            Pump(() => Server.Chat.Count == 3);

            Assert.Equal(new[] { ".x g hello all", ".x w bob hi", "plain words" }, Server.Chat);
            // After a submit the input is cleared and deselected.
            Assert.Equal("", chat.ChatEntryInput.value);
            Assert.False(chat.ChatEntryInput.isSelected);
        }

        [Fact]
        public void PlayerChatWithoutASpeakerObjectIsShownInTheChatWindow()
        {
            // Speaker 99 is not in the world, yet its PlayerChat line must show; speaker 98, also
            // absent, sends "say", and its line must not show.
            Send(IncomingChatMessage.MessageName, new IncomingChatMessage { ChatMessages = new[]
            {
                new ChatMessage { SpeakerObjectId = 99, Type = "PlayerChat", CharacterName = "Bob", Message = "hi there" },
                new ChatMessage { SpeakerObjectId = 98, Type = "say", CharacterName = "Mob", Message = "unseen" },
            } });
            Pump(() => Line(0) != null);
            Assert.Equal("Bob: hi there", Line(0));
            Assert.Null(Line(1));
        }

        [Fact]
        public void SystemMessagesReachTheirPanelsAndTheChatWindow()
        {
            Send(SystemMessage.MessageName, new SystemMessage { Type = "info", Message = "You feel rested." });
            Send(SystemMessage.MessageName, new SystemMessage { Type = "event", Message = "A storm gathers." });
            Pump(() => Line(0) != null);

            // Only the event message reaches the chat window's default tab; the info message shows
            // there only after the System tab is clicked.
            Assert.Equal("[System] A storm gathers.", Line(0));
            Assert.Null(Line(1));
            Assert.Contains(App.GameUI.InfoSystemMessagePanel.Labels, l => l.text == "You feel rested.");
            Assert.Equal("A storm gathers.", App.GameUI.EventSystemMessagePanel.EventLabel.text);
            Assert.True(App.GameUI.EventSystemMessagePanel.Contents.activeSelf);

            Assert.True(NGUIStandInHost.Click(chat.SystemButton.gameObject));
            Assert.Equal("[System] A storm gathers.", Line(0));
            Assert.Equal("You feel rested.", Line(1));
            Assert.True(NGUIStandInHost.Click(chat.ChatButton.gameObject));
            Assert.Null(Line(1));
            Assert.True(NGUIStandInHost.Click(chat.LockSprite.gameObject));
            Assert.Equal("lock", chat.LockSprite.spriteName);
        }

        // A speaker in the world: its chat shows over it and in the chat window, its combat text over it until the text fades.
        [Fact]
        public void SpeakerChatAndCombatTextShowOverTheSpeaker()
        {
            ObjectUpdateData bob = ObjectWorld.Mobile(7, 1, "Bob", new Vec3(10, 0, 10));
            bob.AttachedUser = new GameUser();
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = new[] { ObjectWorld.Mobile(5, 1, "Hero", new Vec3(12, 0, 10), true), bob } });
            Pump(() => ClientObjectManager.Instance.GetMobileObjectById(7) != null && App.Player != null);
            OverheadPanel overhead = Object.FindObjectsOfType<OverheadPanel>().Single(p => p.Owner == ClientObjectManager.Instance.GetMobileObjectById(7));
            Send(IncomingChatMessage.MessageName, new IncomingChatMessage { ChatMessages = new[]
            {
                new ChatMessage { SpeakerObjectId = 7, Type = "say", CharacterName = "Bob", Message = "well met" },
                new ChatMessage { SpeakerObjectId = 7, Type = "combat", Message = "-12" },
            } });
            Pump(() => Line(0) != null);

            Assert.Equal("Bob: well met", Line(0));
            // Both texts show over the speaker, the chat before the combat text.
            Assert.Equal(new[] { "well met", "-12" }, overhead.GetComponentsInChildren<UILabel>().Select(l => l.text).Where(t => t == "well met" || t == "-12"));
            // The test waits for the combat text elements to be gone.
            Pump(() => !overhead.GetComponentsInChildren<CombatMessageElement>().Any());
        }

        // The server sets the channel list, picks a channel and pre-fills the chat input.
        [Fact]
        public void ScriptMessagesSetChatChannelsAndEnterChat()
        {
            // One channel as the server sends it: a two-element array of name and command.
            ClientMessageData Pair(string _name, string _command)
            {
                return new ClientMessageData<ClientMessageData[]>(new ClientMessageData[] { new ClientMessageData<string>(_name), new ClientMessageData<string>(_command) });
            }
            Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[]
            {
                new ScriptClientMessage { ClientMessageName = "UpdateChatChannels", MessageData = new ClientMessageData<ClientMessageData[]>(new[] { Pair("Say", ""), Pair("Guild", "g") }) },
                new ScriptClientMessage { ClientMessageName = "SetChatChannel", MessageData = new ClientMessageData<string>("Guild:") },
                new ScriptClientMessage { ClientMessageName = "EnterChat", MessageData = new ClientMessageData<string>("/w ") },
            } });
            Pump(() => chat.ChatEntryInput.isSelected);

            // "Guild:" selects the Guild channel, whose name is stored in PlayerPrefs without the
            // colon.
            Assert.Equal(new[] { "Say", "Guild" }, channels.Channels.Select(c => c.Name));
            Assert.Equal("g", ChatChannelSelector.CurChannel.Command);
            Assert.Equal("Guild", PlayerPrefs.GetString("ChatChannel"));
            Assert.Equal("/w ", chat.ChatEntryInput.value);
        }
    }
}
