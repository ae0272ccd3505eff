// Stand-in for the Unity engine (not Unity's code): what the stand-ins report to the host program,
// which prints it after each command: sounds played, ads shown, analytics screens, URLs opened,
// shares, Android calls and logged errors.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class HostReport
    {
        static readonly List<string> lines = new List<string>();

        public static void Report(string kind, string text)
        {
            lock (lines) lines.Add(kind + ": " + text);
        }

        /// <summary>Everything reported since the last call.</summary>
        public static List<string> Drain()
        {
            lock (lines)
            {
                var taken = new List<string>(lines);
                lines.Clear();
                return taken;
            }
        }
    }
}
