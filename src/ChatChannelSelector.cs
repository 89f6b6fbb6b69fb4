/*
 * Keeps the list of chat channels shown in a popup and tracks the selected one in the static
 * CurChannel. ChatWindow reads that field to prefix outgoing text with the channel's command.
 * Start installs a single "Say" channel with an empty command and registers Instance.
 * UpdateChannelList later replaces the list, restores or keeps the selection by name, and stores
 * the chosen name in PlayerPrefs. Popup entries are always Name + ":", which is why the selection
 * handlers compare against that form.
 */
using Shards;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChatChannelSelector : MonoBehaviour
{
	/// <summary>
	/// Shared across all instances; the last selection made by any handler wins.
	/// </summary>
	public static ChatChannelSelector.ChatChannel CurChannel;

	public static ChatChannelSelector Instance;

	private ChatChannelSelector.ChatChannel[] channels;

	/// <summary>
	/// False until the first UpdateChannelList call, which selects the saved channel only on that
	/// first call.
	/// </summary>
	private bool channelsLoaded;

	private UIPopupList popupList;

	public ChatChannelSelector.ChatChannel[] Channels
	{
		get
		{
			return this.channels;
		}
	}

	private void Start()
	{
		this.popupList = base.GetComponent<UIPopupList>();
		ChatChannelSelector.ChatChannel chatChannel = new ChatChannelSelector.ChatChannel();
		ChatChannelSelector.CurChannel = chatChannel;
		chatChannel.Name = "Say";
		ChatChannelSelector.CurChannel.Command = "";
		this.channels = new ChatChannelSelector.ChatChannel[1];
		this.channels[0] = ChatChannelSelector.CurChannel;
		// Each item is the channel name with a trailing colon, so "Say" appears as "Say:".
		this.popupList.items = IEnumerableExtension.ToList<string>(from item in this.channels
		select item.Name + ":");
		this.popupList.value = "Say:";
		ChatChannelSelector.Instance = this;
	}

	public void UpdateChannelList(ChatChannelSelector.ChatChannel[] _channels)
	{
		// A null or empty list falls through to the else branch, which restores the lone "Say"
		// channel.
		if (_channels != null && _channels.Length != 0)
		{
			this.channels = _channels;
			this.popupList.items = IEnumerableExtension.ToList<string>(from item in _channels
			select item.Name + ":");
			// After the first load, the current selection is kept if a channel of the same name
			// still exists. CurChannel is then re-pointed to the new instance so its Command comes
			// from the new list.
			if (this.channelsLoaded && ChatChannelSelector.CurChannel != null && this.channels.Any((ChatChannelSelector.ChatChannel item) => item.Name == ChatChannelSelector.CurChannel.Name))
			{
				ChatChannelSelector.CurChannel = this.channels.First((ChatChannelSelector.ChatChannel item) => item.Name == ChatChannelSelector.CurChannel.Name);
			}
			else if (!this.channelsLoaded && PlayerPrefs.HasKey("ChatChannel"))
			{
				// On the first load the name saved by SaveChannel is restored, or the first
				// channel is used if that name is gone.
				string oldChannel = PlayerPrefs.GetString("ChatChannel");
				if (this.channels.Any((ChatChannelSelector.ChatChannel item) => item.Name == oldChannel))
				{
					ChatChannelSelector.CurChannel = this.channels.First((ChatChannelSelector.ChatChannel item) => item.Name == oldChannel);
				}
				else
				{
					ChatChannelSelector.CurChannel = this.channels.First<ChatChannelSelector.ChatChannel>();
				}
			}
			else
			{
				ChatChannelSelector.CurChannel = this.channels.First<ChatChannelSelector.ChatChannel>();
			}
		}
		else
		{
			ChatChannelSelector.ChatChannel chatChannel = new ChatChannelSelector.ChatChannel();
			ChatChannelSelector.CurChannel = chatChannel;
			chatChannel.Name = "Say";
			ChatChannelSelector.CurChannel.Command = "";
			this.channels = new ChatChannelSelector.ChatChannel[1];
			this.channels[0] = ChatChannelSelector.CurChannel;
		}
		// The popup value is rebuilt from the chosen name so it matches the "Name:" form of the
		// items.
		this.popupList.value = ChatChannelSelector.CurChannel.Name + ":";
		this.channelsLoaded = true;
		this.SaveChannel();
	}

	public void ChangeChannel(string _channel)
	{
		// Drops everything from the first colon before matching, so "Say:" looks up "Say".
		ChatChannelSelector.ChatChannel chatChannel = this.channels.FirstOrDefault((ChatChannelSelector.ChatChannel item) => item.Name == _channel.Remove(_channel.IndexOf(':')));
		if (chatChannel != null)
		{
			this.popupList.value = _channel;
			ChatChannelSelector.CurChannel = chatChannel;
			this.SaveChannel();
		}
	}

	public void OnSelectionChange(string _channel)
	{
		// Matches the full popup text, including the colon, against each Name + ":".
		ChatChannelSelector.ChatChannel chatChannel = this.channels.FirstOrDefault((ChatChannelSelector.ChatChannel item) => item.Name + ":" == _channel);
		if (chatChannel != null)
		{
			ChatChannelSelector.CurChannel = chatChannel;
			this.SaveChannel();
		}
	}

	private void SaveChannel()
	{
		if (ChatChannelSelector.CurChannel != null)
		{
			// Only the name is stored, so the choice can be matched again by UpdateChannelList on
			// the next first load.
			PlayerPrefs.SetString("ChatChannel", ChatChannelSelector.CurChannel.Name);
		}
	}

	public class ChatChannel
	{
		public string Name;

		public string Command = "";
	}
}
