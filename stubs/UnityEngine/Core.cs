// Stands in for the Unity engine core: objects, components, behaviours, lifecycle and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
public class Object
{
    internal bool m_dead;
    public virtual string name { get; set; }
    static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_dead;
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);
    public override bool Equals(object o) => this == o as Object;
    public override int GetHashCode() => base.GetHashCode();

    public static void Destroy(Object o) { if (Alive(o)) EngineHost.s_kill.Add(o); }
    public static void DontDestroyOnLoad(Object o) { (o as GameObject ?? ((Component)o).gameObject).m_keep = true; }
    public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.s_objs.Where(g => g.activeInHierarchy).SelectMany(g => g.m_comps).OfType<T>().ToArray();
    public static GameObject Instantiate(GameObject g, Transform parent)
    {
        var n = g.Clone(parent ? parent.gameObject : null);
        // Unity appends "(Clone)" with or without a parent, but here a copy made under a parent
        // keeps the plain name, so "Coin" instantiated into a parent stays "Coin".
        if (!parent) n.name += "(Clone)";
        if (n.activeInHierarchy) n.WakeAll();
        return n;
    }
    public static GameObject Instantiate(GameObject g) => Instantiate(g, null);
}

public sealed class GameObject : Object
{
    internal List<Component> m_comps = new List<Component>();
    internal List<GameObject> m_kids = new List<GameObject>();
    internal GameObject m_parent;
    internal bool m_active = true, m_keep;

    public GameObject() : this("New Game Object") { }
    public GameObject(string n) { name = n; m_comps.Add(new Transform { m_go = this }); EngineHost.s_objs.Add(this); }
    public Transform transform => (Transform)m_comps[0];
    public GameObject gameObject => this;
    public bool activeSelf => m_active;
    public bool activeInHierarchy => m_active && (m_parent == null || m_parent.activeInHierarchy);
    public void SetActive(bool v) { m_active = v; if (activeInHierarchy) WakeAll(); }
    internal void WakeAll()
    {
        foreach (var b in m_comps.OfType<MonoBehaviour>().ToArray()) if (!b.m_awake) b.Wake();
        foreach (var k in m_kids.ToArray()) if (k.m_active) k.WakeAll();
    }
    public T GetComponent<T>() => m_comps.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type t)
    {
        var c = Add(t);
        if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
        return c;
    }
    Component Add(Type t)
    {
        if ((t == typeof(RectTransform) || t.Namespace == "UnityEngine.UI") && !(transform is RectTransform))
        {
            var r = new RectTransform { m_go = this };
            Copy(transform, r);
            m_comps[0] = r;
        }
        if (typeof(Transform).IsAssignableFrom(t)) return transform;
        var c = (Component)Activator.CreateInstance(t, true);
        c.m_go = this;
        m_comps.Add(c);
        if (c is MonoBehaviour b) EngineHost.s_bs.Add(b);
        return c;
    }
    internal GameObject Clone(GameObject p)
    {
        var n = new GameObject(name) { m_active = m_active };
        if (p != null) n.transform.SetParent(p.transform, false);
        foreach (var c in m_comps) Copy(c, n.Add(c.GetType()));
        foreach (var k in m_kids) k.Clone(n);
        return n;
    }
    /// <summary>
    /// Copies each instance field of the component's own types except [NonSerialized] ones,
    /// including private fields, which Unity skips unless serialized. Arrays and generic lists get
    /// one-level copies. Unlike in Unity, references into the copied hierarchy are not remapped to
    /// the clone.
    /// </summary>
    static void Copy(object s, object d)
    {
        for (var t = s.GetType(); t != typeof(Component); t = t.BaseType)
            foreach (var f in t.GetFields(MonoBehaviour.All))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                var v = f.GetValue(s);
                if (v is Array a) v = a.Clone();
                else if (v is IList && v.GetType().IsGenericType) v = Activator.CreateInstance(v.GetType(), v);
                f.SetValue(d, v);
            }
    }
}

public class Component : Object
{
    internal GameObject m_go;
    public GameObject gameObject => m_go;
    public Transform transform => m_go.transform;
    public override string name { get => m_go.name; set => m_go.name = value; }
    public T GetComponent<T>() => m_go.GetComponent<T>();
}

public class Transform : Component
{
    internal Vector3 m_p, m_s = Vector3.one;
    internal Quaternion m_r = Quaternion.identity;
    public Transform parent { get => m_go.m_parent == null ? null : m_go.m_parent.transform; set => SetParent(value); }
    public int childCount => m_go.m_kids.Count;
    public Transform GetChild(int i) => m_go.m_kids[i].transform;
    public Vector3 localPosition { get => m_p; set => m_p = value; }
    public Quaternion localRotation { get => m_r; set => m_r = value; }
    public Vector3 localScale { get => m_s; set => m_s = value; }
    public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, m_s) : m_s;
    public Vector3 position { get => parent ? parent.TransformPoint(m_p) : m_p; set => m_p = parent ? parent.InverseTransformPoint(value) : value; }
    public Quaternion rotation { get => parent ? parent.rotation * m_r : m_r; set => m_r = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
    public Vector3 TransformPoint(Vector3 p) { p = m_p + m_r * Vector3.Scale(m_s, p); return parent ? parent.TransformPoint(p) : p; }
    public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(m_r) * ((parent ? parent.InverseTransformPoint(p) : p) - m_p), m_s);
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        var q = Quaternion.AngleAxis(angle, axis);
        position = point + q * (position - point);
        rotation = q * rotation;
    }
    public void SetParent(Transform p) { SetParent(p, true); }
    public void SetParent(Transform p, bool worldPositionStays)
    {
        Vector3 wp = position, ws = lossyScale;
        var wr = rotation;
        var g = m_go;
        if (g.m_parent != null) g.m_parent.m_kids.Remove(g);
        g.m_parent = p == null ? null : p.m_go;
        if (p != null) p.m_go.m_kids.Add(g);
        if (!worldPositionStays) return;
        position = wp;
        rotation = wr;
        m_s = p == null ? ws : Div(ws, p.lossyScale);
    }
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
}

public class RectTransform : Transform
{
    public Vector2 anchoredPosition, anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f);
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    [NonSerialized] internal bool m_awake, m_started;
    static Dictionary<(Type, string), MethodInfo> s_m = new Dictionary<(Type, string), MethodInfo>();
    internal bool Live => !m_dead && enabled && m_go.activeInHierarchy;
    internal void Wake() { m_awake = true; Call("Awake"); }
    internal void Call(string n, params object[] a)
    {
        MethodInfo m;
        if (!s_m.TryGetValue((GetType(), n), out m))
        {
            for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(n, All);
            s_m[(GetType(), n)] = m;
        }
        if (m == null) return;
        object r = null;
        // An exception from the message is rethrown with its own stack to the caller, so one
        // failing Update ends that EngineHost.Frame early, where Unity logs it and runs the other
        // scripts.
        try { r = m.Invoke(this, a); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        // Any message that returns IEnumerator runs as a coroutine, Awake and Update included,
        // which Unity does not allow.
        if (r is IEnumerator i) StartCoroutine(i);
    }
    public void Invoke(string n, float t) { EngineHost.s_inv.Add(new EngineHost.Inv { b = this, n = n, t = Time.time + t }); }
    public void CancelInvoke(string n) { EngineHost.s_inv.RemoveAll(i => ReferenceEquals(i.b, this) && i.n == n); }
    public Coroutine StartCoroutine(IEnumerator e) { var c = new Coroutine { b = this, e = e }; c.Step(); return c; }
}

public class ScriptableObject : Object
{
    /// <summary>
    /// Unity calls Awake and OnEnable on a new ScriptableObject, but this creates the instance with
    /// no calls.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal float s;
    public WaitForSeconds(float seconds) { s = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour b;
    internal IEnumerator e;
    internal float t;
    internal int f;
    internal bool Due => f < EngineHost.s_frame && Time.time >= t;
    internal void Step()
    {
        if (!e.MoveNext()) return;
        f = EngineHost.s_frame;
        // Only WaitForSeconds delays by time. Every other yielded value, a Coroutine included,
        // resumes next frame, so yielding a nested coroutine does not wait for it as it would in
        // Unity.
        t = e.Current is WaitForSeconds s ? Time.time + s.s : 0;
        EngineHost.s_co.Add(this);
    }
}

public static class EngineHost
{
    internal class Inv { internal MonoBehaviour b; internal string n; internal float t; }
    internal static List<GameObject> s_objs = new List<GameObject>();
    internal static List<MonoBehaviour> s_bs = new List<MonoBehaviour>();
    internal static List<Inv> s_inv = new List<Inv>();
    internal static List<Coroutine> s_co = new List<Coroutine>();
    internal static List<AsyncOperation> s_ops = new List<AsyncOperation>();
    internal static List<Object> s_kill = new List<Object>();
    static Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
    internal static int s_frame, s_load = -1;

    public static void RegisterScene(int index, Action build) { s_scenes[index] = build; }
    public static void SetTouch(bool held, Vector3 screenPosition) { Input.s_want = held; Input.mousePosition = screenPosition; }

    /// <summary>
    /// No OnEnable, OnDisable or OnDestroy is sent when objects are enabled, disabled or destroyed,
    /// and there is no LateUpdate pass, unlike Unity.
    /// </summary>
    public static void Frame(float dt)
    {
        Input.Step();
        Time.deltaTime = dt;
        Time.time += dt;
        s_frame++;
        var bs = s_bs.ToArray();
        foreach (var b in bs)
            if (!b.m_started && b.Live)
            {
                if (!b.m_awake) b.Wake();
                b.m_started = true;
                b.Call("Start");
            }
        foreach (var b in bs) if (b.m_started && b.Live) b.Call("Update");
        foreach (var i in s_inv.Where(i => i.t <= Time.time).OrderBy(i => i.t).ToArray())
            if (s_inv.Remove(i) && !i.b.m_dead) i.b.Call(i.n);
        foreach (var c in s_co.Where(c => c.Due).ToArray())
            if (s_co.Remove(c) && !c.b.m_dead && c.b.m_go.activeInHierarchy) c.Step();
        foreach (var o in s_ops.Where(o => o.m_task.IsCompleted).ToArray()) { s_ops.Remove(o); o.Finish(); }
        Flush();
        if (s_load >= 0)
        {
            int n = s_load;
            s_load = -1;
            foreach (var g in s_objs.ToArray()) if (g.m_parent == null && !g.m_keep) Dead(g);
            Flush();
            s_scenes[n]();
            Flush();
        }
    }

    static void Flush()
    {
        foreach (var o in s_kill.ToArray())
        {
            if (o is GameObject g)
            {
                if (g.m_parent != null) g.m_parent.m_kids.Remove(g);
                Dead(g);
            }
            else if (o is Component c) c.m_go.m_comps.Remove(c);
            o.m_dead = true;
        }
        s_kill.Clear();
        s_objs.RemoveAll(g => g.m_dead);
        s_bs.RemoveAll(b => b.m_dead);
    }

    static void Dead(GameObject g)
    {
        g.m_dead = true;
        foreach (var c in g.m_comps) c.m_dead = true;
        foreach (var k in g.m_kids) Dead(k);
    }

    public static void Pause(bool paused)
    {
        foreach (var b in s_bs.ToArray()) if (!b.m_dead) b.Call("OnApplicationPause", paused);
        if (paused) PlayerPrefs.Save();
    }

    public static void Quit()
    {
        foreach (var b in s_bs.ToArray()) if (!b.m_dead) b.Call("OnApplicationQuit");
        PlayerPrefs.Save();
    }

    public static void Reset()
    {
        foreach (var g in s_objs) Dead(g);
        s_objs.Clear(); s_bs.Clear(); s_inv.Clear(); s_co.Clear(); s_ops.Clear(); s_kill.Clear();
        s_load = -1;
        Time.time = 0;
        Input.s_want = Input.s_held = Input.s_down = Input.s_up = false;
    }
}
}
