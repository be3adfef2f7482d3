// Stand-in for log sources (BepInEx mod loader), written for the mods in this repo: their log lines go to the console.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public interface ILogSource
    {
        string SourceName { get; }
    }

    public class ManualLogSource : ILogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console, whereas BepInEx raises a log event that its listeners,
        /// such as console and disk logs, receive.
        /// </summary>
        void Log(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
    }

    public static class Logger
    {
        public static ICollection<ILogSource> Sources { get; } = new List<ILogSource>();

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            var source = new ManualLogSource(sourceName);
            Sources.Add(source);
            return source;
        }
    }
}
