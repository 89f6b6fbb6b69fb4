using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    // FMOD components run by the player loop.
    public class AudioTests : EngineTest
    {
        /// <summary>
        /// Rounds the frame count up, so at least the requested time of simulated frames passes.
        /// </summary>
        private static void RunSeconds(float seconds) => StandInHost.RunFrames((int)Math.Ceiling(seconds / StandInHost.FrameTime));

        private static FMODHost.Instance Sound(string path) => FMODHost.Instances.Single(i => i.Path == path);

        private static ApplicationController App() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ApplicationController")).GetComponent<ApplicationController>();

        private static LocalPlayer Player(Vector3 position)
        {
            GameObject go = new GameObject("Player");
            go.transform.position = position;
            go.AddComponent<ClientObject>();
            LocalPlayer player = go.AddComponent<LocalPlayer>();
            // Disabled so that the test alone sets where the player is.
            player.enabled = false;
            App().Player = player;
            return player;
        }

        [Fact]
        public void FootstepPlaysOnEachCycleSignChangeWithGallopAndSurface()
        {
            GameObject wolf = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ClientObjects/Human"));
            MobileInstance mobile = wolf.AddComponent<MobileInstance>();
            // Disabled so that the movement speed stays at the value the test sets.
            mobile.enabled = false;
            mobile.CurrentMovementSpeed = 4f;
            Animator animator = wolf.transform.Find("Model").GetComponent<Animator>();
            animator.SetFloat("RunCycle", 0.5f);

            // A cycle value that keeps the same sign gives no step; only a change of sign does.
            StandInHost.RunFrames(2);
            FMODHost.Instance step = Sound("event:/Mobiles/Human_footsteps");
            Assert.Equal(0, step.StartCount);

            // A flip from positive to negative run cycle gives one step, played as a gallop with
            // surface 1 and attached to the model's object.
            animator.SetFloat("RunCycle", -0.5f);
            StandInHost.RunFrame();
            Assert.Equal(1, step.StartCount);
            Assert.Equal(1f, step.Parameters["gallop"]);
            Assert.Equal(1f, step.Parameters["surface"]);
            Assert.Equal(wolf.transform, step.AttachedTo);

            // A walk cycle going from negative to positive also counts, now with gallop 0. The
            // next frame has no further change of sign, so no further step.
            animator.SetFloat("RunCycle", 0f);
            animator.SetFloat("WalkCycle", 0.05f);
            StandInHost.RunFrame();
            Assert.Equal(2, step.StartCount);
            Assert.Equal(0f, step.Parameters["gallop"]);
            StandInHost.RunFrame();
            Assert.Equal(2, step.StartCount);

            // Stopping gives at least one more step, then none while standing.
            mobile.CurrentMovementSpeed = 0f;
            StandInHost.RunFrame();
            int afterStop = step.StartCount;
            Assert.True(afterStop > 2);
            StandInHost.RunFrames(2);
            Assert.Equal(afterStop, step.StartCount);
        }

        [Fact]
        public void UiSoundsPlayTheButtonPathOrTheDefaultUnlessMuted()
        {
            App();
            FMODUISound button = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/GameUI")).transform.Find("HUD/ButtonBar").GetComponent<FMODUISound>();

            // Hover plays the default hover event, the click plays its set path, and the click
            // after sounds are turned off plays nothing. Each sound is a one-shot that is
            // released.
            button.OnMouseHover();
            button.OptionalMouseClickPath = "event:/ui/buy";
            button.OnMouseClick();
            button.ChangeSoundToggle(false);
            button.OnMouseClick();

            Assert.Equal(new[] { "event:/UI/ButtonHover", "event:/ui/buy" }, FMODHost.Instances.Select(i => i.Path));
            Assert.All(FMODHost.Instances, i => Assert.True(i.OneShot && i.StartCount == 1 && i.Released));
        }

        [Fact]
        public void EnvironmentSoundLoopsOnItsObjectUntilStoppedOrDestroyed()
        {
            FMODPlayEnvironmentSound sound = Environment("Waterfall", "event:/env/waterfall");
            // This path lacks the event: prefix, and the test expects it to start no instance.
            Environment("Silent", "env/none");
            FMODHost.Instance loop = FMODHost.Instances.Single();
            Assert.True(loop.StartCount == 1 && loop.AttachedTo == sound.transform);

            sound.DisableEnvironmentSound();
            Assert.True(loop.StopCount == 1 && loop.Released && loop.AttachedTo == null);
            // Enabling again makes a new instance rather than restarting the released one.
            sound.EnableEnvironmentSound();
            FMODHost.Instance again = FMODHost.Instances[1];
            Assert.True(again.StartCount == 1 && again.AttachedTo == sound.transform);

            UnityEngine.Object.Destroy(sound.gameObject);
            // Destroy takes effect at the end of a frame, so the stop is checked after one.
            StandInHost.RunFrame();
            Assert.True(again.StopCount == 1 && again.Released);
            Assert.Equal(2, FMODHost.Instances.Count);
        }

        // Set up as a prefab would be: the path is in place before Awake.
        private static FMODPlayEnvironmentSound Environment(string name, string path)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            FMODPlayEnvironmentSound sound = go.AddComponent<FMODPlayEnvironmentSound>();
            sound.FMODPath = path;
            go.SetActive(true);
            return sound;
        }

        [Fact]
        public void AudioZoneMusicStartsOnEnteringAndStopsOnLeaving()
        {
            Transform player = new GameObject("Player").transform;
            player.position = new Vector3(3f, 0f, 3f);
            App();
            player.gameObject.AddComponent<PlayerAudioController>();
            GameObject zone = new GameObject("TownMusic");
            zone.AddComponent<FMODAudioZone>().FMODEventPath = "event:/music/town";

            StandInHost.RunFrame();
            FMODHost.Instance music = Sound("event:/music/town");
            Assert.Equal(1, music.StartCount);

            player.position = new Vector3(30f, 0f, 0f);
            RunSeconds(0.6f);
            Assert.True(music.StopCount == 1 && music.Released);

            // With the zone inactive, coming back inside must not start the music again.
            zone.SetActive(false);
            player.position = Vector3.zero;
            RunSeconds(0.6f);
            Assert.Single(FMODHost.Instances);
        }

        [Fact]
        public void WaterSoundFollowsTheSplinePointNearestThePlayer()
        {
            LocalPlayer player = Player(new Vector3(12f, 0f, 5f));
            GameObject river = new GameObject("River");
            foreach (var node in new[] { ("B", 10f), ("A", 0f), ("C", 20f) })
            {
                GameObject go = new GameObject(node.Item1);
                go.transform.parent = river.transform;
                go.transform.position = new Vector3(node.Item2, 0f, 0f);
            }
            Transform emitter = new GameObject("RiverSound").transform;
            river.AddComponent<WaterSoundSpline>().AssignedSoundObject = emitter;

            StandInHost.RunFrame();
            // The nearest point on the line through the nodes to the player at (12, 0, 5) is (12,
            // 0, 0). The range allows 0.6 either way.
            Assert.InRange(emitter.position.x, 11.4f, 12.6f);
            Assert.Equal(0f, emitter.position.z, 3);

            player.transform.position = new Vector3(17f, 0f, -4f);
            StandInHost.RunFrame();
            Assert.InRange(emitter.position.x, 16.4f, 17.6f);
        }

        [Fact]
        public void GlobalParameterIsOneWhileItsObjectLives()
        {
            GameObject storm = new GameObject("Storm");
            storm.AddComponent<FMODUpdateParameter>().parameterName = "Rain";
            StandInHost.RunFrame();
            Assert.Equal(1f, FMODHost.GlobalParameters["Rain"]);
            UnityEngine.Object.Destroy(storm);
            // Once the object is destroyed and a frame has run, the parameter must be back at 0.
            StandInHost.RunFrame();
            Assert.Equal(0f, FMODHost.GlobalParameters["Rain"]);
        }
    }
}
