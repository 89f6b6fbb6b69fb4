// Stand-in for Unity's Debug: log lines to standard output, raised to Application.logMessageReceived; draws nothing.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static partial class Debug
    {
        private static readonly object s_Lock = new object();

        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Assert => "Assertion failed: ",
                LogType.Exception => "Exception: ",
                _ => ""
            };
            lock (s_Lock)
            {
                Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
                {
                    Console.Out.WriteLine(stackTrace);
                }
                Console.Out.Flush();
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Text(message), "");
        /// <summary>
        /// The context argument is ignored in this stub, while Unity uses it to highlight that
        /// object when the message is selected in the Console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
        public static void LogError(object message) => Write(LogType.Error, Text(message), "");
        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null)
            {
                return;
            }
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString());
        }
    }
}
