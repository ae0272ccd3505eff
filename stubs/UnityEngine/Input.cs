// Stand-in for the Unity engine's Input, Touch, Time and Random, not Unity's code. The host puts fingers
// down with Input.SetTouch; the first touch also drives the mouse, as on a phone. Time moves by
// EngineHost.FrameStep per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> list = new List<Touch>();
        static Vector2 mouse;

        public static Touch[] touches { get { return list.ToArray(); } }
        public static int touchCount { get { return list.Count; } }
        public static Touch GetTouch(int index) { return list[index]; }

        /// <summary>The first touch's position (the last one when no finger is down).</summary>
        public static Vector3 mousePosition { get { return list.Count > 0 ? list[0].position : mouse; } }
        public static bool GetMouseButtonDown(int button) { return First(button, p => p == TouchPhase.Began); }
        public static bool GetMouseButton(int button) { return First(button, p => p != TouchPhase.Ended && p != TouchPhase.Canceled); }
        public static bool GetMouseButtonUp(int button) { return First(button, p => p == TouchPhase.Ended || p == TouchPhase.Canceled); }

        static bool First(int button, System.Func<TouchPhase, bool> test) { return button == 0 && list.Count > 0 && test(list[0].phase); }

        /// <summary>Host-facing: finger <paramref name="fingerId"/> at <paramref name="screenPixels"/> in
        /// <paramref name="phase"/>. Began and Moved last one frame, then Stationary; Ended and Canceled
        /// last one frame, then the finger is gone.</summary>
        public static void SetTouch(Vector2 screenPixels, TouchPhase phase, int fingerId = 0)
        {
            int i = list.FindIndex(t => t.fingerId == fingerId);
            var touch = i >= 0 ? list[i] : new Touch { fingerId = fingerId, position = screenPixels };
            touch.deltaPosition = screenPixels - touch.position;
            touch.position = screenPixels;
            touch.phase = phase;
            if (i >= 0) list[i] = touch; else list.Add(touch);
        }

        public static void ClearTouches() { list.Clear(); }

        /// <summary>End of frame: phases move on.</summary>
        internal static void EndFrame()
        {
            if (list.Count > 0) mouse = list[0].position;
            list.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < list.Count; i++)
            {
                var t = list[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                list[i] = t;
            }
        }

        internal static void Reset() { list.Clear(); mouse = Vector2.zero; }
    }

    public static class Time
    {
        internal static double now;

        /// <summary>Game time at the start of this frame.</summary>
        public static float time { get { return (float)now; } }
        public static float deltaTime { get { return EngineHost.FrameStep * timeScale; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>Seedable with InitState, so the host and tests can get repeatable lanes.</summary>
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>min inclusive, max exclusive (when max is below min: max exclusive, min inclusive).</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
        }

        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }

        public static float value { get { return (float)rng.NextDouble(); } }
    }
}
