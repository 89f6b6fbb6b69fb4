// Stand-in for FMOD Studio's API (system, events, VCAs, banks): keeps state in FMODUnity.FMODHost; plays nothing.
using System;
using FMODUnity;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    public struct System
    {
        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = default;
            if (!FMODHost.EventExists(path))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            _event = new EventDescription(path);
            return RESULT.OK;
        }

        public RESULT getBank(string path, out Bank bank)
        {
            bank = default;
            if (!FMODHost.Banks.ContainsKey(path))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            bank = new Bank(path);
            return RESULT.OK;
        }

        public RESULT getVCA(string path, out VCA vca)
        {
            vca = default;
            if (!FMODHost.VcaVolumes.ContainsKey(path))
            {
                return RESULT.ERR_EVENT_NOTFOUND;
            }
            vca = new VCA(path);
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            FMODHost.GlobalParameters[name] = value;
            return RESULT.OK;
        }
    }

    public struct EventDescription
    {
        private readonly string path;

        internal EventDescription(string _path)
        {
            path = _path;
        }

        public RESULT getPath(out string _path)
        {
            _path = path;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct EventInstance
    {
        public IntPtr handle;

        internal FMODHost.Instance Record => FMODHost.Find(handle);

        public bool isValid()
        {
            FMODHost.Instance record = Record;
            return record != null && !record.Released;
        }

        public RESULT start()
        {
            FMODHost.Instance record = Record;
            if (record == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            record.StartCount++;
            record.State = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            FMODHost.Instance record = Record;
            if (record == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            record.StopCount++;
            record.LastStopMode = mode;
            record.State = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            FMODHost.Instance record = Record;
            if (record == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            record.Released = true;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            FMODHost.Instance record = Record;
            if (record == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            record.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            FMODHost.Instance record = Record;
            description = record != null ? new EventDescription(record.Path) : default;
            return record != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            FMODHost.Instance record = Record;
            state = record != null ? record.State : PLAYBACK_STATE.STOPPED;
            return record != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct VCA
    {
        private readonly string path;

        internal VCA(string _path)
        {
            path = _path;
        }

        public RESULT getPath(out string _path)
        {
            _path = path;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (path == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            FMODHost.VcaVolumes[path] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = 0f;
            if (path == null || !FMODHost.VcaVolumes.TryGetValue(path, out volume))
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            finalvolume = volume;
            return RESULT.OK;
        }
    }

    public struct Bank
    {
        private readonly string path;

        internal Bank(string _path)
        {
            path = _path;
        }

        public RESULT getVCACount(out int count)
        {
            count = path != null ? FMODHost.Banks[path].Length : 0;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getVCAList(out VCA[] array)
        {
            array = path != null ? Array.ConvertAll(FMODHost.Banks[path], p => new VCA(p)) : null;
            return path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }
}
