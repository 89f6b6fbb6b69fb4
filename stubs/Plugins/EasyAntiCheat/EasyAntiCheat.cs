// Stand-in for Easy Anti-Cheat's client runtime, as in a client started without the anti-cheat launcher: initialised, never active, no messages.
using System;

namespace EasyAntiCheat.Client
{
    public enum StateChangeType
    {
        Violation,
    }

    public enum LoadResult
    {
        Success,
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangeType Type { get; set; }

        public string Message { get; set; }
    }

    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadResult Status { get; set; }

        public string Message { get; set; }
    }

    public class LoadProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
    }
}

namespace EasyAntiCheat.Client.Hydra
{
    public static class Runtime
    {
        public static bool Initialized { get; private set; }

        public static void Initialize(EventHandler<StateChangedEventArgs> onStateChanged, EventHandler<LoadCompletedEventArgs> onLoadCompleted, EventHandler<LoadProgressEventArgs> onLoadProgress)
        {
            Initialized = true;
        }

        public static bool IsActive()
        {
            return false;
        }

        public static void ConnectionReset()
        {
        }

        public static void PollStatus()
        {
        }

        public static bool PopNetworkMessage(out byte[] data, out int dataSize)
        {
            data = null;
            dataSize = 0;
            return false;
        }

        public static void PushNetworkMessage(byte[] data, int dataSize)
        {
        }
    }
}
