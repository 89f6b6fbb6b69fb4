using System.Collections.Generic;
using System.Linq;
using GameServer;
using ShardsMessages;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

namespace Client.Tests
{
    /// <summary>
    /// Server-opened HTML windows: the panel is named "html_" plus the WindowId, and the browser
    /// gets the page's functions and the window's object id.
    /// </summary>
    public class HtmlWindowTests : UiTest
    {
        [Fact]
        public void HtmlWindowRegistersItsFunctionsRunsServerScriptAndCloses()
        {
            StartGame();
            Peer.Send(OpenHtmlWindowMessage.MessageName, new OpenHtmlWindowMessage { WindowId = "news", StartUrl = "http://127.0.0.1/news", ObjectId = 12, Width = 400, Height = 300, StartX = 30, StartY = 40 });
            Assert.True(Pump(() => Panels.HasPanel("html_news")));
            Browser browser = Panels.GetPanel("html_news").GetComponent<Browser>();
            Assert.Equal(("http://127.0.0.1/news", 400, 300), (browser.Url, browser.Width, browser.Height));
            // StartY runs downward on screen, so StartX 30, StartY 40 puts the panel at local (30,
            // -40, 0).
            Assert.Equal(new Vector3(30, -40, 0), browser.transform.localPosition);
            Assert.True(Pump(() => browser.IsRegistered("SendScriptCommand")));
            Assert.True(browser.IsRegistered("IsDragging") && browser.IsRegistered("CloseWindow"));
            // WindowInit receives the ObjectId from the open message, 12 here, as its first
            // argument.
            Assert.Equal(12, (int)browser.CalledFunctions.Single(f => f.Key == "WindowInit").Value[0]);

            browser.CallRegistered("SendScriptCommand", "vote yes");
            Peer.Send(ExecuteJavascriptMessage.MessageName, new ExecuteJavascriptMessage { WindowId = "news", Javascript = "refresh()" });
            // A script command from the page reaches the server as chat with the ".x " prefix, and
            // server Javascript is evaluated in the same browser.
            Assert.True(Pump(() => Peer.Chat.Contains(".x vote yes") && browser.EvaluatedScripts.Contains("refresh()")));

            Peer.Send(CloseHtmlWindowMessage.MessageName, new CloseHtmlWindowMessage { WindowId = "news" });
            // !browser uses Unity's destroyed-object check, so this also waits for the browser's
            // object to be destroyed.
            Assert.True(Pump(() => !Panels.HasPanel("html_news") && !browser));
        }
    }

    public class StoreTests : UiTest
    {
        private readonly GameServerStandIn server = new GameServerStandIn();
        private readonly List<string> serverLog = new List<string>();
        private Browser browser;

        private void OpenStore()
        {
            // The log callback and ServerGot share one lock, so the list is never read while a
            // line is being added.
            server.Start(0, 0, new GameServerOptions { Log = line => { lock (serverLog) serverLog.Add(line); } });
            StartGame(true, server);
            InGameStore store = Ui.InGameStorePanel;
            browser = store.GetComponent<Browser>();
            // The store panel stays inactive until the OpenStore script message arrives.
            Assert.False(store.gameObject.activeSelf);
            ScriptMessageHandler.HandleMessage("OpenStore", new ClientMessageData<string>("http://127.0.0.1/store"));
            // The page's unityRequest function is registered asynchronously, so the URL and input
            // state are only checked once it exists.
            Assert.True(Pump(() => browser.IsRegistered("unityRequest")));
            Assert.Equal("http://127.0.0.1/store", browser.Url);
            Assert.True(store.GetEnableInput());
            Assert.True(store.gameObject.activeSelf);
        }

        private List<JSONNode> Calls(string _function)
        {
            // Only the first argument of each recorded call is kept.
            return browser.CalledFunctions.Where(f => f.Key == _function).Select(f => f.Value[0]).ToList();
        }

        private bool ServerGot(string _text)
        {
            lock (serverLog)
            {
                return serverLog.Any(l => l.Contains(_text));
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The client is torn down before the server it signed in to is stopped.
            server.Stop();
        }

        [Fact]
        public void StoreRequestsReachTheServerAndTheUnpaidReplyReachesThePage()
        {
            // This user data must reach the page as a gemTotal of 120 in a single
            // OnUserDataChanged call.
            server.Billing.SetUserData(120, 5, false);
            OpenStore();
            Assert.True(Pump(() => Calls("OnUserDataChanged").Count == 1));
            Assert.Equal(120, (int)Calls("OnUserDataChanged")[0]["gemTotal"]);

            browser.CallRegistered("unityRequest", "g1", JSONNode.Parse("[\"getSections\"]"));
            browser.CallRegistered("unityRequest", "g2", JSONNode.Parse("[\"Purchase\",{\"itemId\":\"hat\",\"currencyType\":1}]"));
            // Replies can arrive in either order, so each is matched by the guid the page sent.
            Assert.True(Pump(() => Calls("OnUnityReply").Count == 2));
            JSONNode sections = Calls("OnUnityReply").Single(r => (string)r["guid"] == "g1");
            JSONNode purchase = Calls("OnUnityReply").Single(r => (string)r["guid"] == "g2");
            Assert.Equal("success", (string)sections["status"]);
            Assert.Equal("error", (string)purchase["status"]);
            Assert.True(ServerGot("ItemId=hat CurrencyType=1"));

            Assert.True(NGUIStandInHost.Click(Ui.InGameStorePanel.transform.Find("CloseButton").gameObject));
            Assert.False(Ui.InGameStorePanel.GetEnableInput());
            // Input is disabled at once on close, but the panel only goes inactive within two
            // frames.
            StandInHost.RunFrames(2);
            Assert.False(Ui.InGameStorePanel.gameObject.activeSelf);
        }

        // The page's order id arrives boxed as an int.
        [Fact]
        public void FinalizingAPurchaseSendsTheOrderIdAndARefusalIsNotForwarded()
        {
            OpenStore();
            browser.CallRegistered("unityRequest", "g3", JSONNode.Parse("[\"finalizePurchase\",42]"));
            browser.CallRegistered("unityRequest", "g4", JSONNode.Parse("[\"finalizeSubscriptionPurchase\",43]"));
            Assert.True(Pump(() => ServerGot("InGameStoreFinalizeGemPurchaseResponseMessage") && ServerGot("InGameStoreFinalizeSubscriptionPurchaseResponseMessage")));
            Assert.True(ServerGot("OrderId=42") && ServerGot("OrderId=43"));
            // A refused finalize sends nothing back; waiting 100 ms gives a stray reply time to
            // show up before asserting none came.
            PumpFor(100);
            Assert.Empty(Calls("OnUnityReply"));
        }
    }
}
