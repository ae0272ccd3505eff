// Stand-in for the Unity engine's platform side (Application, Debug, Resources, WWW, AndroidJavaClass),
// not Unity's code. The host sets the data folder and the platform; URLs opened, Android calls and logged
// errors are reported to the host; the log goes to log.txt in the data folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The data folder; set by the host.</summary>
        public static string persistentDataPath { get; set; } = "data";
        /// <summary>Set by the host (true: runs as a phone).</summary>
        public static bool isMobilePlatform { get; set; }

        public static void OpenURL(string url) { HostReport.Report("url", url); }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) { Write("Log", message); }

        public static void LogWarning(object message) { Write("Warning", message); }

        public static void LogError(object message)
        {
            Write("Error", message);
            HostReport.Report("error", Text(message).Split('\n')[0]);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
            HostReport.Report("error", exception.GetType().Name + ": " + exception.Message);
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(string level, object message)
        {
            lock (gate)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.AppendAllText(Path.Combine(Application.persistentDataPath, "log.txt"),
                    level + ": " + Text(message) + Environment.NewLine);
            }
        }
    }

    public static class Resources
    {
        /// <summary>Nothing is loaded, so nothing to free: done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
    }

    /// <summary>Fetches a file:// URL (read when made, so done at once); other schemes fail.</summary>
    public class WWW : CustomYieldInstruction
    {
        public readonly string url;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return !isDone; } }

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://")) { error = "unsupported URL: " + url; return; }
            try { bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring("file://".Length))); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { error = e.Message; }
        }

        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }

        /// <summary>A new texture from the bytes (8 x 8 when they are no image, as the engine does); null on error.</summary>
        public Texture2D texture
        {
            get
            {
                if (bytes == null) return null;
                var t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }
    }

    /// <summary>A Java class on the device; the device side is not here, so static calls are reported to the host.</summary>
    public class AndroidJavaClass : IDisposable
    {
        readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        public void CallStatic(string methodName, params object[] args)
        {
            HostReport.Report("android", className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public void Dispose() { }
    }
}
