using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Client.Tests
{
    // Effect components run by the player loop.
    public class EffectTests : EngineTest
    {
        /// <summary>
        /// Rounds up to whole frames, so at least the given time passes; any fraction of a frame
        /// still runs a full frame.
        /// </summary>
        private static void RunSeconds(float seconds) => StandInHost.RunFrames((int)Math.Ceiling(seconds / StandInHost.FrameTime));

        // A prefab stand-in: kept under an inactive holder so its own components never run.
        private static GameObject Template(string name, params Type[] components)
        {
            // GameObject.Find sees only active objects, so a holder already made inactive is not
            // found again and a later call makes its own; every holder is inactive before a
            // template joins it.
            GameObject holder = GameObject.Find("Prefabs") ?? new GameObject("Prefabs");
            holder.SetActive(false);
            GameObject go = new GameObject(name);
            // Parented before any component is added, so AddComponent on this inactive hierarchy
            // does not run the components' Awake or OnEnable.
            go.transform.parent = holder.transform;
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        // A world object and the program's object manager, its effect library with the given test-only prefabs added.
        private static DynamicObject WorldObject(params GameObject[] effects)
        {
            ClientObjectManager manager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ClientObjectManager")).GetComponent<ClientObjectManager>();
            // Appended rather than replaced, so the program's own effects such as WispBeamEffect
            // and Sparkle still resolve next to the test templates.
            manager.EffectsLibrary = manager.EffectsLibrary.Concat(effects).ToArray();
            GameObject obj = new GameObject("Object1-Chest");
            obj.AddComponent<ClientObject>();
            return obj.AddComponent<DynamicObject>();
        }

        private static LocalPlayer Player(Vector3 position)
        {
            ApplicationController app = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ApplicationController")).GetComponent<ApplicationController>();
            GameObject go = new GameObject("Player");
            go.transform.position = position;
            go.AddComponent<ClientObject>();
            LocalPlayer player = go.AddComponent<LocalPlayer>();
            // Disabled so LocalPlayer's own per-frame code does not run; the tests move its
            // transform by hand.
            player.enabled = false;
            app.Player = player;
            return player;
        }

        [Fact]
        public void PlayedEffectStopsEmittingThenIsDestroyedAfterItsDuration()
        {
            GameObject sparks = Template("Sparks", typeof(ParticleSystem));
            ParticleSystem.MainModule main = sparks.GetComponent<ParticleSystem>().main;
            main.startLifetime = 0.5f;
            DynamicObject obj = WorldObject(sparks);

            // With a 2 s duration, emission is already off at about 1.1 s while the object
            // remains, and by about 2.1 s it is destroyed.
            obj.PlayEffect("Sparks", 2f);
            StandInHost.RunFrame();
            Transform effect = obj.transform.Find("EffectHitPoint/Sparks");
            Assert.NotNull(effect);
            Assert.True(effect.GetComponent<ParticleSystem>().enableEmission);

            RunSeconds(1.1f);
            Assert.False(effect.GetComponent<ParticleSystem>().enableEmission);
            // Unity's == is used rather than Assert.NotNull, since a destroyed Unity object is
            // still a non-null C# reference that only compares equal to null.
            Assert.True(effect != null);

            RunSeconds(1f);
            Assert.True(effect == null);
        }

        [Fact]
        public void StoppedEffectStopsItsParticlesAndSoundAndGoesAfterTheDelay()
        {
            GameObject fire = Template("Fire", typeof(ParticleSystem));
            fire.AddComponent<FMODPlayEnvironmentSound>().FMODPath = "event:/fx/fire";
            DynamicObject obj = WorldObject(fire);

            obj.PlayEffect("Fire");
            Transform effect = obj.transform.Find("EffectHitPoint/Fire");
            // The sound starts within these frames, attached to the effect object itself, and
            // starts exactly once.
            StandInHost.RunFrames(3);
            FMODUnity.FMODHost.Instance sound = FMODUnity.FMODHost.Instances.Single();
            Assert.Equal(effect, sound.AttachedTo);
            Assert.Equal(1, sound.StartCount);

            // Stopping with a 0.5 s delay turns off emission and looping and stops and releases
            // the sound at once. The object itself survives 0.3 s and is gone by 0.6 s.
            obj.StopEffect("Fire", 0.5f);
            ParticleSystem ps = effect.GetComponent<ParticleSystem>();
            Assert.False(ps.enableEmission);
            Assert.False(ps.loop);
            Assert.Equal(1, sound.StopCount);
            Assert.True(sound.Released);
            RunSeconds(0.3f);
            Assert.True(effect != null);
            RunSeconds(0.3f);
            Assert.True(effect == null);
        }

        [Fact]
        public void BeamEffectTakesItsLengthFromTheEffectArgsOrIsDestroyed()
        {
            DynamicObject obj = WorldObject();

            // A length of 10 gives five line points spaced 10 / 4 = 2.5 apart (0, 2.5, 5, 7.5,
            // 10). BeamEnd sits at the full length, and Lightning sits at half of it with a radius
            // of 5.
            obj.PlayEffect("WispBeamEffect", 0f, "BeamLength=10");
            Transform played = obj.transform.Find("EffectHitPoint/WispBeamEffect");
            LineRenderer playedLine = played.GetComponent<LineRenderer>();
            Assert.Equal(new[] { 0f, 2.5f, 5f, 7.5f, 10f }, Enumerable.Range(0, 5).Select(i => playedLine.GetPosition(i).z));
            Assert.Equal(10f, played.Find("BeamEnd").localPosition.z);
            Assert.Equal(5f, played.Find("Lightning").localPosition.z);
            Assert.Equal(5f, played.Find("Lightning").GetComponent<ParticleSystem>().shape.radius);

            // The stop and the frame after it remove the first instance, so the Find below cannot
            // return the old beam.
            obj.StopEffect("WispBeamEffect", 0f);
            StandInHost.RunFrame();
            // A length that is not a number makes the effect destroy itself within one frame.
            obj.PlayEffect("WispBeamEffect", 0f, "BeamLength=long");
            played = obj.transform.Find("EffectHitPoint/WispBeamEffect");
            StandInHost.RunFrame();
            Assert.True(played == null);
        }

        [Fact]
        public void AWispIndexPlaysTheEffectOnThatWispOfTheObjectsOneWispEffect()
        {
            DynamicObject obj = WorldObject();

            // Index 2 is played before 1. Both land on the same single WispEffect, under
            // Wisp{n}/WispEffect{n}.
            obj.PlayEffect("Sparkle", 0f, "WispIndex=2");
            obj.PlayEffect("Sparkle", 0f, "WispIndex=1");
            WispEffect wisps = obj.GetComponentInChildren<WispEffect>();
            Assert.Single(obj.GetComponentsInChildren<WispEffect>());
            Assert.NotNull(wisps.transform.Find("Wisp2/WispEffect2"));
            Assert.NotNull(wisps.transform.Find("Wisp1/WispEffect1"));
        }

        [Fact]
        public void FogZonesBlendIntoTheMainCameraFogByWeightAndPriority()
        {
            // FogZones is a static list, so zones left by earlier tests would otherwise join the
            // blend.
            FogZone.FogZones.Clear();
            // Tagged MainCamera so Camera.main returns this camera.
            GameObject cameraObj = new GameObject("Main Camera") { tag = "MainCamera" };
            Camera camera = cameraObj.AddComponent<Camera>();
            GlobalFog fog = cameraObj.AddComponent<GlobalFog>();
            Transform player = new GameObject("Player").transform;
            // The zones are measured from the transform set as GameCenter, which is why moving the
            // player changes the result.
            new GameObject("DayNightCycle").AddComponent<DayNightCycle>().GameCenter = player;
            // Both spheres have radius 30. At the origin the player is 0 and 25 from the centres
            // and the blend gives 0.02. At x = 25 it gives 0.03, far's own value. In both frames
            // the rendering path follows the priority-1 zone's flag, not near's.
            FogZone near = Zone(Vector3.zero, 0, 0.01f, false);
            FogZone far = Zone(new Vector3(25f, 0f, 0f), 1, 0.03f, true);

            StandInHost.RunFrame();
            Assert.Equal(0.02f, fog.globalDensity, 4);
            Assert.Equal(RenderingPath.Forward, camera.renderingPath);

            player.position = new Vector3(25f, 0f, 0f);
            near.FogSettings.UseForwardRendering = true;
            far.FogSettings.UseForwardRendering = false;
            StandInHost.RunFrame();
            Assert.Equal(0.03f, fog.globalDensity, 4);
            Assert.Equal(RenderingPath.DeferredShading, camera.renderingPath);
        }

        private static FogZone Zone(Vector3 position, int priority, float density, bool forward)
        {
            GameObject go = new GameObject("FogZone");
            go.transform.position = position;
            go.AddComponent<SphereCollider>().radius = 30f;
            FogZone zone = go.AddComponent<FogZone>();
            zone.Priority = priority;
            zone.FogSettings.GlobalDensity = density;
            zone.FogSettings.UseForwardRendering = forward;
            return zone;
        }

        [Fact]
        public void ParticleZoneEmitsAtThePlayersGroundPointWhileThePlayerIsInside()
        {
            // The zone radius is 20, so the player starts inside. Two frames let the zone spawn
            // its effect.
            LocalPlayer player = Player(Vector3.zero);
            new GameObject("ParticleZoneManager").AddComponent<ParticleZoneManager>();
            GameObject zoneObj = new GameObject("SnowZone");
            zoneObj.AddComponent<SphereCollider>().radius = 20f;
            zoneObj.AddComponent<ParticleZone>().EffectPrefab = Template("Snow", typeof(ParticleSystem));

            StandInHost.RunFrames(2);
            ParticleSystem snow = player.GetComponentsInChildren<ParticleSystem>().Single();
            Assert.Equal("EffectGroundPoint", snow.transform.parent.name);
            Assert.Equal(Vector3.zero, snow.transform.parent.localPosition);
            Assert.True(snow.enableEmission);

            // At x = 100 the player is outside and emission stops. Back at x = 5 the same system
            // resumes, and no second one is spawned.
            player.transform.position = new Vector3(100f, 0f, 0f);
            StandInHost.RunFrame();
            Assert.False(snow.enableEmission);
            player.transform.position = new Vector3(5f, 0f, 0f);
            StandInHost.RunFrame();
            Assert.True(snow.enableEmission);
            Assert.Single(player.GetComponentsInChildren<ParticleSystem>());
        }

        [Fact]
        public void ScreenOverlayFadesOverTheEffectLifetimeAndIsRemovedWithIt()
        {
            Player(Vector3.zero);
            Camera camera = new GameObject("GameCamera").AddComponent<Camera>();
            // The overlay is added to this camera, so it must be the game camera before the effect
            // plays.
            GameObjectSingleton<ApplicationController>.Instance.GameCamera = camera;
            DynamicObject obj = WorldObject();

            // Over a 2 s lifetime the intensity is near 0.5 at 1 s, and the component is removed
            // from the camera by 2.1 s.
            obj.PlayEffect("ScreenOverlayEffect", 2f);
            StandInHost.RunFrame();
            ScreenOverlay overlay = camera.GetComponent<ScreenOverlay>();
            Assert.Equal(ScreenOverlay.OverlayBlendMode.AlphaBlend, overlay.blendMode);
            RunSeconds(1f);
            Assert.InRange(overlay.intensity, 0.45f, 0.55f);
            RunSeconds(1.1f);
            Assert.Null(camera.GetComponent<ScreenOverlay>());
        }

        // The map's camera holds the post-processing profile (the Player's map scene root), which LoadMap keeps as the game camera.
        [Fact]
        public void GrayScreenFadesTheGameCameraToGrayAndRestoresItsSaturation()
        {
            Player(Vector3.zero);
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            PostProcessingProfile profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            camera.gameObject.AddComponent<PostProcessingBehaviour>().profile = profile;
            GameObjectSingleton<ApplicationController>.Instance.GameCamera = camera;
            DynamicObject obj = WorldObject();

            // Over 3 s the saturation is near 0.5 at 1 s and 0 at 2.5 s. After 3.5 s the effect is
            // gone and the profile's saturation is back to 1.
            obj.PlayEffect("GrayScreenEffect", 3f);
            RunSeconds(1f);
            Assert.True(profile.colorGrading.enabled);
            Assert.InRange(profile.colorGrading.settings.basic.saturation, 0.45f, 0.55f);
            RunSeconds(1.5f);
            Assert.Equal(0f, profile.colorGrading.settings.basic.saturation);
            RunSeconds(1f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<GrayScreenEffect>());
            Assert.Equal(1f, profile.colorGrading.settings.basic.saturation);
        }

        [Fact]
        public void TorchesDimEachOtherAndThePlayersTorchCastsShadowsOnNearOnes()
        {
            // Both torches start at intensity 8. At a distance of sqrt(2² + 3²) ≈ 3.6 they dim
            // each other to 5, and the wall torch casts hard shadows. At a distance of 10 the
            // player's torch is back to 8, and the wall torch casts none.
            Light playerTorch = Torch(Player(Vector3.zero).transform, Vector3.zero);
            Light wallTorch = Torch(null, new Vector3(2f, 3f, 0f));

            StandInHost.RunFrames(2);
            Assert.Equal(5f, playerTorch.intensity, 3);
            Assert.Equal(5f, wallTorch.intensity, 3);
            Assert.Equal(LightShadows.Hard, wallTorch.shadows);

            wallTorch.transform.position = new Vector3(10f, 0f, 0f);
            StandInHost.RunFrame();
            Assert.Equal(8f, playerTorch.intensity, 3);
            Assert.Equal(LightShadows.None, wallTorch.shadows);
        }

        private static Light Torch(Transform parent, Vector3 position)
        {
            GameObject go = new GameObject("Torch");
            // Parent is set first; position is in world space, so the given position holds under
            // either parent.
            go.transform.parent = parent;
            go.transform.position = position;
            Light light = go.AddComponent<Light>();
            light.intensity = 8f;
            go.AddComponent<TorchDimmer>().TorchSource = light;
            return light;
        }

        [Fact]
        public void FadeTurnsTheObjectTransparentOverTimeAndRestoresItOnDestroy()
        {
            GameObject tree = new GameObject("Tree");
            // Kept inactive while built, so CustomFadeObject starts only after FadeOnStart and
            // FadeEndAlpha are set.
            tree.SetActive(false);
            MeshRenderer bark = tree.AddComponent<MeshRenderer>();
            bark.material = new Material(Shader.Find("Nature/SpeedTree"));
            GameObject leaves = new GameObject("Leaves");
            leaves.transform.parent = tree.transform;
            leaves.AddComponent<ParticleSystem>();
            CustomFadeObject fade = tree.AddComponent<CustomFadeObject>();
            fade.FadeOnStart = true;
            fade.FadeEndAlpha = 0.2f;
            tree.SetActive(true);

            // The first frame swaps in the transparent shader and hides the leaves. Alpha then
            // goes from 1 to 0.2 in about 1 s: near 0.6 at 0.5 s and 0.2 at 1.1 s.
            StandInHost.RunFrame();
            Assert.Equal("Custom Nature/Tree Creator Leaves Optimized - Transparent", bark.material.shader.name);
            Assert.False(leaves.activeSelf);
            RunSeconds(0.5f);
            Assert.InRange(bark.material.GetFloat("_Alpha"), 0.55f, 0.65f);
            RunSeconds(0.6f);
            Assert.Equal(0.2f, bark.material.GetFloat("_Alpha"), 3);

            // Removing the component restores the original shader and shows the leaves again.
            UnityEngine.Object.Destroy(fade);
            StandInHost.RunFrame();
            Assert.Equal("Nature/SpeedTree", bark.material.shader.name);
            Assert.True(leaves.activeSelf);
        }

        [Fact]
        public void DecalEasesToItsRange()
        {
            GameObject template = Template("DecalTemplate", typeof(Decal));
            template.GetComponent<Decal>().OriginalRange = 2f;

            Decal decal = Decal.Create(4.0, template);
            Assert.Equal("DecalInstance", decal.name);
            // At 0.25 s the scale is already 1.5–1.75 of the range 2, and by 0.55 s both x and z
            // are 2.
            RunSeconds(0.25f);
            Assert.InRange(decal.transform.localScale.x, 1.5f, 1.75f);
            RunSeconds(0.3f);
            Assert.Equal(2f, decal.transform.localScale.x, 3);
            Assert.Equal(2f, decal.transform.localScale.z, 3);
        }
    }
}
