// Stands in for Unity's services: application, screen, input, time, prefs, logging, JSON, scenes, Social, networking, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
public enum RuntimePlatform { IPhonePlayer, Android }
public enum KeyCode { Space }

public class UnityException : Exception { public UnityException(string m) : base(m) { } }

public class SerializeField : Attribute { }
public class HideInInspector : Attribute { }
public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public class CreateAssetMenuAttribute : Attribute { public string menuName; }

public static class Application
{
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;
    public static int targetFrameRate { get; set; }
    public static bool isEditor => false;
    /// <summary>
    /// Comes from the GAME_DATA_DIR environment variable, or a data folder under the working
    /// directory, and the folder is created on each read, unlike Unity, where the platform fixes
    /// this path.
    /// </summary>
    public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "data").FullName;
}

public static class Screen
{
    static Rect? s_safe;
    public static int width { get; set; } = 1080;
    public static int height { get; set; } = 1920;
    public static Rect safeArea { get => s_safe ?? new Rect(0, 0, width, height); set => s_safe = value; }
}

public static class SystemInfo { public static string deviceModel { get; set; } = "iPhone8,1"; }

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public static class Input
{
    internal static bool s_want, s_held, s_down, s_up;
    public static Vector3 mousePosition { get; internal set; }
    public static bool multiTouchEnabled { get; set; }
    /// <summary>
    /// Only button 0 is ever down here, unlike Unity, which also tracks the other mouse buttons.
    /// </summary>
    public static bool GetMouseButtonDown(int b) => b == 0 && s_down;
    public static bool GetMouseButton(int b) => b == 0 && s_held;
    public static bool GetMouseButtonUp(int b) => b == 0 && s_up;
    /// <summary>
    /// Always false here, unlike Unity, which reports whether the key is held.
    /// </summary>
    public static bool GetKey(KeyCode k) => false;
    internal static void Step() { s_down = s_want && !s_held; s_up = !s_want && s_held; s_held = s_want; }
}

public static class Debug
{
    public static void Log(object m) { Console.WriteLine(m); }
}

public static class JsonUtility
{
    static JsonSerializerOptions s_o = new JsonSerializerOptions
    {
        IncludeFields = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { t => { foreach (var p in t.Properties.Where(p => !(p.AttributeProvider is FieldInfo)).ToList()) t.Properties.Remove(p); } } }
    };
    public static string ToJson(object o) => JsonSerializer.Serialize(o, o.GetType(), s_o);
    public static T FromJson<T>(string s) => JsonSerializer.Deserialize<T>(s, s_o);
}

public static class PlayerPrefs
{
    static Dictionary<string, string> s_d;
    static string P => Path.Combine(Application.persistentDataPath, "prefs.json");
    static Dictionary<string, string> D => s_d ?? (s_d = File.Exists(P) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(P)) : new Dictionary<string, string>());
    static string G(string k, char c) { string v; return D.TryGetValue(k, out v) && v[0] == c ? v.Substring(1) : null; }
    static CultureInfo C => CultureInfo.InvariantCulture;
    public static int GetInt(string k, int d = 0) { var v = G(k, 'i'); return v == null ? d : int.Parse(v, C); }
    public static float GetFloat(string k, float d = 0) { var v = G(k, 'f'); return v == null ? d : float.Parse(v, C); }
    public static string GetString(string k, string d = "") => G(k, 's') ?? d;
    public static void SetInt(string k, int v) { D[k] = "i" + v.ToString(C); }
    public static void SetFloat(string k, float v) { D[k] = "f" + v.ToString("R", C); }
    public static void SetString(string k, string v) { D[k] = "s" + v; }
    public static bool HasKey(string k) => D.ContainsKey(k);
    public static void DeleteAll() { D.Clear(); }
    public static void Save() { File.WriteAllText(P, JsonSerializer.Serialize(D)); }
}

public static class Social
{
    /// <summary>
    /// Only logs and reports failure through the callback, unlike Unity on iOS, which asks Game
    /// Center to sign the player in.
    /// </summary>
    class User : ILocalUser { public void Authenticate(Action<bool> callback) { Debug.Log("Social: authenticate"); callback(false); } }
    public static ILocalUser localUser { get; } = new User();
}

public class AsyncOperation : YieldInstruction
{
    internal Task m_task;
    Action<AsyncOperation> m_done;
    public bool isDone { get; private set; }
    public event Action<AsyncOperation> completed { add { if (isDone) value(this); else m_done += value; } remove { m_done -= value; } }
    internal void Finish() { isDone = true; if (m_done != null) m_done(this); }
}
}

namespace UnityEngine.SocialPlatforms
{
public interface ILocalUser { void Authenticate(Action<bool> callback); }
}

namespace UnityEngine.SceneManagement
{
public static class SceneManager { public static void LoadScene(int index) { EngineHost.s_load = index; } }
}

namespace UnityEngine.Networking
{
public class UploadHandler { internal byte[] m_data; }
public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { m_data = data; } }
public class DownloadHandler { public string text { get; internal set; } }
public class DownloadHandlerBuffer : DownloadHandler { }
public class UnityWebRequestAsyncOperation : AsyncOperation { }

public class UnityWebRequest : IDisposable
{
    static HttpClient s_http = new HttpClient();
    Dictionary<string, string> m_h = new Dictionary<string, string>();
    string m_url, m_method;
    public UploadHandler uploadHandler;
    public DownloadHandler downloadHandler;
    public long responseCode { get; private set; }
    public bool isNetworkError { get; private set; }
    public bool isHttpError => responseCode >= 400;
    public UnityWebRequest(string url, string method) { m_url = url; m_method = method; }
    public void SetRequestHeader(string name, string value) { m_h[name] = value; }
    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        var op = new UnityWebRequestAsyncOperation { m_task = Send() };
        EngineHost.s_ops.Add(op);
        return op;
    }
    async Task Send()
    {
        try
        {
            var m = new HttpRequestMessage(new HttpMethod(m_method), m_url);
            if (uploadHandler != null) m.Content = new ByteArrayContent(uploadHandler.m_data);
            foreach (var h in m_h)
                if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value) && m.Content != null) m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var r = await s_http.SendAsync(m).ConfigureAwait(false);
            responseCode = (long)r.StatusCode;
            var body = await r.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (downloadHandler != null) downloadHandler.text = body;
        }
        catch (Exception) { isNetworkError = true; }
    }
    public void Dispose() { }
}
}
