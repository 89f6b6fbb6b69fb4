// The client's shared message library: object events (animations, effects, sounds, music).
using CoreUtil.ShardEngineMath;

namespace ShardsMessages.RegionToClient
{
    /// <summary>
    /// Has no fields. Everything an event says lives in its subclass, and ObjectEventMessage
    /// carries the events as an array of this base type.
    /// </summary>
    public class ObjectEventData
    {
    }

    public class ObjectEventAnimationData : ObjectEventData
    {
        public ulong ObjectId;
        public string AnimationName;
    }

    public class ObjectEventEffectData : ObjectEventData
    {
        public ulong SourceObjectId;
        public ulong TargetObjectId;
        public string EffectName;
        public float VelocityUnitsPerSecond;
        /// <summary>
        /// The Secs suffixes mean seconds. VelocityUnitsPerSecond is a speed in world units per
        /// second.
        /// </summary>
        public float DurationSecs;
        public string EffectArgs;
        public float DestroyDelaySecs;
        public string FlightSound;
        public Vec3 SourceLocation;
    }

    public class ObjectEventStopEffectData : ObjectEventData
    {
        public ulong SourceObjectId;
        public string EffectName;
        public float DestroyDelay;
        public Vec3 SourceLocation;
    }

    public class ObjectEventSoundData : ObjectEventData
    {
        public ulong ObjectId;
        public string SoundName;
        public float DurationSecs;
        public bool PrependAudioId;
        public bool IsUpdate;
        public SoundParameterData[] SoundParameter;
    }

    public class SoundParameterData
    {
        public string ParameterName;
        public float ParameterValue;
    }

    public class ObjectEventStopSoundData : ObjectEventData
    {
        public ulong ObjectId;
        public string SoundName;
        public bool PrependAudioId;
        public float FadeDelay;
    }

    public class ObjectEventMusicData : ObjectEventData
    {
        public string MusicName;
    }
}
