// Host-only (not part of FMOD): the stand-in's registry of event instances, VCA volumes, banks and global parameters, for the Player and tests.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class FMODHost
    {
        public sealed class Instance
        {
            public IntPtr Handle;
            public string Path;
            public bool OneShot;
            public int StartCount;
            public int StopCount;
            public STOP_MODE? LastStopMode;
            public bool Released;
            public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
            public Transform AttachedTo;
            public Vector3 LastPosition;

            public Vector3 Position => AttachedTo != null ? AttachedTo.position : LastPosition;
        }

        public static readonly List<Instance> Instances = new List<Instance>();
        public static readonly Dictionary<string, float> VcaVolumes = new Dictionary<string, float>();
        public static readonly Dictionary<string, string[]> Banks = new Dictionary<string, string[]>();
        public static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        private static readonly Dictionary<IntPtr, Instance> byHandle = new Dictionary<IntPtr, Instance>();
        private static long lastHandle;

        // Which event paths the loaded banks hold; by default every "event:/..." path.
        public static Func<string, bool> EventExists = DefaultEventExists;

        static FMODHost()
        {
            Reset();
        }

        public static bool DefaultEventExists(string path)
        {
            return path != null && path.StartsWith("event:/", StringComparison.Ordinal) && path.Length > "event:/".Length;
        }

        public static void Reset()
        {
            Instances.Clear();
            byHandle.Clear();
            GlobalParameters.Clear();
            VcaVolumes.Clear();
            Banks.Clear();
            string[] vcas = { "vca:/MASTER", "vca:/SFX", "vca:/MUSIC", "vca:/AMBIENCE" };
            foreach (string vca in vcas)
            {
                VcaVolumes[vca] = 1f;
            }
            Banks["bank:/Master Bank"] = vcas;
            EventExists = DefaultEventExists;
        }

        internal static EventInstance Create(string path)
        {
            Instance record = new Instance { Handle = new IntPtr(++lastHandle), Path = path };
            Instances.Add(record);
            byHandle[record.Handle] = record;
            return new EventInstance { handle = record.Handle };
        }

        internal static Instance Find(IntPtr handle)
        {
            return byHandle.TryGetValue(handle, out Instance record) ? record : null;
        }
    }
}
