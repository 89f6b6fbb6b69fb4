using System.Collections.Generic;
using ShardsMessages.ClientToRegion;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class CameraTests : EngineTest
    {
        private InputRig rig;
        private MobileInstance player;

        public CameraTests()
        {
            // The god-view flag is static, so it is cleared before the rig is built, or a flag
            // left on would start this test in god view.
            ToggleGodView.IsOn = false;
            rig = new InputRig("God");
            player = rig.AddMobile(1, new Vector3(2f, 0f, 2f), true);
        }

        public override void Dispose()
        {
            rig.Dispose();
            // Both camera flags are static and outlive this instance; the next test must start on
            // the game camera.
            ToggleGodView.IsOn = false;
            ToggleFlyCamera.IsOn = false;
            base.Dispose();
        }

        private float Yaw()
        {
            return rig.Input.CameraRotator.transform.eulerAngles.y;
        }

        private float Zoom()
        {
            return Vector3.Distance(rig.Camera.transform.position, rig.Input.transform.position);
        }

        [Fact]
        public void TheCameraFollowsTheFocusRotatesAndZooms()
        {
            MobileInstance other = rig.AddMobile(20, new Vector3(10f, 0f, 4f));
            // A few frames let the camera rig settle on the player before its position is
            // compared.
            StandInHost.RunFrames(5);
            Assert.Equal(player.transform.position, rig.Input.transform.position);
            // Semicolon moves the focus to the other mobile and Quote brings it back to the
            // player, as the asserts below require.
            InputRig.Tap(KeyCode.Semicolon);
            Assert.Equal(other.transform.position, rig.Input.transform.position);
            InputRig.Tap(KeyCode.Quote);
            Assert.Equal(player.transform.position, rig.Input.transform.position);

            float yaw = Yaw();
            StandInHost.SetKey(KeyCode.LeftArrow, true);
            StandInHost.RunFrames(20);
            StandInHost.SetKey(KeyCode.LeftArrow, false);
            // Thirty frames after the key is let go give the turn time to finish before the yaw is
            // read.
            StandInHost.RunFrames(30);
            Assert.NotEqual(yaw, Yaw(), 1);
            // Z must bring the yaw to 315 degrees within 60 frames, to one decimal place.
            InputRig.Tap(KeyCode.Z);
            StandInHost.RunFrames(60);
            Assert.Equal(315f, Yaw(), 1);

            float zoom = Zoom();
            // The scroll axis is held for a single frame and then cleared; the 60 frames after it
            // let the zoom ease in, which must end more than one unit closer.
            StandInHost.SetAxis("Mouse ScrollWheel", 0.5f);
            StandInHost.RunFrame();
            StandInHost.SetAxis("Mouse ScrollWheel", 0f);
            StandInHost.RunFrames(60);
            Assert.True(Zoom() < zoom - 1f, "zoomed from " + zoom + " to " + Zoom());
        }

        [Fact]
        public void HoldingTheMiddleButtonRightAfterEnteringTheWorldAndMovingTheMouseTurnsTheCameraWithoutAnError()
        {
            var errors = new List<string>();
            // Only exceptions are collected, so warnings and plain logs do not fail the test.
            Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
            Transform rotator = rig.Input.GetComponentInChildren<CameraRotation>().transform;
            float yaw = rotator.eulerAngles.y;
            Application.logMessageReceived += onLog;
            StandInHost.SetMousePosition(new Vector3(960f, 540f, 0f));
            StandInHost.SetMouseButton(2, true);
            // The press starts at 960,540 and the mouse then moves right in ten 20-pixel steps,
            // 980 to 1160, one frame each.
            for (float x = 980f; x <= 1160f; x += 20f)
            {
                StandInHost.SetMousePosition(new Vector3(x, 540f, 0f));
                StandInHost.RunFrame();
            }
            StandInHost.SetMouseButton(2, false);
            // The handler is removed before asserting, so it never outlives the test.
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.NotEqual(yaw, rotator.eulerAngles.y, 1);
        }

        [Fact]
        public void GodViewTogglesTheRtsCameraAndTheServerRange()
        {
            InputRig.Tap(KeyCode.Backslash);
            Assert.True(ToggleGodView.IsOn);
            Assert.True(RtsCamera.Instance.enabled);
            Assert.Same(RtsCamera.Instance.GetComponent<Camera>(), Camera.main);
            Assert.False(rig.Input.GetComponent<FMODUnity.StudioListener>().enabled);
            Assert.Equal(player.transform.position, RtsCamera.Instance.LookAt);
            // The player must be drawn within a pixel of 960,540, the point the test takes as the
            // screen centre.
            Assert.True(Vector2.Distance(Camera.main.WorldToScreenPoint(player.transform.position), new Vector2(960f, 540f)) < 1f);

            Vector3 spot = new Vector3(40f, 0f, 30f);
            rig.Script("SetRTSCameraPosition", new ClientMessageData<CoreUtil.ShardEngineMath.Vec3>(UnityUtil.ConvertToServerPos(spot)));
            rig.AddMobile(20, new Vector3(10f, 0f, 4f));
            // Moving the focus to another mobile moves the rig, but the RTS camera keeps looking
            // at the spot the script set.
            InputRig.Tap(KeyCode.Semicolon);
            Assert.Equal(new Vector3(10f, 0f, 4f), rig.Input.transform.position);
            Assert.Equal(spot, RtsCamera.Instance.LookAt);
            Assert.True(Vector2.Distance(Camera.main.WorldToScreenPoint(spot), new Vector2(960f, 540f)) < 1f);
            // With god view on, the server is told to override its range with the RTS camera's
            // spot.
            rig.Expect<UpdateRangeOverrideMessage>(m => m.ShouldOverride && UnityUtil.ConvertToClientPos(m.OverridePosition) == spot);

            InputRig.Tap(KeyCode.Backslash);
            Assert.False(ToggleGodView.IsOn);
            Assert.Same(rig.Camera, Camera.main);
            rig.Expect<UpdateRangeOverrideMessage>(m => !m.ShouldOverride);
        }

        [Fact]
        public void TheFlyCameraTakesOverFromTheGameCameraAndHandsBack()
        {
            rig.Player.transform.position = new Vector3(2f, 0f, 2f);
            InputRig.Tap(KeyCode.RightBracket);
            Assert.True(ToggleFlyCamera.IsOn);
            Assert.True(FlyCamera.Instance.gameObject.activeSelf);
            Assert.False(rig.Camera.gameObject.activeSelf);
            // The fly camera starts exactly where the game camera was.
            Assert.Equal(rig.Camera.transform.position, FlyCamera.Instance.transform.position);
            Assert.Same(FlyCamera.Instance.GetComponent<Camera>(), Camera.main);
            Assert.True(rig.Expect<UpdateRangeOverrideMessage>().ShouldOverride);
            Vector3 start = FlyCamera.Instance.transform.position;
            StandInHost.SetKey(KeyCode.W, true);
            StandInHost.RunFrames(5);
            StandInHost.SetKey(KeyCode.W, false);
            Assert.True(Vector3.Distance(start, FlyCamera.Instance.transform.position) > 1f);

            InputRig.Tap(KeyCode.RightBracket);
            Assert.False(ToggleFlyCamera.IsOn);
            Assert.False(FlyCamera.Instance.gameObject.activeSelf);
            Assert.True(rig.Camera.gameObject.activeSelf);
            // Turning the fly camera off sends a message that clears the range override.
            Assert.False(rig.Expect<UpdateRangeOverrideMessage>(m => !m.ShouldOverride).ShouldOverride);
        }

        [Fact]
        public void TheGamepadFliesTheFlyCameraAndButton1PutsItBack()
        {
            InputRig.Tap(KeyCode.RightBracket);
            Vector3 start = FlyCamera.Instance.transform.position;
            StandInHost.SetAxis("JoystickVertical", 1f);
            StandInHost.RunFrames(5);
            StandInHost.SetAxis("JoystickVertical", 0f);
            Assert.True(Vector3.Distance(start, FlyCamera.Instance.transform.position) > 1f);

            InputRig.Tap(KeyCode.JoystickButton1);
            // Gamepad button 1 puts the fly camera back at the game camera's position.
            Assert.Equal(rig.Camera.transform.position, FlyCamera.Instance.transform.position);
        }

        [Fact]
        public void AShakeMovesTheCameraAndPutsItBackWhenItEnds()
        {
            // With the release path off, the local position read next is the home the shake has to
            // return to.
            rig.Input.ReleaseCameraPath.enabled = false;
            Vector3 home = rig.Camera.transform.localPosition;
            GameObject effect = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Effects/CameraShakeEffect"), new Vector3(50f, 0f, 50f), Quaternion.identity);
            effect.SendMessage("InitEffect", "Magnitude=3");

            StandInHost.RunFrames(10);
            Assert.NotEqual(home, rig.Camera.transform.localPosition);
            // 120 frames give the shake time to end.
            StandInHost.RunFrames(120);
            Assert.Equal(home, rig.Camera.transform.localPosition);
            // The effect object itself is never moved by the shake.
            Assert.Equal(new Vector3(50f, 0f, 50f), effect.transform.position);
        }
    }
}
