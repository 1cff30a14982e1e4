// Stand-in for Unity's camera and rendering types. The orthographic Camera converts between
// screen, viewport and world space for real; Renderer bounds follow the transform and isVisible
// tests them against the main camera's view; Mesh and MeshFilter hold real vertex data. Sprites,
// materials, shaders, textures, texts, line/trail renderers and particles are plain holders; GL
// keeps the last pass's lines. Art is a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Puts an orthographic camera, transform-following renderer bounds and real mesh arrays behind
    /// Unity's rendering API, but draws nothing; texture, material, line and particle calls mostly
    /// store or drop their input.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public Color backgroundColor = Color.black;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Behaviour b in StandIn.Runtime.Cameras())
                    if (b.enabled && b.CompareTag("MainCamera") && b.gameObject.activeInHierarchy) return (Camera)b;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Behaviour b in StandIn.Runtime.Cameras())
                    if (b.enabled && b.gameObject.activeInHierarchy) list.Add((Camera)b);
                return list.ToArray();
            }
        }

        /// <summary>
        /// Always maps orthographically, even when orthographic is false, where Unity would use a
        /// perspective projection.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>The world rectangle the camera shows.</summary>
        internal Bounds ViewBounds()
        {
            Vector3 a = ViewportToWorldPoint(Vector3.zero), b = ViewportToWorldPoint(Vector3.one);
            Bounds bb = new Bounds(a, Vector3.zero);
            bb.Encapsulate(b);
            bb.Encapsulate(ViewportToWorldPoint(new Vector3(0, 1, 0)));
            bb.Encapsulate(ViewportToWorldPoint(new Vector3(1, 0, 0)));
            return bb;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material;

        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public Bounds bounds
        {
            get
            {
                Bounds l = LocalBounds;
                Vector3 mn = l.min, mx = l.max;
                Bounds w = new Bounds(transform.TransformPoint(mn), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    w.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
                return w;
            }
        }

        /// <summary>
        /// Tests only the x and y overlap of the bounds with Camera.main's view; Unity counts any
        /// camera that rendered the object.
        /// </summary>
        public bool isVisible
        {
            get
            {
                Camera cam = Camera.main;
                if (!enabled || cam == null || !gameObject.activeInHierarchy) return false;
                Bounds v = cam.ViewBounds(), b = bounds;
                return b.min.x <= v.max.x && b.max.x >= v.min.x && b.min.y <= v.max.y && b.max.y >= v.min.y;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override Bounds LocalBounds { get { return sprite != null ? sprite.bounds : base.LocalBounds; } }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds;
            }
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Color32[] m_Colors32 = new Color32[0];
        int[] m_Triangles = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                if (m_Colors32.Length != m_Vertices.Length) Array.Resize(ref m_Colors32, m_Vertices.Length);
            }
        }
        public Color32[] colors32 { get { return (Color32[])m_Colors32.Clone(); } set { m_Colors32 = (Color32[])value.Clone(); } }
        public Color[] colors
        {
            get { return Array.ConvertAll(m_Colors32, c => (Color)c); }
            set { m_Colors32 = Array.ConvertAll(value, c => (Color32)c); }
        }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public int vertexCount { get { return m_Vertices.Length; } }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Length == 0) return new Bounds();
                Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
                foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
                return b;
            }
        }

        public void MarkDynamic() { }
        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Colors32 = new Color32[0]; m_Triangles = new int[0];
        }

        internal void CopyArrays()
        {
            m_Vertices = (Vector3[])m_Vertices.Clone();
            m_Colors32 = (Color32[])m_Colors32.Clone();
            m_Triangles = (int[])m_Triangles.Clone();
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool ownsMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; ownsMesh = false; } }

        /// <summary>Gives this filter its own copy of the shared mesh on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); ownsMesh = true; }
                else if (!ownsMesh) { m_Mesh = (Mesh)Object.Instantiate(m_Mesh); ownsMesh = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; ownsMesh = true; }
        }
    }

    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            Vector3 center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0);
            return new Sprite { bounds = new Bounds(center, size), name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        /// <summary>
        /// The string only becomes the shader's name, and nothing is compiled as in Unity; SetPass
        /// below activates no pass.
        /// </summary>
        public Material(string contents) { shader = new Shader { name = contents }; }
        public void SetPass(int pass) { }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        /// <summary>A 1x1 transparent PNG: every captured image of the stand-in.</summary>
        public static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        /// <summary>
        /// Both do nothing, so the texture holds no pixels; Unity copies screen pixels in
        /// ReadPixels and uploads them in Apply.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    /// <summary>Immediate-mode lines: records the segments of the last drawing pass.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public static readonly List<Vector3> Vertices = new List<Vector3>();
        static bool drawing;

        public static void Begin(int mode) { Vertices.Clear(); drawing = true; }
        public static void End() { drawing = false; }
        /// <summary>
        /// The colour is ignored; Unity's GL applies it to the vertices that follow.
        /// </summary>
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { if (drawing) Vertices.Add(new Vector3(x, y, z)); }
    }

    public class GUIText : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public Vector2 pixelOffset;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// These three setters drop their arguments; Unity's LineRenderer stores the count,
        /// positions and colours.
        /// </summary>
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 p) { }
        public void SetColors(Color start, Color end) { }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Color32 color;
        }

        public float duration = 5f;
        public bool loop = true;
        public float emissionRate = 10f;
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] float playStart;

        public bool isPlaying { get { return playing && (loop || Time.time < playStart + duration + startLifetime); } }

        public void Play() { playing = true; playStart = Time.time; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Clear and SetParticles below do nothing, since no particles exist to change.
        /// </summary>
        public void Clear() { }
        /// <summary>The stand-in simulates no particles.</summary>
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
    }
}
