// Stand-in for UnityEngine.Debug (Unity engine): messages to the console (errors and exceptions to standard error),
// each also raised as Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log, ""); }
        public static void LogWarning(object message) { Write(message, LogType.Warning, ""); }
        public static void LogError(object message) { Write(message, LogType.Error, ""); }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().FullName + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
        }

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            switch (type)
            {
                case LogType.Log: Console.Out.WriteLine(text); break;
                case LogType.Warning: Console.Out.WriteLine("Warning: " + text); break;
                default:
                    Console.Error.WriteLine(type + ": " + text);
                    if (stackTrace.Length > 0) Console.Error.WriteLine(stackTrace);
                    break;
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
