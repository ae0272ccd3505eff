// Stand-in for the Unity engine's rendering side (Sprite, Renderer, SpriteRenderer, Animator, Texture,
// Texture2D, Camera, Screen), not Unity's code. Nothing is drawn: sizes and camera maths are kept so the
// scripts lay out and hit-test tiles as on a phone; the host sets the screen and the placeholder sprites.
namespace UnityEngine
{
    /// <summary>Placeholder art: only its size in world units (set by the host), centred on its pivot.</summary>
    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        public Sprite(float width, float height)
        {
            bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0f));
        }
    }

    public abstract class Renderer : Component
    {
        public abstract Bounds bounds { get; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        /// <summary>The sprite's size times the object's world scale, centred at the object's position.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.Scale(sprite != null ? sprite.bounds.size : Vector3.zero, transform.lossyScale);
                return new Bounds(transform.position, new Vector3(System.Math.Abs(size.x), System.Math.Abs(size.y), System.Math.Abs(size.z)));
            }
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Host-facing: the last trigger set since the state machine was last reset (null: default state).</summary>
        public string lastTrigger { get; private set; }

        public void SetTrigger(string name) { lastTrigger = name; }

        /// <summary>Back to the default state.</summary>
        public void Rebind() { lastTrigger = null; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size of PNG or JPEG data; false (size unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        return true;
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            return false;
        }

        static int BigEndian(byte[] data, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }
    }

    /// <summary>An orthographic camera looking down -z from its transform position.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        float? fixedAspect;
        static Camera found;

        /// <summary>The first active, enabled camera of the loaded scene.</summary>
        public static Camera main
        {
            get
            {
                if (found != null && found.isActiveAndEnabled)
                {
                    Transform root = found.transform;
                    while (root.parent != null) root = root.parent;
                    if (EngineHost.roots.Contains(root.gameObject)) return found;
                }
                found = null;
                foreach (var root in EngineHost.roots.ToArray())
                    foreach (var c in root.GetComponentsInChildren<Camera>())
                        if (c.enabled) return found = c;
                return null;
            }
        }

        /// <summary>Width over height: the screen's unless set.</summary>
        public float aspect
        {
            get { return fixedAspect ?? (float)Screen.width / Screen.height; }
            set { fixedAspect = value; }
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2f * orthographicSize * aspect,
                p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / (2f * orthographicSize * aspect) + 0.5f,
                (w.y - p.y) / (2f * orthographicSize) + 0.5f, w.z - p.z);
        }
    }

    /// <summary>The phone's screen; the host sets its size and density.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 480f;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
