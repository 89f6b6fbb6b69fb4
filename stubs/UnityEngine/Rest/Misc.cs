// Stand-in for Unity's ScriptableObject, VideoPlayer and UnityEvent: they keep what is set on them; a video plays nothing and reports its end on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>
        /// No listener is ever added here, so this calls nothing; Unity's calls each added
        /// listener.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }

        private int playCount;

        public void Play()
        {
            if (isPlaying)
                return;
            isPlaying = true;
            int play = ++playCount;
            new AsyncOperation().Begin(() =>
            {
                if (play != playCount || !isPlaying || this == null)
                    return;
                isPlaying = isLooping;
                loopPointReached?.Invoke(this);
            });
        }

        public void Pause()
        {
            isPlaying = false;
            playCount++;
        }

        public void Stop()
        {
            Pause();
            time = 0;
        }
    }
}
