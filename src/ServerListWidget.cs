/*
 * Shows a scrollable page of server rows from a list handed in through OnServerListUpdate, with
 * selection, sorting, pinging and connect buttons. DoServerListUpdate builds cachedFilteredList,
 * shuffled by a seed or sorted once a column header is clicked, and fills the fixed ServerEntries
 * widgets starting at startEntryIndex. It also finds the remembered selection again in the new
 * order. Update turns the scroll bar position into startEntryIndex and redraws when it changes. It
 * also keeps both connect buttons in step with IsConnecting and pings each listed server about
 * every ten seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


public class ServerListWidget : MonoBehaviour
{
    public ServerEntryWidget[] ServerEntries;
    public GameObject RetrievingEntry;
    public UIImageButton CustomConnectButton;
    public UIInput CustomServerAddress;
    public UIImageButton LaunchButton;

    public GameObject NewsParent;
    public UILabel NewsLabel;

    public UILabel ServerDetailsLabel;

    public UILabel StatusLabel;

    public UIScrollBar ScrollBar;

    /// <summary>
    /// Index into cachedFilteredList, or -1 for no selection; row widgets are offset from it by
    /// startEntryIndex.
    /// </summary>
    private int selectedServerIndex = -1;

    /// <summary>
    /// Set while a connect request is under way; it disables both connect buttons and blocks
    /// further clicks until OnEnable clears it.
    /// </summary>
    [HideInInspector]
    public bool IsConnecting;

    /// <summary>
    /// cachedServerList holds the list last passed in; cachedFilteredList is the ordered copy that
    /// the scroll bar, pinging and selection index work on.
    /// </summary>
    private List<ApplicationController.ServerListEntry> cachedServerList;
    private List<ApplicationController.ServerListEntry> cachedFilteredList;

    /// <summary>
    /// Index in the filtered list of the entry shown in the first row widget.
    /// </summary>
    private int startEntryIndex;
    /// <summary>
    /// 1 for ascending, -1 for descending; it applies to both the primary and the secondary sort.
    /// </summary>
    private int order = 1;

    private enum Sort {
        ServerName,
        Players,
        Ping,
    }
    private Sort curSort;
    private Sort secondarySort;
    
	/// <summary>
	/// Orders entries by curSort and breaks ties with secondarySort, both in the direction set by
	/// order.
	/// </summary>
	private class ServerEntryComparer : IComparer<ApplicationController.ServerListEntry>
	{
		public Sort curSort;
		public Sort secondarySort;
		public int order;
		
		/// <summary>
		/// A positive order compares x to y; any other value swaps them to reverse the result. A
		/// Sort value not listed here counts as equal.
		/// </summary>
		public int Compare(Sort sort, ApplicationController.ServerListEntry x, ApplicationController.ServerListEntry y)
		{
			if (sort == Sort.ServerName) {
				if (order > 0)
					return x.ServerName.CompareTo(y.ServerName);
				else
					return y.ServerName.CompareTo(x.ServerName);
			} else if (sort == Sort.Players) {
				if (order > 0)
					return x.CurPlayers.CompareTo(y.CurPlayers);
				else
					return y.CurPlayers.CompareTo(x.CurPlayers);
			} else if (sort == Sort.Ping) {
				if (order > 0)
					return x.Ping.CompareTo(y.Ping);
				else
					return y.Ping.CompareTo(x.Ping);
			}
			return 0;
		}
		
		public int Compare(ApplicationController.ServerListEntry x, ApplicationController.ServerListEntry y)
		{
			int res = Compare(curSort, x, y);
			if (res == 0)
				return Compare(secondarySort, x, y);
			return res;
		}
	}
	/// <summary>
	/// Seed for the shuffle used until a header is clicked; the filtered list is rebuilt in input
	/// order before each shuffle, so the same seed gives the same row order on every scroll redraw.
	/// </summary>
	private int sortSeed;
	/// <summary>
	/// Becomes true on the first header click and switches ordering from the shuffle to
	/// ServerEntryComparer.
	/// </summary>
	private bool manualSort;
	
    void Start ()
    {
        
    }
    
    /// <summary>
    /// Resets the connect state each time the panel is shown and restores the launch label that the
    /// click handlers set to CONNECTING.
    /// </summary>
    public void OnEnable()
    {
        IsConnecting = false;

        selectedServerIndex = -1;
        LaunchButton.transform.Find("Label").GetComponent<UILabel>().text = "Enter World";
    }
    
    public void OnClose() {
        cachedServerList.Clear();
    }
	
	private void Update ()
	{
		// Each isEnabled is written only when it has to change: launch needs a selection and no
		// connect in progress, and custom connect needs a non-empty address.
		if (LaunchButton.isEnabled && (GetSelectedServerEntry() == null || IsConnecting))
            LaunchButton.isEnabled = false;
        else if (!LaunchButton.isEnabled && GetSelectedServerEntry() != null && !IsConnecting)
            LaunchButton.isEnabled = true;

        if (CustomConnectButton.isEnabled && (CustomServerAddress.value == "" || IsConnecting))
            CustomConnectButton.isEnabled = false;
        else if (!CustomConnectButton.isEnabled && CustomServerAddress.value != "" && !IsConnecting)
            CustomConnectButton.isEnabled = true;
        
        if (cachedServerList != null)
        {
            // Maps the scroll bar's 0..1 value onto the first row shown, e.g. 30 filtered entries
            // and 10 widgets give maxStart 20, and a value of 0.5 gives startEntryIndex 10.
            int maxStart = Math.Max(0, cachedFilteredList.Count - ServerEntries.Length);
            int newStartEntryIndex = (int)Math.Floor(ScrollBar.value * maxStart);
            if (newStartEntryIndex != startEntryIndex) {
                startEntryIndex = newStartEntryIndex;
                DoServerListUpdate(cachedServerList, false);
            }
            
            // NextPing drives a ten-second cycle per entry; between pings, a finished Ping has its
            // time copied into the entry and its label and is then dropped.
            foreach (var item in cachedFilteredList) {
                if (DateTime.Now > item.NextPing) {
                    // A ping still pending when the next slot arrives counts as a timeout and
                    // shows 9999 before a new one starts.
                    if (item.PingObj != null && !item.PingObj.isDone) {
                        item.Ping = 9999;
                        if (item.EntryWidget != null)
                            item.EntryWidget.transform.Find("Ping").GetComponent<UILabel>().text = "9999";
                    }
                    
                    IPAddress[] ipAddrs = null;
                    try {
                        // Only the host part before any colon is resolved; the port plays no part
                        // in the ping.
                        ipAddrs = Dns.GetHostAddresses(item.AddressStr.Split(':')[0]);
                    } catch (Exception) {
                        item.Ping = 9999;
                        if (item.EntryWidget != null)
                            item.EntryWidget.transform.Find("Ping").GetComponent<UILabel>().text = "9999";
                        // A host that fails to resolve shows 9999, and with NextPing at
                        // DateTime.MaxValue it is not pinged again.
                        item.NextPing = DateTime.MaxValue;
                        continue;
                    }
                    // Only the first resolved address is pinged.
                    if (ipAddrs != null && ipAddrs.Length > 0)
                        item.PingObj = new Ping(ipAddrs[0].ToString());
                    
                    item.NextPing = DateTime.Now + TimeSpan.FromSeconds(10);
                } else {
                    if (item.PingObj != null && item.PingObj.isDone) {
                        if (item.EntryWidget != null && item.Ping != item.PingObj.time)
                            item.EntryWidget.transform.Find("Ping").GetComponent<UILabel>().text = item.PingObj.time.ToString();
                        item.Ping = item.PingObj.time;
                        item.PingObj = null;
                    }
                }
            }
		}
    }

    public void SetNews(string newsStr) {
        // A null or empty string hides the news area instead of showing an empty label.
        if (newsStr == null || newsStr == "") {
            NewsParent.SetActive(false);
        } else {
            NewsParent.SetActive(true);
            NewsLabel.text = newsStr;
        }
    }

    private void OnMultiplayerConnectClicked(GameObject _go) {
        if (CustomServerAddress.value != null && CustomServerAddress.value != "" && !IsConnecting) {
            IsConnecting = true;

            // The text is saved as typed, before the default port is added.
            PlayerPrefs.SetString("customConnectStr", CustomServerAddress.value);

            string customConnectStr = CustomServerAddress.value;
            // An address without a colon gets port 3000, e.g. "myhost" is sent as "myhost:3000".
            if (!customConnectStr.Contains(':'))
                customConnectStr += ":3000";
            
            GameObjectSingleton<ApplicationController>.Instance.SendServerSelected(customConnectStr);
            
            // The server name label shows the text as typed, without the added port.
            FindObjectOfType<LoginUI>().CharacterServerNameLabel.text = CustomServerAddress.value;
            
            
            LaunchButton.isEnabled = false;
            LaunchButton.transform.Find("Label").GetComponent<UILabel>().text = "CONNECTING";
            
            _go.GetComponent<UIImageButton>().isEnabled = false;
        }
    }
    
    /// <summary>
    /// DoServerListUpdate's default-server auto-launch also calls this with a null object, so the
    /// sender is disabled only when one is given.
    /// </summary>
    private void OnLaunchButtonClicked(GameObject _go) {
        var selEntry = GetSelectedServerEntry();
        
        if (selEntry != null && !IsConnecting) {
            IsConnecting = true;
            
            GameObjectSingleton<ApplicationController>.Instance.SendServerSelected(selEntry.AddressStr);
            FindObjectOfType<LoginUI>().CharacterServerNameLabel.text = selEntry.ServerName;
            
            
            LaunchButton.isEnabled = false;
            LaunchButton.transform.Find("Label").GetComponent<UILabel>().text = "CONNECTING";
            
            if (_go != null)
                _go.GetComponent<UIImageButton>().isEnabled = false;
        }
    }
    
    public void OnServerListUpdate(List<ApplicationController.ServerListEntry> serverList) {
        DoServerListUpdate(serverList, true);
    }
    
    /// <summary>
    /// Accepts every entry, so the filtered list keeps the whole server list.
    /// </summary>
    bool VisibleOnCurrentTable(ApplicationController.ServerListEntry entry) {
        return true;
    }
    
    /// <summary>
    /// Seeded Fisher-Yates shuffle in place: each step swaps position n with a random position from
    /// 0 to n.
    /// </summary>
    private void ShuffleServerList(IList<ApplicationController.ServerListEntry> list, int seed) {
        System.Random rng = new System.Random(seed);
        int n = list.Count;
        while (n > 1) {
            n--;
            int k = rng.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    
    /// <summary>
    /// OnServerListUpdate calls this with isUpdate true for a new list; scroll and sort redraws
    /// pass false and leave the scroll bar as the user set it.
    /// </summary>
    private void DoServerListUpdate(List<ApplicationController.ServerListEntry> serverList, bool isUpdate) {
        // The Retrieving row shows while there is no list or it is empty.
        RetrievingEntry.SetActive(serverList == null || serverList.Count == 0);

        if (serverList != null)
        {
            // The selection is read before cachedFilteredList is rebuilt, so it points into the
            // old order and is found again below by address and name.
            var selEntry = GetSelectedServerEntry();

            // With a saved defaultServer, an entry whose name starts with it replaces the
            // selection; the scan starts at startEntryIndex and the last match wins. Only address
            // and name are copied, which is all the later match compares.
            if (PlayerPrefs.HasKey("defaultServer"))
            {
                string defaultServer = PlayerPrefs.GetString("defaultServer");

                foreach (var item in serverList.Where(item => VisibleOnCurrentTable(item)).Skip(startEntryIndex))
                {
                    if (item.ServerName.StartsWith(defaultServer))
                    {
                        selEntry = new ApplicationController.ServerListEntry();

                        selEntry.AddressStr = item.AddressStr;
                        selEntry.ServerName = item.ServerName;
                    }
                }
            }
            
            Debug.Log("Selected: "+(selEntry != null ? selEntry.ServerName : "None"));
            
            cachedFilteredList = serverList.Where(item => VisibleOnCurrentTable(item)).ToList();
            if (manualSort) {
				cachedFilteredList.Sort(new ServerEntryComparer()
                {
                    curSort = curSort,
                    secondarySort = secondarySort,
                    order = order,
                });
            } else {
                ShuffleServerList(cachedFilteredList, sortSeed);
            }
            
            // Finds the selection's index in the new order; if several entries share its address
            // and name, the last one is taken.
            int i = 0;
            bool foundSelected = false;
            int foundSelectedIndex = 0;
            if (selEntry != null) {
                foreach (var item in cachedFilteredList) {
                    if (item.AddressStr == selEntry.AddressStr && item.ServerName == selEntry.ServerName) {
                        foundSelected = true;
                        foundSelectedIndex = i;
                    }
                    i++;
                }
            }
            
            // Keeps the first shown row within 0 and Count minus the widget count, so the last
            // page is full when the list is long enough.
            if (startEntryIndex > cachedFilteredList.Count - ServerEntries.Length)
                startEntryIndex = Math.Max(0, cachedFilteredList.Count - ServerEntries.Length);
            
            
            Debug.Log("Found: "+foundSelected+", "+foundSelectedIndex+", "+(foundSelectedIndex - startEntryIndex));
            
            i = 0;
            // Widget i shows filtered entry startEntryIndex + i; the loop stops when the widgets
            // run out, and widgets left over are hidden below.
            foreach (var item in cachedFilteredList.Where(item => VisibleOnCurrentTable(item)).Skip(startEntryIndex)) {
                string modName = item.ModName;
                if (modName == null || modName == "") modName = "Default";
                
                ServerEntryWidget widget = ServerEntries[i];
                
                // foundSelectedIndex minus startEntryIndex is the selected row's position on this
                // page; it matches no i when the selection is scrolled off.
                if (foundSelected && (foundSelectedIndex - startEntryIndex) == i)
                    widget.Selected = true;
                else
                    widget.Selected = false;

                widget.gameObject.SetActive(true);
                widget.transform.Find("ServerName").GetComponent<UILabel>().text = NGUIText.StripSymbols(item.ServerName);
                
				// Only a MaxPlayers of 0 shows FULL; the current player count is not shown in this
				// column.
				string playerCountStr = "OPEN";
				if (item.MaxPlayers == 0)
					playerCountStr = "FULL";

                widget.transform.Find("Players").GetComponent<UILabel>().text = playerCountStr;
				// int.MaxValue, meaning no ping result, shows a dash; other values are capped at
				// 9999.
				widget.transform.Find("Ping").GetComponent<UILabel>().text = item.Ping != int.MaxValue ? Math.Min(9999, item.Ping).ToString() : "-";
                widget.transform.Find("Lock").gameObject.SetActive(item.WhitelistRequired);
                // The widget is named after its absolute index in the filtered list.
                widget.name = (startEntryIndex+i).ToString();
                // Lets the ping code in Update write to the row that now shows this entry.
                item.EntryWidget = widget;
                
                // Click messages from the row's buttons are redirected to this object.
                foreach (var button in widget.GetComponentsInChildren<UIButtonMessage>()) {
                    if (button.trigger == UIButtonMessage.Trigger.OnClick) {
                        button.target = this.gameObject;
                    }
                }

                i++;
                if (i >= ServerEntries.Length) break;
            }
            
            if (i < ServerEntries.Length) {
                for (int k = i; k < ServerEntries.Length; k++)
                    ServerEntries[k].gameObject.SetActive(false);
            }

            cachedServerList = serverList;

            // selectedServerIndex is set before the auto-launch below, which reads it through
            // GetSelectedServerEntry.
            if (foundSelected)
                selectedServerIndex = foundSelectedIndex;
            else
                selectedServerIndex = -1;

            if (isUpdate) {
                if (cachedFilteredList.Count == 0) {
                    ScrollBar.barSize = 1.0f;
                    ScrollBar.value = 0.0f;
                } else {
                    // barSize is the visible fraction, e.g. 10 widgets over 30 entries give about
                    // 0.33.
                    ScrollBar.barSize = Mathf.Min(1f, Mathf.Max(0.0f, (float)ServerEntries.Length / cachedFilteredList.Count));
                    int maxStart = Math.Max(0, cachedFilteredList.Count - ServerEntries.Length);
                    // A hundredth of a row above the start keeps Update's Floor on this row
                    // despite float rounding, e.g. row 13 of 22.
                    ScrollBar.value = maxStart > 0 ? (startEntryIndex + 0.01f) / maxStart : 0.0f;
                }
            }
            
            // A selection matching the saved defaultServer connects right away, as if the launch
            // button were pressed.
            if (PlayerPrefs.HasKey("defaultServer"))
            {
                string defaultServer = PlayerPrefs.GetString("defaultServer");

                if (selEntry != null && selEntry.ServerName.StartsWith(defaultServer))
                {
                    OnLaunchButtonClicked(null);
                }
            }
        }
    }
    
    /// <summary>
    /// Marks the clicked row selected and turns its position into an absolute index by adding
    /// startEntryIndex. Other rows are cleared only when the clicked object itself carries a
    /// ServerEntryWidget.
    /// </summary>
    private void OnServerListEntryClicked(GameObject clickedObj) {
        selectedServerIndex = -1;
        int i = 0;
        foreach (var item in ServerEntries) {
            if (clickedObj == item.gameObject) {
                item.GetComponent<ServerEntryWidget>().Selected = true;
                selectedServerIndex = startEntryIndex+i;
                
            } else if (clickedObj.GetComponent<ServerEntryWidget>() != null) {
                item.GetComponent<ServerEntryWidget>().Selected = false;
            }
            
            i++;
        }
        
        var selectedEntry = GetSelectedServerEntry();
        if (selectedEntry != null) {
            string modName = selectedEntry.ModName != null ? NGUIText.StripSymbols(selectedEntry.ModName) : "Default";
            string srvDesc = selectedEntry.ServerDescription != null ? NGUIText.StripSymbols(selectedEntry.ServerDescription) : "";

            // The bracketed hex codes and [-] are NGUI color tags around each value; mod name and
            // description are stripped of symbols first, but the server name is not.
            ServerDetailsLabel.text = "Server: [BDBDBD]"+selectedEntry.ServerName+"[-]\nRuleset: [BDBDBD]"+modName+"[-]\n\nDescription: [BDBDBD]"+srvDesc+"[-]";
        } else {
            ServerDetailsLabel.text = "";
        }
    }

    /// <summary>
    /// Returns null for -1 or for an index past the end of the current filtered list.
    /// </summary>
    private ApplicationController.ServerListEntry GetSelectedServerEntry() {
        if (selectedServerIndex >= 0 && cachedFilteredList.Count > selectedServerIndex) {
            return cachedFilteredList[selectedServerIndex];
        }
        return null;
    }
    
    /// <summary>
    /// A new column becomes the primary sort with its default direction (players descending, name
    /// and ping ascending), and the previous column becomes the tie-breaker. Clicking the current
    /// column flips the order; since curSort starts as ServerName, a first click on the name header
    /// reverses it.
    /// </summary>
    private void OnSort(GameObject go) {
        manualSort = true;
        
        Sort sortMode = Sort.ServerName;
        int comparedir = 1;
        if (go.name == "ServerNameButton") {
            comparedir = 1;
            sortMode = Sort.ServerName;
        } else if (go.name == "PlayersButton") {
            comparedir = -1;
            sortMode = Sort.Players;
        } else if (go.name == "PingButton") {
            comparedir = 1;
            sortMode = Sort.Ping;
        }
        
        if (sortMode != curSort) {
            order = comparedir;
            secondarySort = curSort;
            curSort = sortMode;
        } else {
            order = order == 1 ? -1 : 1;
        }
        
        // Redraws without touching the scroll bar, so startEntryIndex stays where it was.
        DoServerListUpdate(cachedServerList, false);
    }
}
