/*
 * Holds two chat logs, chat and system, with the newest entry at index 0, and draws the visible
 * part onto a fixed set of line widgets. New messages enter through OnChatArrived and
 * SystemMessage, which call UpdateChat. UpdateChat trims the log, measures each entry's line count
 * once, and positions widgets from the scroll offset. Update maps the scrollbar to a line offset,
 * fades the window and lines in or out, sends typed text with the channel command from
 * ChatChannelSelector, and steps through sent-message history with the arrow keys. Line counts in
 * numChat and numSystem are kept in step with entries as they are measured and trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChatWindow : MonoBehaviour
{
	/// <summary>
	/// Total measured lines in allChat; entries still at NumLines -1 are not yet counted.
	/// </summary>
	private int numChat;

	private int numSystem;

	private List<ChatWindow.ChatEntry> allChat = new List<ChatWindow.ChatEntry>();

	private List<ChatWindow.ChatEntry> allSystem = new List<ChatWindow.ChatEntry>();

	public GameObject[] ChatLines;

	public TweenAlpha MainAlphaComp;

	public UIScrollBar ScrollBar;

	public UISprite LockSprite;

	public UIInput ChatEntryInput;

	public UIButtonColor ChatButton;

	public UIButtonColor SystemButton;

	public static int ChatFontSize = 16;

	private static readonly float c_chatFadeDelay = 10f;

	private static readonly int c_maxEntries = 200;

	[HideInInspector]
	public static Rect ChatInputBounds = new Rect(104f, 151f, 410f, 20f);

	private int chatStartIndex;

	private List<string> enterChatHistory = new List<string>();

	/// <summary>
	/// 0 means the empty input line; k shows enterChatHistory[k - 1], so 1 is the most recent sent
	/// text.
	/// </summary>
	private int enterChatHistoryIndex;

	private bool isLocked;

	/// <summary>
	/// Holds the previous frame's showWindow result so that Update reacts only when it changes.
	/// </summary>
	private bool alwaysShowWindow;

	private UISprite chatBG;

	private TweenAlpha[] lineAlphaComps;

	/// <summary>
	/// Set by the tab handlers and consumed on the next Update to give focus back to the input
	/// field.
	/// </summary>
	private bool tabButtonClicked;

	private ChatWindow.ChatTab curTab;

	private List<ChatWindow.ChatEntry> allCurTab
	{
		get
		{
			if (this.curTab == ChatWindow.ChatTab.CHAT)
			{
				return this.allChat;
			}
			return this.allSystem;
		}
	}

	private int numCurTab
	{
		get
		{
			if (this.curTab == ChatWindow.ChatTab.CHAT)
			{
				return this.numChat;
			}
			return this.numSystem;
		}
		// Only CHAT and SYSTEM exist, so exactly one counter is written.
		set
		{
			if (this.curTab == ChatWindow.ChatTab.CHAT)
			{
				this.numChat = value;
				return;
			}
			if (this.curTab == ChatWindow.ChatTab.SYSTEM)
			{
				this.numSystem = value;
			}
		}
	}

	public bool EnterChatHasFocus
	{
		get
		{
			return this.ChatEntryInput.isSelected;
		}
	}

	private void Start()
	{
		this.ChatEntryInput.selectAllTextOnFocus = false;
		this.isLocked = false;
		this.LockSprite.spriteName = "unlock";
		this.chatBG = this.transform.Find("MainElements/ChatBG").GetComponent<UISprite>();
		this.chatBG.gameObject.AddComponent<UIEventListener>().onScroll = new UIEventListener.FloatDelegate(this.OnScroll);
		this.lineAlphaComps = new TweenAlpha[this.ChatLines.Length];
		for (int i = 0; i < this.ChatLines.Length; i++)
		{
			this.lineAlphaComps[i] = this.ChatLines[i].GetComponent<TweenAlpha>();
			this.lineAlphaComps[i].End();
		}
		// Entries queued before Start get the current time, so their fade counts from when the
		// window first exists.
		foreach (ChatWindow.ChatEntry current in this.allChat)
		{
			current.TimeArrived = Time.time;
		}
		foreach (ChatWindow.ChatEntry current2 in this.allSystem)
		{
			current2.TimeArrived = Time.time;
		}
		this.ChatButton.forcePressed = true;
		this.UpdateChat(true);
	}

	private void Update()
	{
		if (this.tabButtonClicked)
		{
			// Focus is restored a frame later, after the tab button click has been handled.
			this.ChatEntryInput.isSelected = true;
			this.tabButtonClicked = false;
		}
		if (this.allCurTab.Count > 0)
		{
			// Scroll value 1 shows the newest lines and 0 the oldest. Example: 30 lines and 10
			// widgets give maxStartIndex = 20, and value 0.25 skips floor(0.75 * 20) = 15 lines.
			int maxStartIndex = Math.Max(0, this.numCurTab - this.ChatLines.Length);
			int startIndex = (int)Math.Floor((1f - this.ScrollBar.value) * maxStartIndex);
			if (startIndex != this.chatStartIndex)
			{
				this.chatStartIndex = startIndex;
				this.UpdateChat(false);
			}
		}
		bool showWindow = this.isLocked || this.ChatEntryInput.isSelected || (this.alwaysShowWindow && (this.IsMouseOverPanel(Input.mousePosition) || this.ScrollBar.isDragging));
		// On the frame the window becomes shown, the panel and every line are made opaque and
		// their tweens stopped.
		if (showWindow && !this.alwaysShowWindow)
		{
			this.MainAlphaComp.value = 1f;
			this.MainAlphaComp.enabled = false;
			foreach (TweenAlpha tweenAlpha in this.lineAlphaComps)
			{
				tweenAlpha.value = 1f;
				tweenAlpha.enabled = false;
			}
		}
		else if (!showWindow && this.alwaysShowWindow)
		{
			// On the frame it stops being shown, the panel tween restarts from full alpha with no
			// delay and the line tweens are rearmed.
			this.MainAlphaComp.value = 1f;
			this.MainAlphaComp.delay = 0f;
			this.MainAlphaComp.enabled = true;
			this.MainAlphaComp.Reset();
			this.UpdateChatTweens();
		}
		this.alwaysShowWindow = showWindow;
		if ((Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) && !DynamicWindowTextField.TextFieldHasFocus)
		{
			if (this.ChatEntryInput.isSelected)
			{
				string text = this.ChatEntryInput.value;
				if (text != "")
				{
					// Plain text gets the channel command prefixed. For example, "hello" on a
					// channel with Command "g" is sent as "/g hello". Text starting with "/" is
					// sent unchanged.
					if (!text.StartsWith("/") && ChatChannelSelector.CurChannel != null && ChatChannelSelector.CurChannel.Command != "")
					{
						text = "/" + ChatChannelSelector.CurChannel.Command + " " + text;
					}
					GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendChat(text);
					// A message is added to the history only if it differs from the most recent
					// entry, so repeats are not stacked.
					if (!this.enterChatHistory.Any<string>() || text != this.enterChatHistory.First<string>())
					{
						this.enterChatHistory.Insert(0, text);
					}
					this.ChatEntryInput.value = "";
				}
				this.ChatEntryInput.isSelected = false;
				this.enterChatHistoryIndex = 0;
			}
			else
			{
				this.ChatEntryInput.isSelected = true;
			}
		}
		else if (Input.GetKeyUp(KeyCode.Slash) && !this.ChatEntryInput.isSelected)
		{
			// Slash opens the input with a leading "/" only if the field is empty, so a half-typed
			// message is kept.
			if (this.ChatEntryInput.value == "")
			{
				this.ChatEntryInput.value = "/";
			}
			this.ChatEntryInput.isSelected = true;
		}
		if (this.ChatEntryInput.isSelected)
		{
			// Up gives +1, which moves to an older entry, and Down gives -1, which moves to a
			// newer one.
			int historyStep = (!Input.GetKeyUp(KeyCode.UpArrow)) ? ((!Input.GetKeyUp(KeyCode.DownArrow)) ? 0 : -1) : 1;
			if (historyStep != 0)
			{
				// Wraps over Count + 1 slots, where slot 0 is the empty line. With 3 entries, Down
				// from 0 gives ((0 - 1) % 4 + 4) % 4 = 3, the oldest entry.
				this.enterChatHistoryIndex = ((this.enterChatHistoryIndex + historyStep) % (this.enterChatHistory.Count + 1) + this.enterChatHistory.Count + 1) % (this.enterChatHistory.Count + 1);
				if (this.enterChatHistoryIndex == 0)
				{
					this.ChatEntryInput.value = "";
				}
				else
				{
					this.ChatEntryInput.value = this.enterChatHistory[this.enterChatHistoryIndex - 1];
				}
			}
		}
	}

	private void OnGUI()
	{
	}

	public void OnLockClicked(GameObject _go)
	{
		if (this.isLocked)
		{
			this.LockSprite.spriteName = "unlock";
		}
		else
		{
			this.LockSprite.spriteName = "lock";
		}
		this.isLocked = !this.isLocked;
	}

	public void OnScrollUpClicked(GameObject _go)
	{
		int maxStartIndex = Math.Max(0, this.numCurTab - this.ChatLines.Length);
		this.ScrollBar.value = Math.Min((float)maxStartIndex, this.ScrollBar.value - 1f / maxStartIndex);
	}

	public void OnScrollDownClicked(GameObject _go)
	{
		int maxStartIndex = Math.Max(0, this.numCurTab - this.ChatLines.Length);
		this.ScrollBar.value = Math.Max(0f, this.ScrollBar.value + 1f / maxStartIndex);
	}

	public void OnChatArrived(string charName, string chatStr)
	{
		string text = "";
		// An empty name adds no "name: " prefix, so the text is shown as is.
		if (charName != "")
		{
			text = charName + ": ";
		}
		this.allChat.Insert(0, new ChatWindow.ChatEntry
		{
			ChatStr = text + chatStr,
			TimeArrived = Time.time
		});
		this.UpdateChat(true);
	}

	public void SystemMessage(string message, string messageType = null)
	{
		// "info" and "sys" go only to the system tab. Any other type, including null, goes to both
		// tabs with a "[System]" prefix.
		if (messageType == "info" || messageType == "sys")
		{
			this.allSystem.Insert(0, new ChatWindow.ChatEntry
			{
				ChatStr = message,
				TimeArrived = Time.time
			});
		}
		else
		{
			this.allChat.Insert(0, new ChatWindow.ChatEntry
			{
				ChatStr = "[System] " + message,
				TimeArrived = Time.time
			});
			this.allSystem.Insert(0, new ChatWindow.ChatEntry
			{
				ChatStr = "[System] " + message,
				TimeArrived = Time.time
			});
		}
		this.UpdateChat(true);
	}

	public void EnterChat(string chatStr)
	{
		this.ChatEntryInput.value = chatStr;
		this.ChatEntryInput.isSelected = true;
	}

	private void OnScroll(GameObject go, float scrollDelta)
	{
		// Clamped to 0..1, the range Update maps onto a line offset.
		this.ScrollBar.value = Mathf.Clamp01(this.ScrollBar.value - scrollDelta);
	}

	private void MoveToEndOfLine()
	{
		TextEditor textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
		textEditor.MoveTextEnd();
		textEditor.SelectNone();
	}

	private void UpdateChat(bool isUpdate)
	{
		// Each call trims at most one entry per log, which is enough because each insertion calls
		// this once. The entry's measured lines are subtracted, and Math.Max keeps an unmeasured
		// -1 from being added back.
		if (this.allSystem.Count > ChatWindow.c_maxEntries)
		{
			ChatWindow.ChatEntry chatEntry = this.allSystem.Last<ChatWindow.ChatEntry>();
			this.numSystem -= Math.Max(0, chatEntry.NumLines);
			this.allSystem.RemoveAt(this.allSystem.Count - 1);
		}
		if (this.allChat.Count > ChatWindow.c_maxEntries)
		{
			ChatWindow.ChatEntry chatEntry2 = this.allChat.Last<ChatWindow.ChatEntry>();
			this.numChat -= Math.Max(0, chatEntry2.NumLines);
			this.allChat.RemoveAt(this.allChat.Count - 1);
		}
		// Trimming still runs when the game UI or its chat window is absent; only drawing is
		// skipped.
		if (GameObjectSingleton<ApplicationController>.Instance.GameUI == null || GameObjectSingleton<ApplicationController>.Instance.GameUI.ChatWindow == null)
		{
			return;
		}
		int lineIndex = 0;
		int widgetIndex = 0;
		int widgetLineIndex = 0;
		GameObject chatLine = this.ChatLines[widgetIndex];
		UILabel label = chatLine.transform.Find("Label").GetComponent<UILabel>();
		float time = Time.time;
		foreach (ChatWindow.ChatEntry current in this.allCurTab)
		{
			if (current.NumLines == -1)
			{
				label.text = current.ChatStr;
				label.fontSize = ChatWindow.ChatFontSize;
				// Lines are measured by rendering into the current label. At font size 16 a line
				// is 22 px, so a 44 px label counts as 2 lines.
				current.NumLines = (int)Mathf.Round(label.height / (label.fontSize * 1.375f));
				this.numCurTab += current.NumLines;
			}
			// lineIndex counts lines above this entry from the newest. The entry is drawn once its
			// last line reaches chatStartIndex.
			if (this.chatStartIndex <= lineIndex + (current.NumLines - 1))
			{
				int visibleLines = lineIndex + current.NumLines - this.chatStartIndex;
				Debug.Log(string.Concat(new object[]
				{
					"entry ",
					current.ChatStr.Substring(0, Math.Min(5, current.ChatStr.Length)),
					", lineIndex: ",
					lineIndex,
					", NumLines: ",
					current.NumLines,
					", WidgetLineIndex: ",
					widgetLineIndex,
					", ChatStartIndex ",
					this.chatStartIndex,
					", Visible Lines: ",
					lineIndex + current.NumLines - this.chatStartIndex,
					" Height: ",
					label.height,
					", FontSize: ",
					label.fontSize
				}));
				// The widget is named after the entry's starting line, a value UpdateChatTweens
				// later parses from the name.
				chatLine.name = lineIndex.ToString();
				label.text = current.ChatStr;
				label.fontSize = ChatWindow.ChatFontSize;
				// Each visible line takes (int)(fontSize * 1.375) + 2 px, which is 24 px at size
				// 16.
				int offsetY = visibleLines * (int)(label.fontSize * 1.375f) + visibleLines * 2;
				chatLine.transform.localPosition = new Vector3(0f, offsetY, 0f);
				chatLine.SetActive(true);
				float age = time - current.TimeArrived;
				// Line fades are set up here only while the window is not being shown; otherwise
				// Update keeps the lines opaque.
				if (!this.alwaysShowWindow)
				{
					if (age < ChatWindow.c_chatFadeDelay)
					{
						this.lineAlphaComps[widgetIndex].delay = ChatWindow.c_chatFadeDelay - age / ChatWindow.c_chatFadeDelay;
						this.lineAlphaComps[widgetIndex].enabled = true;
						this.lineAlphaComps[widgetIndex].Reset();
					}
					else
					{
						this.lineAlphaComps[widgetIndex].value = 0f;
						this.lineAlphaComps[widgetIndex].enabled = false;
					}
				}
				widgetIndex++;
				// Only the lines of this entry below chatStartIndex are counted, so a partly
				// scrolled entry uses fewer rows.
				widgetLineIndex += Math.Min(current.NumLines, lineIndex + current.NumLines - this.chatStartIndex);
				if (widgetLineIndex >= this.ChatLines.Length)
				{
					break;
				}
				chatLine = this.ChatLines[widgetIndex];
				label = chatLine.transform.Find("Label").GetComponent<UILabel>();
			}
			lineIndex += current.NumLines;
		}
		// Widgets not filled by any entry are hidden so old text does not linger.
		if (widgetIndex < this.ChatLines.Length)
		{
			for (int i = widgetIndex; i < this.ChatLines.Length; i++)
			{
				this.ChatLines[i].gameObject.SetActive(false);
			}
		}
		if (isUpdate)
		{
			if (this.allCurTab.Count == 0)
			{
				this.ScrollBar.barSize = 1f;
				this.ScrollBar.value = 0f;
				return;
			}
			// The bar size is the visible share of all lines. For example, 10 widgets over 40
			// lines gives 0.25.
			this.ScrollBar.barSize = Mathf.Min(1f, Mathf.Max(0f, (float)this.ChatLines.Length / (float)this.numCurTab));
			if (!this.ScrollBar.isDragging)
			{
				// A new message snaps the view to the newest lines unless the user is dragging the
				// bar.
				this.ScrollBar.value = 1f;
			}
		}
	}

	private void UpdateChatTweens()
	{
		float time = Time.time;
		foreach (TweenAlpha tweenAlpha in this.lineAlphaComps)
		{
			int index;
			if (int.TryParse(tweenAlpha.gameObject.name, out index) && index < this.allCurTab.Count && time - this.allCurTab[index].TimeArrived < ChatWindow.c_chatFadeDelay)
			{
				tweenAlpha.delay = ChatWindow.c_chatFadeDelay - (time - this.allCurTab[index].TimeArrived) / ChatWindow.c_chatFadeDelay;
				tweenAlpha.enabled = true;
				tweenAlpha.Reset();
			}
			else
			{
				tweenAlpha.value = 1f;
				tweenAlpha.delay = 0f;
				tweenAlpha.enabled = true;
				tweenAlpha.Reset();
			}
		}
	}

	private bool IsMouseOverPanel(Vector3 _mousePosition)
	{
		float uiScale = GameObjectSingleton<ApplicationController>.Instance.GameUI.UIScale;
		// Converts the mouse position into the window's local space using the UI scale. The
		// background is then tested from the origin, and each tab button at its own offset.
		float x = _mousePosition.x * uiScale - base.transform.localPosition.x;
		float y = _mousePosition.y * uiScale - base.transform.localPosition.y;
		UIWidget widget = this.chatBG.GetComponent<UIWidget>();
		if (x >= 0f && x < widget.width && y >= 0f && y < widget.height)
		{
			return true;
		}
		widget = this.ChatButton.GetComponent<UIWidget>();
		if (x >= widget.transform.localPosition.x && x < widget.transform.localPosition.x + widget.width && y >= widget.transform.localPosition.y && y < widget.transform.localPosition.y + widget.height)
		{
			return true;
		}
		widget = this.SystemButton.GetComponent<UIWidget>();
		return x >= widget.transform.localPosition.x && x < widget.transform.localPosition.x + widget.width && y >= widget.transform.localPosition.y && y < widget.transform.localPosition.y + widget.height;
	}

	private void OnSystemClicked(GameObject _go)
	{
		// The new tab is redrawn before the button states change, using that tab's own line count.
		this.curTab = ChatWindow.ChatTab.SYSTEM;
		this.UpdateChat(true);
		this.ChatButton.forcePressed = false;
		this.SystemButton.forcePressed = true;
		this.tabButtonClicked = true;
	}

	private void OnChatClicked(GameObject _go)
	{
		this.curTab = ChatWindow.ChatTab.CHAT;
		this.UpdateChat(true);
		this.ChatButton.forcePressed = true;
		this.SystemButton.forcePressed = false;
		this.tabButtonClicked = true;
	}

	public class ChatEntry
	{
		public string ChatStr;

		public float TimeArrived;

		/// <summary>
		/// -1 marks an entry not yet measured; UpdateChat replaces it on first draw and adds it to
		/// the tab's count.
		/// </summary>
		public int NumLines = -1;
	}

	private enum ChatTab
	{
		CHAT,
		SYSTEM
	}
}
