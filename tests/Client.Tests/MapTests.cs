using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    // The minimap under the player loop, fed by the server's "UpdateMapMarkers" script message.
    public class MinimapTests : EngineTest
    {
        /// <summary>
        /// The player's mobile stands here; marker offsets are given relative to it.
        /// </summary>
        private static readonly Vector3 Home = new Vector3(100f, 0f, 200f);
        private readonly InputRig rig;
        private readonly Camera minimapCamera;
        private Minimap minimap;

        public MinimapTests()
        {
            rig = new InputRig();
            rig.AddMobile(1, Home, true);
            minimapCamera = rig.Input.transform.Find("MinimapCamera").GetComponent<Camera>();
            minimap = Minimap.Instance;
            StandInHost.RunFrame();
        }

        public override void Dispose()
        {
            rig.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// One marker entry as the script message carries it: a dictionary keyed by string data.
        /// The location is sent in server coordinates, Home plus the offset. _onMinimap false marks
        /// the entry as one the minimap should not show.
        /// </summary>
        private static ClientMessageData Marker(string _icon, Vector3 _offset, bool _onMinimap = true)
        {
            var entry = new Dictionary<ClientMessageData, ClientMessageData>
            {
                { InputRig.Data("Icon"), InputRig.Data(_icon) },
                { InputRig.Data("Location"), new ClientMessageData<Vec3>(UnityUtil.ConvertToServerPos(Home + _offset)) },
                { InputRig.Data("Tooltip"), InputRig.Data("Marker " + _offset) },
                { InputRig.Data("MinimapVisibility"), new ClientMessageData<bool>(_onMinimap) },
            };
            return new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(entry);
        }

        private void SendMarkers(params ClientMessageData[] _markers)
        {
            // The arrival check compares array references, so only a newly assigned MapMarkers
            // array counts, even one with the same content.
            MapIconEntry[] before = rig.UI.MapMarkers;
            rig.Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage
            {
                ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = "UpdateMapMarkers", MessageData = new ClientMessageData<ClientMessageData[]>(_markers) } }
            });
            Assert.True(StandInHost.RunUntil(() => Wait(() => rig.UI.MapMarkers != before), 3000), "the markers did not arrive");
        }

        /// <summary>
        /// Each check sleeps 2 ms, so the loopback message gets wall time to arrive while frames
        /// run.
        /// </summary>
        private static bool Wait(System.Func<bool> _done)
        {
            System.Threading.Thread.Sleep(2);
            return _done();
        }

        private Transform Child(int _index)
        {
            return minimap.MarkerParent.transform.GetChild(_index);
        }

        /// <summary>
        /// Rotates about z, the minimap's screen plane, to match a north-up minimap turned by the
        /// camera yaw.
        /// </summary>
        private static Vector3 Turned(float _angle, float _x, float _y)
        {
            return Quaternion.Euler(0f, 0f, _angle) * new Vector3(_x, _y, 0f);
        }

        private static void Near(Vector3 _expected, Vector3 _actual)
        {
            Assert.True((_expected - _actual).magnitude < 0.01f, "expected " + _expected + " got " + _actual);
        }

        [Fact]
        public void MarkersArePlacedAroundThePlayerAndFollowTheZoom()
        {
            // Near, far and hidden markers. Offset (10, 0, 5) lands at (20, 10) turned -45, so
            // each world unit spans 2 minimap units at the starting zoom.
            SendMarkers(Marker("town", new Vector3(10f, 0f, 5f)), Marker("town", new Vector3(100f, 0f, 0f)), Marker("town", new Vector3(1f, 0f, 1f), false));

            // Three markers plus one further child. Child(1), the marker 100 units away, and
            // Child(2), the one not for the minimap, must be inactive.
            Assert.Equal(4, minimap.MarkerParent.transform.childCount);
            Transform near = Child(0);
            Assert.Equal("town", near.GetComponent<UISprite>().spriteName);
            Assert.True(near.gameObject.activeSelf);
            Assert.False(Child(1).gameObject.activeSelf);
            Near(Turned(-45f, 20f, 10f), near.localPosition);
            Assert.False(Child(2).gameObject.activeSelf);
            Assert.True(Child(3).gameObject.activeSelf);
            Assert.Equal(225f, Child(3).eulerAngles.z, 2);

            for (int i = 0; i < 4; i++)
            {
                NGUIStandInHost.Click(minimap.transform.Find("ZoomIn").gameObject);
            }
            // After four zoom-in clicks a world unit spans 5 minimap units: (10, 5) becomes (50,
            // 25).
            Assert.Equal(20f, minimapCamera.orthographicSize);
            // The marker moves over several frames. The result is not asserted here; the next line
            // reports the failure with both values.
            StandInHost.RunUntil(() => (near.localPosition - Turned(-45f, 50f, 25f)).magnitude < 0.01f, 60);
            Near(Turned(-45f, 50f, 25f), near.localPosition);

            for (int i = 0; i < 5; i++)
            {
                NGUIStandInHost.Click(minimap.transform.Find("ZoomOut").gameObject);
            }
            // Five clicks out from size 20 are expected to land on 50.
            Assert.Equal(50f, minimapCamera.orthographicSize);
        }

        [Fact]
        public void AMarkerWithAnUnknownIconIsLeftOutAndTheOthersAreShown()
        {
            SendMarkers(Marker("no_such_icon", new Vector3(5f, 0f, 5f)), Marker("town", new Vector3(10f, 0f, 5f)));
            StandInHost.RunFrame();

            // Found by sprite name, inactive sprites included, not by child index.
            Transform town = minimap.MarkerParent.GetComponentsInChildren<UISprite>(true).First(s => s.spriteName == "town").transform;
            Assert.True(town.gameObject.activeSelf);
            Near(Turned(-45f, 20f, 10f), town.localPosition);
            // Only the town marker and the extra child remain; the unknown icon adds no child.
            Assert.Equal(2, minimap.MarkerParent.transform.childCount);
        }

        [Fact]
        public void AnUnlockedMinimapTurnsWithTheCameraAndTheChoiceIsKept()
        {
            MinimapLockButton lockButton = minimap.GetComponentInChildren<MinimapLockButton>();
            // The minimap starts rotation-locked, and the lock button shows pressed.
            Assert.True(lockButton.ButtonObj.forcePressed);

            NGUIStandInHost.Click(lockButton.gameObject);
            Assert.False(minimap.RotationLocked);
            Assert.False(lockButton.ButtonObj.forcePressed);
            // The default of 1 means an absent key would fail; 0 proves the unlocked choice was
            // written.
            Assert.Equal(0, PlayerPrefs.GetInt("MinimapLock", 1));

            // Disabling the rotator stops its updates, so the yaw of 90 set below stays in place
            // while frames run.
            rig.Input.CameraRotator.enabled = false;
            rig.Input.CameraRotator.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            SendMarkers(Marker("town", new Vector3(10f, 0f, 5f)));
            Transform near = Child(0);
            // Unlocked, the camera looks straight down (x 90) with the player camera's yaw. The
            // marker is then turned +90 instead of -45.
            StandInHost.RunUntil(() => Quaternion.Angle(Quaternion.Euler(90f, 90f, 0f), minimapCamera.transform.rotation) < 0.1f, 60);
            Near(Turned(90f, 20f, 10f), near.localPosition);
            Assert.Equal(90f, minimap.CompassFrame.eulerAngles.z, 2);
            Assert.True(Quaternion.Angle(Quaternion.Euler(90f, 90f, 0f), minimapCamera.transform.rotation) < 0.1f);

            // Object.Destroy takes effect at the end of the frame, so a frame runs before the new
            // minimap is made.
            Object.Destroy(minimap.gameObject);
            StandInHost.RunFrame();
            Object.Instantiate(((GameObject)Resources.Load("Prefabs/UI/GameUI")).transform.Find("HUD/Minimap").gameObject);
            StandInHost.RunFrame();
            // The new Minimap.Instance reads the stored choice and starts unlocked.
            Assert.False(Minimap.Instance.RotationLocked);
        }
    }

    // The map element of a server window (DynamicWindowMapElement) with static and dynamic markers.
    public class MapWindowTests : UiTest
    {
        /// <summary>
        /// 400 map pixels per 1024 world units, matching the 400-wide map element.
        /// </summary>
        private const float Scale = 400f / 1024f;

        public MapWindowTests()
        {
            StartGame();
            App.Player.transform.position = new Vector3(40f, 0f, 80f);
        }

        /// <summary>
        /// World origin at the map centre, with y pointing down. Example: (100, -50) maps to
        /// (239.06, -219.53, -0.01).
        /// </summary>
        private static Vector3 Local(float _x, float _z)
        {
            return new Vector3(200f + _x * Scale, -(200f - _z * Scale), -0.01f);
        }

        private static void Near(Vector3 _expected, Vector3 _actual)
        {
            Assert.True((_expected - _actual).magnitude < 0.01f, "expected " + _expected + " got " + _actual);
        }

        [Fact]
        public void MarkersAndThePlayerArePlacedOnTheMapAndClicksAreSent()
        {
            var dynamicMarker = new Dictionary<ClientMessageData, ClientMessageData>
            {
                { new ClientMessageData<string>("Icon"), new ClientMessageData<string>("town") },
                { new ClientMessageData<string>("Location"), new ClientMessageData<Vec3>(new Vec3(-60f, 0f, 20f)) },
            };
            Peer.Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage
            {
                ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = "UpdateMapMarkers", MessageData = new ClientMessageData<ClientMessageData[]>(new ClientMessageData[] { new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(dynamicMarker) }) } }
            });
            // The dynamic markers must be present before the window opens. Icons are checked right
            // after Open with no further pumping.
            Assert.True(Pump(() => Ui.MapMarkers != null));

            Open("WorldMap", 7, new DynamicWindowFormat
            {
                WindowType = "Default", Title = "Map", Width = 420, Height = 460,
                WindowElements = new WindowElementFormat[]
                {
                    new MapElementFormat
                    {
                        X = 0, Y = 20, Width = 400, Height = 400, MapName = "NewCelador", ShowPlayer = true, ShowDynamicMarkers = true,
                        MapIcons = new[] { new MapIconFormat { Id = "gate", SpriteName = "town", Tooltip = "Gate", IconLocation = new Vec3(100f, 0f, -50f) } }
                    }
                }
            });
            DynamicWindow window = Panels.GetPanel("WorldMap").GetComponent<DynamicWindow>();
            GameObject map = Find(window.gameObject, "MapNewCelador");
            // Icon0 is MapIcons[0]; DynamicIcon0 is the first dynamic marker.
            GameObject gate = map.transform.Find("Icon0").gameObject;
            Near(Local(100f, -50f), gate.transform.localPosition);
            Near(Local(-60f, 20f), map.transform.Find("DynamicIcon0").localPosition);
            Near(Local(40f, 80f), map.GetComponent<DynamicWindowMapElement>().PlayerIndicator.transform.localPosition);

            NGUIStandInHost.Click(gate);
            // Clicking a static icon sends a response whose ResultString is the icon's Id.
            Assert.True(Pump(() => Responses.Any(r => r.ResultString == "gate")));

            Vector3 screen = window.GetScreenPos(map.transform.localPosition + gate.transform.localPosition) / Ui.UIScale;
            // The y is flipped against Screen.height because Unity's mouse position counts from
            // the bottom.
            StandInHost.SetMousePosition(new Vector3(screen.x, Screen.height - screen.y, 0f));
            NGUIStandInHost.Click(map.transform.Find("MapTexture").gameObject);
            Assert.True(Pump(() => Responses.Any(r => r.ResultString == "MapClick")));
            // The first two fields are world x and z. They are parsed with the invariant culture
            // so a comma-decimal locale cannot misread them.
            string[] location = Responses.Single(r => r.ResultString == "MapClick").TextFields.Single(f => f.FieldId == "Location").FieldValue.Split(',');
            // One-decimal precision, because the click goes through screen pixels and back.
            Assert.Equal(100f, float.Parse(location[0], System.Globalization.CultureInfo.InvariantCulture), 1);
            Assert.Equal(-50f, float.Parse(location[1], System.Globalization.CultureInfo.InvariantCulture), 1);
        }
    }
}
