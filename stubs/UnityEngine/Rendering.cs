// Stands in for Unity's rendering side: camera, renderers, meshes, materials, textures, sprites, particles, animator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
public class Camera : Behaviour
{
    public bool orthographic = true;
    public float orthographicSize = 5;
    public Color backgroundColor;
    /// <summary>
    /// Picks the first enabled Camera of any tag, unlike Unity, which returns the first enabled
    /// camera tagged MainCamera.
    /// </summary>
    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    public float aspect => (float)Screen.width / Screen.height;
    /// <summary>
    /// This method and WorldToScreenPoint always map as an unrotated orthographic camera and ignore
    /// the orthographic flag, unlike Unity, which also handles perspective and rotated cameras.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 s)
    {
        var p = transform.position;
        return new Vector3(p.x + (s.x * 2 / Screen.width - 1) * orthographicSize * aspect, p.y + (s.y * 2 / Screen.height - 1) * orthographicSize, p.z + s.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        var p = transform.position;
        return new Vector3(((w.x - p.x) / (orthographicSize * aspect) + 1) / 2 * Screen.width, ((w.y - p.y) / orthographicSize + 1) / 2 * Screen.height, w.z - p.z);
    }
}

public class Renderer : Behaviour
{
    Material m_m;
    [NonSerialized] bool m_own;
    public int sortingOrder;
    public Material sharedMaterial { get => m_m; set { m_m = value; m_own = false; } }
    public Material material
    {
        get { if (!m_own && m_m != null) { m_m = new Material(m_m); m_own = true; } return m_m; }
        set => sharedMaterial = value;
    }
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    internal static Bounds Box(IEnumerable<Vector3> ps)
    {
        var a = ps.ToArray();
        var b = new Bounds(a.Length > 0 ? a[0] : Vector3.zero, Vector3.zero);
        foreach (var p in a) b.Encapsulate(p);
        return b;
    }
}

public class MeshRenderer : Renderer
{
    public override Bounds bounds { get { var m = GetComponent<MeshFilter>()?.sharedMesh; return m == null ? base.bounds : Box(m.m_v.Select(transform.TransformPoint)); } }
}

public class LineRenderer : Renderer
{
    Vector3[] m_p = new Vector3[0];
    public Color startColor = Color.white, endColor = Color.white;
    public bool loop, useWorldSpace = true;
    public int positionCount { get => m_p.Length; set => Array.Resize(ref m_p, value); }
    public void SetPosition(int i, Vector3 p) { m_p[i] = p; }
    public Vector3 GetPosition(int i) => m_p[i];
    public int GetPositions(Vector3[] a) { int n = Math.Min(a.Length, m_p.Length); Array.Copy(m_p, a, n); return n; }
    public override Bounds bounds => Box(useWorldSpace ? m_p : m_p.Select(transform.TransformPoint));
}

public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }

public class MeshFilter : Component
{
    public Mesh sharedMesh;
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public class Mesh : Object
{
    internal Vector3[] m_v = new Vector3[0];
    int[] m_t = new int[0];
    Vector2[] m_uv = new Vector2[0];
    static T[] C<T>(T[] a) => (T[])a.Clone();
    public Vector3[] vertices { get => C(m_v); set => m_v = C(value); }
    public int[] triangles { get => C(m_t); set => m_t = C(value); }
    public Vector2[] uv { get => C(m_uv); set => m_uv = C(value); }
    public Bounds bounds { get; set; }
    public void RecalculateBounds() { bounds = Renderer.Box(m_v); }
    /// <summary>
    /// Empty here, unlike Unity, which recomputes the mesh normals.
    /// </summary>
    public void RecalculateNormals() { }
}

public class Shader : Object
{
    static Dictionary<string, float> s_g = new Dictionary<string, float>();
    /// <summary>
    /// Always gives a new Shader, even for an unknown name, unlike Unity, which returns null when
    /// no shader has that name.
    /// </summary>
    public static Shader Find(string n) => new Shader { name = n };
    public static void SetGlobalFloat(string n, float v) { s_g[n] = v; }
    public static float GetGlobalFloat(string n) { float v; s_g.TryGetValue(n, out v); return v; }
}

public class Material : Object
{
    Dictionary<string, object> m_p = new Dictionary<string, object>();
    public Color color = Color.white;
    public Material(Shader s) { name = s?.name; }
    public Material(Material m) { name = m.name; color = m.color; m_p = new Dictionary<string, object>(m.m_p); }
    public void SetFloat(string n, float v) { m_p[n] = v; }
    public float GetFloat(string n) { object v; return m_p.TryGetValue(n, out v) ? (float)v : 0; }
    public void SetTextureOffset(string n, Vector2 o) { m_p[n + "_ST"] = o; }
}

public class Texture : Object { public int width, height; }
public class Texture2D : Texture { public Texture2D(int w, int h) { width = w; height = h; } }
public class RenderTexture : Texture { public RenderTexture(int w, int h, int depth) { width = w; height = h; } }

public class Sprite : Object
{
    public Bounds bounds;
    public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float pixelsPerUnit)
    {
        var s = new Vector3(r.width, r.height) / pixelsPerUnit;
        return new Sprite { bounds = new Bounds(Vector3.Scale(new Vector3(.5f - pivot.x, .5f - pivot.y), s), s) };
    }
}

public class ParticleSystem : Component
{
    public struct Burst
    {
        public float time, count, repeatInterval;
        public int cycleCount;
        public Burst(float time, float count, int cycleCount, float repeatInterval) { this.time = time; this.count = count; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; }
    }
    public struct EmissionModule
    {
        internal ParticleSystem s;
        public bool enabled { get => s.m_on; set => s.m_on = value; }
        public void SetBursts(Burst[] b) { s.m_bursts = (Burst[])b.Clone(); }
    }
    internal bool m_on = true;
    internal Burst[] m_bursts = new Burst[0];
    public EmissionModule emission => new EmissionModule { s = this };
    /// <summary>
    /// Play and Emit do nothing here, unlike Unity, where they start and spawn particles.
    /// </summary>
    public void Play() { }
    public void Emit(int n) { }
}

public class TextMesh : Component { public string text; public Color color = Color.white; }

public class Animator : Behaviour
{
    public float speed = 1;
    /// <summary>
    /// Play and SetBool are empty, unlike Unity, which changes the animator's state or parameter.
    /// </summary>
    public void Play(string s, int layer = -1, float time = 0) { }
    public void SetBool(string n, bool v) { }
}
}
