// Stands in for the Unity engine's textures, meshes, renderers, camera, 2D raycasts, animator,
// particles and audio. Nothing is drawn or played: renderers keep what they were given, PNG work
// goes to BigGustave, and a sound writes its clip's name to the log.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private Color[] applied;

        /// <summary>A new texture is blank: every pixel is zero.</summary>
        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
            applied = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);

        /// <summary>Row by row from the bottom, index y * width + x.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels needs " + pixels.Length + " colours");
            Array.Copy(colors, pixels, colors.Length);
        }

        /// <summary>What was set is what the texture now shows.</summary>
        public void Apply() => Array.Copy(pixels, applied, pixels.Length);

        public bool LoadImage(byte[] data)
        {
            Png png = Png.Open(data);
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Pixel p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            }
            Apply();
            return true;
        }

        public byte[] EncodeToPNG() => Encode(pixels, width, height);

        internal static byte[] Encode(Color[] colors, int w, int h)
        {
            PngBuilder builder = PngBuilder.Create(w, h, true);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    Color32 c = colors[y * w + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, h - 1 - y);
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                builder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>Writes what the texture shows as a PNG file.</summary>
        public void SaveShown(string path) => File.WriteAllBytes(path, Encode(applied, width, height));
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Mesh : Object
    {
        public Rendering.IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
        public Material material = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] points)
        {
            if (positions.Length < points.Length) positionCount = points.Length;
            Array.Copy(points, positions, points.Length);
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class TextMesh : Component
    {
        public string text = "";
        public TextAnchor anchor;
        public Color color = Color.white;
        public float characterSize = 1f;
    }

    public static class Screen
    {
        public const int width = 1920;
        public const int height = 1080;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        private static Camera found;

        public static Camera main
        {
            get
            {
                if (found == null || !found.isActiveAndEnabled) found = Engine.FindAll<Camera>().Find(c => c.enabled);
                return found;
            }
        }

        private float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        /// <summary>Orthographic, looking down the z axis, over a screen of Screen.width by Screen.height.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 cam = transform.position;
            return new Vector3(cam.x + (screen.x - Screen.width / 2f) * UnitsPerPixel, cam.y + (screen.y - Screen.height / 2f) * UnitsPerPixel, cam.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 cam = transform.position;
            return new Vector3((world.x - cam.x) / UnitsPerPixel + Screen.width / 2f, (world.y - cam.y) / UnitsPerPixel + Screen.height / 2f, 0);
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>The world rectangle of its object's mesh, else of its sprite.</summary>
        public bool Contains(Vector2 point)
        {
            Vector3 origin = transform.position;
            Vector2 min, max;
            Mesh mesh = GetComponent<MeshFilter>()?.mesh;
            if (mesh != null && mesh.vertices.Length > 0)
            {
                min = max = mesh.vertices[0];
                foreach (Vector3 v in mesh.vertices)
                {
                    min = new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y));
                    max = new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y));
                }
                min += (Vector2)origin;
                max += (Vector2)origin;
            }
            else
            {
                Vector2 size = GetComponent<SpriteRenderer>()?.size ?? Vector2.one;
                min = (Vector2)origin - size / 2f;
                max = (Vector2)origin + size / 2f;
            }
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }
    }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>Only the zero direction is used: the active collider whose bounds hold the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            List<Collider2D> colliders = Engine.FindAll<Collider2D>();
            for (int i = colliders.Count - 1; i >= 0; i--)
                if (colliders[i].enabled && colliders[i].Contains(origin)) return new RaycastHit2D { collider = colliders[i] };
            return new RaycastHit2D();
        }
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "Map", 8 }
        };

        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public static class SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }
    }

    /// <summary>
    /// Plays what the scene gave each trigger: events at times into the clip, in scaled time. The
    /// clip under the empty name plays by itself when the animator starts.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, List<KeyValuePair<float, Action>>> clips = new Dictionary<string, List<KeyValuePair<float, Action>>>();
        private List<KeyValuePair<float, Action>> playing;
        private float clipTime;
        private int nextEvent;

        public void AddEvent(string trigger, float time, Action action)
        {
            if (!clips.TryGetValue(trigger, out var events)) clips[trigger] = events = new List<KeyValuePair<float, Action>>();
            events.Add(new KeyValuePair<float, Action>(time, action));
            events.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        public void SetTrigger(string name)
        {
            clips.TryGetValue(name, out playing);
            clipTime = 0;
            nextEvent = 0;
        }

        private void Start()
        {
            if (playing == null && clips.ContainsKey("")) SetTrigger("");
        }

        private void Update()
        {
            if (playing == null) return;
            clipTime += Time.deltaTime;
            while (playing != null && nextEvent < playing.Count && playing[nextEvent].Key <= clipTime)
                playing[nextEvent++].Value();
            if (playing != null && nextEvent >= playing.Count) playing = null;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>No sound output: the clip's name goes to the log.</summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log("[sound] " + clip?.name);
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
