// Stand-in for the Unity engine's assets and built-in components (UnityEngine.Texture2D, Sprite, TextAsset, AudioClip, AudioSource, Animator, Camera, Canvas, Renderer, Mesh, ParticleSystem, ...): plain data holders, no rendering or sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using StandIn;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps its pixels as raw bytes in its format; EncodeToPNG writes a real PNG of them.</summary>
    public sealed class Texture2D : Texture
    {
        byte[] data;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
            data = new byte[width * height * Bpp];
        }

        int Bpp { get { return format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB565 || format == TextureFormat.ARGB4444 ? 2 : 4; } }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here, and GetPixel below clamps them,
            // whatever wrapMode says; Unity clamps or repeats both according to the wrap mode.
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            Color32 c = color;
            int i = (y * w + x) * Bpp;
            switch (format)
            {
                case TextureFormat.RGB24: data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; break;
                case TextureFormat.Alpha8: data[i] = c.a; break;
                case TextureFormat.ARGB32: data[i] = c.a; data[i + 1] = c.r; data[i + 2] = c.g; data[i + 3] = c.b; break;
                case TextureFormat.RGBA32: data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a; break;
                default:
                    int v = ((c.r >> 3) << 11) | ((c.g >> 2) << 5) | (c.b >> 3);
                    data[i] = (byte)v; data[i + 1] = (byte)(v >> 8); break;
            }
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1);
            int i = (y * w + x) * Bpp;
            switch (format)
            {
                case TextureFormat.RGB24: return new Color32(data[i], data[i + 1], data[i + 2], 255);
                case TextureFormat.Alpha8: return new Color32(255, 255, 255, data[i]);
                case TextureFormat.ARGB32: return new Color32(data[i + 1], data[i + 2], data[i + 3], data[i]);
                case TextureFormat.RGBA32: return new Color32(data[i], data[i + 1], data[i + 2], data[i + 3]);
                default:
                    int v = data[i] | (data[i + 1] << 8);
                    return new Color32((byte)((v >> 11) << 3), (byte)(((v >> 5) & 63) << 2), (byte)((v & 31) << 3), 255);
            }
        }

        /// <summary>
        /// An array shorter than the texture fills only the first pixels, row by row from the
        /// bottom, and extra entries are ignored; Unity rejects an array smaller than the texture.
        /// </summary>
        public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < w * h; i++) SetPixel(i % w, i / w, colors[i]); }
        public Color[] GetPixels() { var a = new Color[w * h]; for (int i = 0; i < a.Length; i++) a[i] = GetPixel(i % w, i / w); return a; }
        /// <summary>
        /// Does nothing, as nothing is drawn; in Unity, Apply uploads the changed pixels to the
        /// graphics card.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void LoadRawTextureData(byte[] raw) { Array.Copy(raw, data, Math.Min(raw.Length, data.Length)); }
        public byte[] GetRawTextureData() { return (byte[])data.Clone(); }
        public bool Resize(int width, int height) { w = width; h = height; data = new byte[width * height * Bpp]; return true; }

        /// <summary>Takes the size from a PNG header; the pixels are not decoded (they stay blank).</summary>
        public bool LoadImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 24) return false;
            bool png = bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            bool jpg = bytes[0] == 0xFF && bytes[1] == 0xD8;
            if (!png && !jpg) return false;
            format = TextureFormat.RGBA32;
            // A JPEG is accepted but keeps the current size, and neither format has its pixels
            // decoded, whereas Unity decodes the image and resizes the texture to it.
            if (png) Resize(BigEndian(bytes, 16), BigEndian(bytes, 20));
            return true;
        }
        static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--) // PNG rows run top to bottom, texture rows bottom to top
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { Color32 c = GetPixel(x, y); raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            PutBigEndian(ihdr, 0, w); PutBigEndian(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PutBigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[4];
            PutBigEndian(head, 0, body.Length);
            s.Write(head, 0, 4);
            byte[] t = Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] part in new[] { t, body })
                foreach (byte x in part)
                {
                    crc ^= x;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            PutBigEndian(head, 0, (int)~crc);
            s.Write(head, 0, 4);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture == null ? "" : texture.name };
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { content = bytes; }
        public string text { get { return Encoding.UTF8.GetString(content).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return content; } }
        public override string ToString() { return text; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get { return (int)(length * frequency); } }
        public int frequency { get; internal set; } = 44100;
        public int channels { get; internal set; } = 2;
    }

    public class AudioBehaviour : Behaviour { }

    /// <summary>Plays nothing; keeps the state a caller can read back (isPlaying lasts the clip's length in game time).</summary>
    public sealed class AudioSource : AudioBehaviour
    {
        bool playing;
        double startedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get { return playing ? (float)(Time.scaled - startedAt) : 0f; } set { startedAt = Time.scaled - value; } }
        public bool isPlaying { get { return playing && clip != null && (loop || Time.scaled - startedAt < clip.length); } }
        public void Play() { playing = true; startedAt = Time.scaled; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Pause keeps no position: after UnPause, time still counts from the last Play, so paused
        /// seconds count as played, unlike Unity, which resumes where it paused.
        /// </summary>
        public void Pause() { playing = false; }
        public void UnPause() { playing = clip != null; }
        /// <summary>
        /// Does nothing and leaves isPlaying unchanged, while Unity plays the clip once and reports
        /// isPlaying meanwhile.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader, while Unity returns null for a shader it does not have.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get { return material; } set { material = value; } }
        /// <summary>
        /// True whenever the renderer is enabled and its object active; Unity's isVisible instead
        /// tells whether any camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class Motion : Object { }
    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        internal float started;
        public bool IsName(string name) { return state == name || (state != null && state.EndsWith("." + name)); }
        /// <summary>
        /// Seconds since the state began, not a fraction of the clip's length as in Unity, where 1
        /// means one full play; two seconds in, this gives 2 whatever the clip length.
        /// </summary>
        public float normalizedTime { get { return Time.time - started; } }
    }

    /// <summary>Keeps the current state by name. entryState (set by the host, like the controller's default state) is where
    /// it starts, again each time its object is switched off and on; Play switches state; triggers and parameters are recorded.</summary>
    public sealed class Animator : Behaviour
    {
        public string entryState = "";
        string state;
        float stateStart;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;

        // the state machine starts over each time its object is switched off and on
        internal void Rewind() { state = null; parameters.Clear(); }
        AnimatorStateInfo Current()
        {
            if (state == null) { state = entryState; stateStart = Time.time; }
            return new AnimatorStateInfo { state = state, started = stateStart };
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Current(); }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// Layer and normalizedTime are ignored, so the state always starts now from its beginning,
        /// whereas Unity starts it at the given normalized time.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { Current(); state = stateName; stateStart = Time.time; }
        /// <summary>
        /// Triggers and other parameters are only stored and no transition ever fires, so the state
        /// changes only through Play, unlike Unity, whose controller moves between states and
        /// consumes triggers.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void StopPlayback() { }
        public void Rebind() { Rewind(); }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>An orthographic camera: screen pixels map linearly onto a view orthographicSize world units high.</summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;

        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindAll(typeof(Camera))) { var c = (Camera)o; if (c.enabled && c.CompareTag("MainCamera")) return c; }
                return null;
            }
        }
        public static Camera current { get { return main; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        float UnitsPerPixel { get { return orthographicSize / (Screen.height / 2f); } }

        /// <summary>
        /// Maps orthographically even when orthographic is false; Unity projects through
        /// fieldOfView for a perspective camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float u = UnitsPerPixel;
            var local = new Vector3((p.x - Screen.width / 2f) * u, (p.y - Screen.height / 2f) * u, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float u = UnitsPerPixel;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(local.x / u + Screen.width / 2f, local.y / u + Screen.height / 2f, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
        public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(ViewportToScreenPoint(p)); }
        public Vector3 WorldToViewportPoint(Vector3 p) { return ScreenToViewportPoint(WorldToScreenPoint(p)); }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>A root screen-space canvas covers the screen: an overlay one in pixels, a camera one on its camera's plane.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode mode;
        Camera cam;
        float scale = 1f, distance = 100f;

        public RenderMode renderMode { get { return mode; } set { mode = value; Fit(); } }
        public Camera worldCamera { get { return cam; } set { cam = value; Fit(); } }
        public float scaleFactor { get { return scale; } set { scale = value <= 0 ? 1f : value; Fit(); } }
        public float planeDistance { get { return distance; } set { distance = value; Fit(); } }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool pixelPerfect { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool isRootCanvas { get { return rootCanvas == this; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) top = c; }
                return top;
            }
        }

        internal override void OnAttached() { Fit(); }

        internal void Fit()
        {
            if (go == null || mode == RenderMode.WorldSpace || transform.parent != null || !(transform is RectTransform rt)) return;
            float w = Screen.width, h = Screen.height;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / scale, h / scale);
            if (mode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                float u = cam.orthographicSize * 2f / h;
                rt.localScale = Vector3.one * (scale * u);
                rt.rotation = cam.transform.rotation;
                rt.position = cam.ScreenToWorldPoint(new Vector3(w / 2f, h / 2f, distance));
            }
            else
            {
                rt.localScale = Vector3.one * scale;
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(w / 2f, h / 2f, 0);
            }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;
        public Color color { get; set; } = Color.white;
        public void SetAlpha(float a) { alpha = a; }
        public float GetAlpha() { return alpha; }
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
        public bool cull { get; set; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert
        {
            get { return new UIVertex { normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) }; }
        }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public MinMaxCurve startSize { get { return system.size; } set { system.size = value; } }
            public bool loop { get { return system.looping; } set { system.looping = value; } }
        }

        internal MinMaxCurve size = new MinMaxCurve(1f);
        internal bool looping = true;
        bool playing;
        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Clear() { }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject == null ? null : gameObject.transform; } }
    }
}
