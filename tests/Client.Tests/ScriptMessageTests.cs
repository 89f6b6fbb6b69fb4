using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    // IncomingScriptClientMessage -> ScriptMessageHandler, by groups of related names.
    public class ScriptMessageTests : SessionTest
    {
        private readonly LocalPlayer player;

        /// <summary>
        /// Each test starts in Town with a local player. One frame lets the player set up before
        /// any script message arrives.
        /// </summary>
        public ScriptMessageTests()
        {
            EnterWorld("Town");
            player = MakePlayer();
            StandInHost.RunFrame();
        }

        /// <summary>
        /// CurrentPage is static, so it is reset here or the page would carry into the next test.
        /// </summary>
        public override void Dispose()
        {
            HotbarItemAction.CurrentPage = 0;
            base.Dispose();
        }

        /// <summary>
        /// All messages go in one batch and are handled in order. The wait then runs until _done
        /// holds.
        /// </summary>
        private void Script(Func<bool> _done, params (string Name, ClientMessageData Data)[] _messages)
        {
            Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage
            {
                ClientMessages = _messages.Select(m => new ScriptClientMessage { ClientMessageName = m.Name, MessageData = m.Data }).ToArray()
            });
            Pump(_done);
        }

        private static ClientMessageData V<T>(T _value)
        {
            return new ClientMessageData<T>(_value);
        }

        private static ClientMessageData Arr(params ClientMessageData[] _items)
        {
            return new ClientMessageData<ClientMessageData[]>(_items);
        }

        /// <summary>
        /// Keys are wrapped as string message data, the form the handler looks them up by.
        /// </summary>
        private static ClientMessageData Dict(params (string Key, ClientMessageData Value)[] _entries)
        {
            return new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(_entries.ToDictionary(e => V(e.Key), e => e.Value));
        }

        // Also the ScriptMessageHandler hotbar-page mend: on page 1, server slot 14 (1-based) is the
        // element with HotbarIndex 3, and it is redrawn.
        [Fact]
        public void HotbarActionCooldownAndActivationReachTheSlotOnTheCurrentPage()
        {
            HotbarItemAction.CurrentPage = 1;
            Transform icon = App.GameUI.transform.Find("HUD/ActionPanel/Ability4/Icon");
            UILabel iconText = icon.Find("IconText").GetComponent<UILabel>();
            GameObject activated = icon.Find("Activated").gameObject;

            // Slots arrive as 1-based doubles, so slot 14 lands in HotbarActions[13].
            Script(() => player.HotbarActions[13] != null,
                ("UpdateUserAction", Arr(Dict(("Slot", V(14.0)), ("ID", V("fireball")), ("ActionType", V("Spell")), ("IconText", V("Fb"))))));
            Assert.Equal("fireball", player.HotbarActions[13].ServerId);
            // The icon is drawn once before the update, so the redraw of the changed text is what
            // gets checked.
            StandInHost.RunFrame();
            Script(() => player.HotbarActions[13].IconText == "F2",
                ("UpdateUserAction", Arr(Dict(("Slot", V(14.0)), ("ID", V("fireball")), ("ActionType", V("Spell")), ("IconText", V("F2"))))));
            Assert.Equal("F2", iconText.text);

            Script(() => player.HotbarActions[13].Activated,
                ("ActivateCooldown", Arr(V("Spell"), V("fireball"), V(2.5))),
                ("SetActionActivated", Arr(V("Spell"), V("fireball"), V(true))));
            StandInHost.RunFrame();
            // The 2.5 s cooldown becomes 2500 ms. The 100 ms tolerance covers the frames that ran
            // since.
            Assert.Equal(2500, player.HotbarActions[13].CooldownRemainingMS, 100.0);
            Assert.True(activated.activeSelf);

            // An entry holding only Slot empties that slot.
            Script(() => player.HotbarActions[13] == null, ("UpdateUserAction", Arr(Dict(("Slot", V(14.0))))));
        }

        [Fact]
        public void SkillsGroupConflictsAndPathfindingFlagsAreSetOnThePlayer()
        {
            // Conflict 21 is added and then cleared by an empty type, so only 20 remains. The two
            // pathfinding messages set separate flags, so both end up applied. An unknown name is
            // included in the batch as well.
            Script(() => !player.ServerAllowPathFinding,
                ("SkillList", Arr(Arr(V("Magery"), V("Magery Skill"), V("Magic"), V("Casting spells")))),
                ("UpdateSkills", Arr(Arr(V("Magery"), V(42.0), V(100.0), V(5.0), V(10.0)))),
                ("PlayerRunSpeeds", Arr(V(4.0), V(7.5))),
                ("UpdateGroupMembers", Arr(V(11UL), V(12UL))),
                ("UpdateMobileConflictStatus", Arr(V(20UL), V("Aggressor"), V(30.0))),
                ("UpdateMobileConflictStatus", Arr(V(21UL), V("Aggressor"))),
                ("UpdateMobileConflictStatus", Arr(V(21UL), V(""))),
                ("AllowMobileFrameDrags", V("true")),
                ("ConfigurePathfinding", V("ForcePathfindingEnabled")),
                ("ConfigurePathfinding", V("DisablePathfinding")),
                ("NoSuchMessage", V("ignored")));

            Assert.Equal("Magery Skill", DestructibleInstance.StaticSkillInfo["Magery"].DisplayName);
            Assert.Equal(42.0, player.SkillValues["Magery"].SkillValue);
            Assert.Equal(new[] { 4f, 7.5f }, LocalPlayer.ValidRunSpeeds);
            Assert.Equal(new ulong[] { 11, 12 }, player.GroupMembers.OrderBy(id => id));
            Assert.Equal(new ulong[] { 20 }, player.Conflicts.Keys);
            Assert.Equal("Aggressor", player.Conflicts[20].Type);
            Assert.True(player.ServerAllowMobileBarDrags);
            Assert.True(player.ServerForceEnablePathfinding);

            // Both clear messages carry a 0.0 value.
            Script(() => player.GroupMembers.Count == 0 && player.Conflicts.Count == 0, ("ClearGroup", V(0.0)), ("ClearMobileConflicts", V(0.0)));
        }

        [Fact]
        public void TimeOfDayMapMarkersAndUrlsFromTheServer()
        {
            DayNightCycle cycle = new GameObject("DayNight").AddComponent<DayNightCycle>();
            // Stdout is captured to see which URLs reach Application.OpenURL. It is restored in
            // finally so a failed wait cannot leave it redirected.
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // TimeUpdate is current time, day length and night length, in seconds.
                Script(() => cycle.dayDurationSecs == 600.0,
                    ("TimeUpdate", Arr(V(100.0), V(600.0), V(300.0))),
                    ("UpdateMapMarkers", Arr(
                        Dict(("Icon", V("town")), ("Location", V(new Vec3(10, 0, 20))), ("Tooltip", V("Helm")), ("MinimapVisibility", V(false))),
                        Dict(("Tooltip", V("no icon, dropped"))))),
                    ("OpenURL", V("https://example.org/news")),
                    ("OpenURL", V("file:///etc/passwd")));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Equal(300.0, cycle.nightDurationSecs);
            // Current time may advance up to a second during the wait.
            Assert.InRange(cycle.currentTimeSecs, 100.0, 101.0);
            // The entry without an Icon is dropped. Map visibility defaults to true when it is not
            // sent.
            MapIconEntry marker = Assert.Single(App.GameUI.MapMarkers);
            Assert.Equal("town", marker.SpriteName);
            Assert.Equal("Helm", marker.Tooltip);
            Assert.True(marker.MapVisibility);
            Assert.False(marker.MinimapVisibility);
            Assert.Contains("Application.OpenURL: https://example.org/news", log.ToString());
            Assert.DoesNotContain("Application.OpenURL: file:", log.ToString());
        }
    }
}
