// Stand-in for FMOD for Unity's RuntimeManager, StudioListener and exceptions: instances are records in FMODHost; plays nothing.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => default;

        public static EventInstance CreateInstance(string path)
        {
            if (!FMODHost.EventExists(path))
            {
                throw new EventNotFoundException(path);
            }
            return FMODHost.Create(path);
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(path);
            FMODHost.Instance record = FMODHost.Find(instance.handle);
            record.OneShot = true;
            record.LastPosition = position;
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
        {
            FMODHost.Instance record = FMODHost.Find(instance.handle);
            if (record != null)
            {
                record.AttachedTo = transform;
                record.LastPosition = transform != null ? transform.position : record.LastPosition;
            }
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            FMODHost.Instance record = FMODHost.Find(instance.handle);
            if (record != null && record.AttachedTo != null)
            {
                record.LastPosition = record.AttachedTo.position;
                record.AttachedTo = null;
            }
        }

        public static VCA GetVCA(string path)
        {
            if (StudioSystem.getVCA(path, out VCA vca) != RESULT.OK)
            {
                throw new VCANotFoundException(path);
            }
            return vca;
        }
    }

    public class StudioListener : MonoBehaviour
    {
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD Studio event not found '" + path + "'") { }
    }

    public class BusNotFoundException : Exception
    {
    }

    public class VCANotFoundException : Exception
    {
        public VCANotFoundException(string path) : base("FMOD Studio VCA not found '" + path + "'") { }
    }
}
