using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ClientToRegion = ShardsMessages.ClientToRegion;

namespace Client.Tests
{
    public class ContainerTests : EngineTest
    {
        private readonly ObjectWorld world;

        public ContainerTests()
        {
            world = new ObjectWorld();
        }

        public override void Dispose()
        {
            world.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The hero stands one unit from the chest. NumItems matches the items passed, so _items
        /// must not be empty, since Last throws on an empty array. All items exist before the open
        /// is sent, and 10 frames let the panel lay out.
        /// </summary>
        private ContainerPanel OpenChest(params ObjectUpdateData[] _items)
        {
            world.Spawn(1, 1, "Hero", new Vec3(10, 0, 13), true);
            world.Objects(new[] { ObjectWorld.Item(10, 3, "Chest", new Vec3(10, 0, 14), 0, false, ObjectWorld.Dbl("Capacity", 10), ObjectWorld.Dbl("NumItems", _items.Length)) }.Concat(_items).ToArray());
            world.WaitFor(_items.Last().ObjectId);
            world.Send(OpenContainerMessage.MessageName, new OpenContainerMessage { ContainerId = 10 });
            Assert.True(world.Pump(() => FloatingPanelManager.Instance.GetPanel("Container10") != null));
            StandInHost.RunFrames(10);
            return (ContainerPanel)FloatingPanelManager.Instance.GetPanel("Container10");
        }

        private static ContainerListViewElement[] Rows(ContainerPanel _panel)
        {
            // Elements with ObjectId 0 hold no item; ordering by ItemIndex gives the order shown
            // on screen.
            return _panel.ListViewItemsParent.GetComponentsInChildren<ContainerListViewElement>().Where(e => e.ObjectId != 0).OrderBy(e => e.ItemIndex).ToArray();
        }

        private void UpdatePanels(int _frames)
        {
            for (int i = 0; i < _frames; i++)
            {
                // Panel updates are driven by hand each frame, here with no panel under the mouse.
                FloatingPanelManager.Instance.SendPanelUpdates(null);
                StandInHost.RunFrame();
            }
        }

        [Fact]
        public void OpenContainerShowsItsItemsAndCloseTellsTheServer()
        {
            ContainerPanel panel = OpenChest(
                ObjectWorld.Item(11, 5, "Short Sword", new Vec3(0.5, 0, 0.3), 10, false, ObjectWorld.Dbl("Weight", 3)),
                ObjectWorld.Item(12, 4, "Gold Coins", new Vec3(0.2, 0, 0.2), 10, false, ObjectWorld.Dbl("Weight", 1)));
            Assert.Equal("Chest", panel.NameLabel.text);
            Assert.Equal(new[] { "Gold Coins", "Short Sword" }, Rows(panel).Select(r => r.ItemName.text));
            // A weight of 3 plus 1 gives 4, and 2 items out of a Capacity of 10.
            Assert.Equal("Weight: 4\nContains: 2 / 10 Items", panel.ListViewWeightLabel.text);
            // Items in an open container are parented under a scene object named after the
            // container.
            Assert.Equal("ContainerScene10", world.Com.GetObjectById(11).transform.parent.name);
            Assert.True(panel.OtherContainerButtonBankParent.activeSelf);
            Assert.Contains(FMODUnity.FMODHost.Instances, i => i.Path == "event:/Objects/Chest_open");

            world.Send(CloseContainerMessage.MessageName, new CloseContainerMessage { ContainerId = 10 });
            Assert.True(world.Pump(() => panel == null));
            Assert.False(FloatingPanelManager.Instance.HasPanel("Container10"));
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.CloseContainerMessage>(ClientToRegion.CloseContainerMessage.MessageName).Any(m => m.ContainerId == 10)));
        }

        [Fact]
        public void ListViewSortsByNameWithoutLeadingAmounts()
        {
            ContainerPanel panel = OpenChest(
                ObjectWorld.Item(11, 4, "Bandage", new Vec3(0, 0, 0), 10),
                ObjectWorld.Item(12, 4, "25 Arrows", new Vec3(0, 0, 0), 10),
                ObjectWorld.Item(13, 4, "3 Apples", new Vec3(0, 0, 0), 10));
            // Sorting ignores leading amounts: "Apples", "Arrows" and "Bandage" give this order.
            Assert.Equal(new[] { "3 Apples", "25 Arrows", "Bandage" }, Rows(panel).Select(r => r.ItemName.text));
        }

        [Fact]
        public void DraggingAnItemSendsPickUpAndClickingARowDropsTheCarriedItemOnIt()
        {
            ContainerPanel panel = OpenChest(
                ObjectWorld.Item(11, 4, "Apple", new Vec3(0, 0, 0), 10),
                ObjectWorld.Item(12, 4, "Bag", new Vec3(0, 0, 0), 10));
            // Row 0 is the Apple, because rows are sorted by name; the button is held for 30
            // update frames before the pick-up request is expected.
            NGUIStandInHost.Drag(Rows(panel)[0].transform.Find("ItemButton").gameObject, new Vector2(5, 0));
            StandInHost.SetMouseButton(0, true);
            UpdatePanels(30);
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.RequestPickUpMessage>(ClientToRegion.RequestPickUpMessage.MessageName).Any(m => m.ObjectId == 11)));

            // Moving item 11 into object 1, the hero, is what makes it the carried object here.
            world.Objects(ObjectWorld.Update(11, new WorldPositionEntity { ContainerId = 1 }));
            Assert.True(world.Pump(() => world.Com.GetCarriedObject() != null));
            StandInHost.SetMouseButton(0, false);
            UpdatePanels(2);
            ContainerListViewElement bag = Rows(panel).Single(r => r.ObjectId == 12);
            Assert.True(NGUIStandInHost.Click(bag.transform.Find("ItemButton").gameObject));
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.RequestDropMessage>(ClientToRegion.RequestDropMessage.MessageName).Any(m => m.ObjectId == 11 && m.DropObject == 12)));
        }

        [Fact]
        public void ClickingTheListWithACarriedItemDropsItIntoTheContainer()
        {
            ContainerPanel panel = OpenChest(ObjectWorld.Item(11, 4, "Apple", new Vec3(0, 0, 0), 10));
            // The Pear is created inside the hero, so it starts as the carried item.
            world.Objects(ObjectWorld.Item(12, 4, "Pear", new Vec3(0, 0, 0), 1));
            Assert.True(world.Pump(() => world.Com.GetCarriedObject() != null));
            Assert.True(NGUIStandInHost.Click(panel.ListViewFrameTrans.gameObject));
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.RequestDropMessage>(ClientToRegion.RequestDropMessage.MessageName).Any(m => m.ObjectId == 12 && m.DropObject == 10)));
        }

        // The chest scene's camera looks down on its floor, so a release over the window's picture drops into the container.
        [Fact]
        public void ReleasingACarriedItemOverThePictureDropsItIntoTheContainer()
        {
            ContainerPanel panel = OpenChest(ObjectWorld.Item(11, 4, "Apple", new Vec3(0, 0, 0), 10));
            world.Objects(ObjectWorld.Item(12, 4, "Pear", new Vec3(0, 0, 0), 1));
            Assert.True(world.Pump(() => world.Com.GetCarriedObject() != null));
            // This scans the screen on an 8-pixel grid of 240 by 135 points for the first point
            // whose container-texture position lies between 40 and 90 on both axes. First throws
            // if no such point exists.
            Vector3 picture = Enumerable.Range(0, 240 * 135).Select(i => new Vector3(i % 240 * 8, i / 240 * 8, 0)).First(q =>
            {
                Vector3 c = panel.GetPosInContainerTexture(panel.GetPosInWindow(q));
                return c.x > 40 && c.x < 90 && c.y > 40 && c.y < 90;
            });
            StandInHost.SetMousePosition(picture);
            // The button is held for two frames and released on the third, and each frame updates
            // the panel under the mouse.
            foreach (bool down in new[] { true, true, false })
            {
                StandInHost.SetMouseButton(0, down);
                StandInHost.RunFrame();
                FloatingPanelManager.Instance.SendPanelUpdates(FloatingPanelManager.Instance.GetMouseOverPanel(picture));
            }
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.RequestDropMessage>(ClientToRegion.RequestDropMessage.MessageName).Any(m => m.ObjectId == 12 && m.DropObject == 10 && m.WasDroppedInto)));
        }

        // The window's handle drags it, its expand button toggles the list view, a hovered row hovers its item.
        [Fact]
        public void HandleDragsExpandTogglesTheListAndARowHoversItsItem()
        {
            ContainerPanel panel = OpenChest(ObjectWorld.Item(11, 4, "Apple", new Vec3(0, 0, 0), 10));
            bool listShown = panel.ListViewParent.activeSelf;
            Assert.True(NGUIStandInHost.Click(panel.OtherContainerButtonBankParent.transform.Find("ExpandButton").gameObject));
            Assert.NotEqual(listShown, panel.ListViewParent.activeSelf);
            // This leaves the list view shown, so rows exist for the hover below.
            if (!panel.ListViewParent.activeSelf)
            {
                NGUIStandInHost.Click(panel.OtherContainerButtonBankParent.transform.Find("ExpandButton").gameObject);
            }

            NGUIStandInHost.Hover(Rows(panel)[0].transform.Find("ItemButton").gameObject);
            Assert.True(world.Com.GetObjectById(11).GetComponent<DynamicObject>().IsMouseOver);
            NGUIStandInHost.Hover(null);
            Assert.False(world.Com.GetObjectById(11).GetComponent<DynamicObject>().IsMouseOver);

            Assert.True(NGUIStandInHost.Press(panel.ButtonBarHandle.gameObject, true));
            Assert.True(panel.IsDraggingPanel);
        }

        [Fact]
        public void LootAllSendsTheLootCommandForThisContainer()
        {
            ContainerPanel panel = OpenChest(ObjectWorld.Item(11, 4, "Apple", new Vec3(0, 0, 0), 10));
            Assert.True(NGUIStandInHost.Click(panel.OtherContainerButtonBankParent.transform.Find("LootAllButton").gameObject));
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.ChatMessage>(ClientToRegion.ChatMessage.MessageName).Any(m => m.ChatString == ".x lootall 10")));
        }

        [Fact]
        public void BackpackToggleAsksTheServerAndOpensAsThePlayersOwnContainer()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            // The backpack lies in the hero and the Potion lies in the backpack.
            world.Objects(ObjectWorld.Item(20, 7, "Backpack", new Vec3(0, 0, 0), 1, true), ObjectWorld.Item(21, 4, "Potion", new Vec3(0, 0, 0), 20));
            world.WaitFor(21);
            new ToggleBackpackAction().Execute();
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.ChatMessage>(ClientToRegion.ChatMessage.MessageName).Any(m => m.ChatString == ".x use 20")));

            world.Send(OpenContainerMessage.MessageName, new OpenContainerMessage { ContainerId = 20 });
            // The player's own backpack opens under "PlayerBackpack", not under "Container20".
            Assert.True(world.Pump(() => FloatingPanelManager.Instance.HasPanel("PlayerBackpack")));
            StandInHost.RunFrames(10);
            ContainerPanel panel = (ContainerPanel)FloatingPanelManager.Instance.GetPanel("PlayerBackpack");
            Assert.True(panel.MyContainerButtonBankParent.activeSelf);
            Assert.Equal(new[] { "Potion" }, Rows(panel).Select(r => r.ItemName.text));

            new ToggleBackpackAction().Execute();
            Assert.True(world.Pump(() => world.Server.All<ClientToRegion.CloseContainerMessage>(ClientToRegion.CloseContainerMessage.MessageName).Any(m => m.ContainerId == 20)));
            Assert.False(FloatingPanelManager.Instance.HasPanel("PlayerBackpack"));
        }
    }
}
