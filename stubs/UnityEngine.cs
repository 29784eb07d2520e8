// Stand-in for the Unity engine (UnityEngine): not Unity itself, only the types and members that
// the app's scripts call, and a frame loop (PlayerLoop) that runs them as Unity does: Start once
// before the first Update, Update and LateUpdate every frame on active objects, coroutines,
// Destroy at the end of the frame with OnDestroy, Instantiate of prefabs with their children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        internal Object CloneShallow() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => PlayerLoop.Clone(original, null);
        /// <summary>
        /// rotation is ignored here and in the overload below, since Quaternion holds nothing;
        /// Unity applies it to the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => PlayerLoop.Clone(original, null, position);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => PlayerLoop.Clone(original, parent, position);
        public static void Destroy(Object obj) { if (obj != null) PlayerLoop.destroyQueue.Add(obj); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        bool active = true;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            PlayerLoop.objects.Add(this);
            foreach (var t in types) AddComponent(t);
        }

        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            bool needsRect = type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI" || type == typeof(Canvas);
            if (needsRect && !(transform is RectTransform)) UseRectTransform(new RectTransform());
            if (type == typeof(RectTransform)) return transform;
            // No Awake or OnEnable is sent on adding, unlike Unity; the first message a script
            // gets here is Start, at the beginning of a later frame.
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            return c;
        }

        internal void UseRectTransform(RectTransform rt)
        {
            var old = transform;
            components[components.IndexOf(old)] = rt;
            rt.gameObject = this;
            rt.parent = old.parent;
            if (old.parent != null) old.parent.children[old.parent.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child.parent = rt;
            rt.position = old.position;
            transform = rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; Unity also sends OnEnable or OnDisable to the object's scripts.
        /// </summary>
        public void SetActive(bool value) => active = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            if (!c.Step()) coroutines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        Coroutine waitingFor;
        internal bool done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        // Runs until the next yield; true once the routine has ended.
        internal bool Step()
        {
            while (!done)
            {
                if (Time.time < resumeAt || (waitingFor != null && !waitingFor.done)) return false;
                waitingFor = null;
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds wait: resumeAt = Time.time + wait.seconds; return false;
                    case Coroutine other: waitingFor = other; return false;
                    default: return false;
                }
            }
            return true;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // The frame loop: what Unity's player does between the scripts.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public const float FrameTime = 1f / 30f;

        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed && !o.isPrefab);

        // A new, empty scene; the phone's folders under phoneDir (files/ and Download/).
        public static void Reset(string phoneDir)
        {
            foreach (var o in objects)
            {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            destroyQueue.Clear();
            pressed.Clear();
            Time.time = 0f;
            Application.phoneDir = phoneDir;
            Directory.CreateDirectory(Path.Combine(phoneDir, "files"));
            Directory.CreateDirectory(Path.Combine(phoneDir, "Download"));
            Input.location = new LocationService();
        }

        public static void MarkPrefab(GameObject go)
        {
            go.isPrefab = true;
            foreach (var child in go.transform.children) MarkPrefab(child.gameObject);
        }

        public static void PressKey(KeyCode key) => pressed.Add(key);

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += FrameTime) Frame();
        }

        public static void Frame()
        {
            // Time moves only here, by a fixed 1/30 s a frame whatever the wall clock, so
            // Run(0.2f) is six frames; in Unity, time and deltaTime follow real elapsed time.
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            keysDown.Clear();
            keysDown.UnionWith(pressed);
            pressed.Clear();
            var behaviours = Running().ToList();
            foreach (var b in behaviours.Where(b => !b.started && Runs(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours.Where(Runs)) Send(b, "Update");
            foreach (var b in behaviours.Where(Runs)) Send(b, "LateUpdate");
            // Coroutines resume after LateUpdate here; in Unity a yield null or WaitForSeconds
            // resumes after Update and before LateUpdate.
            foreach (var b in behaviours.Where(Runs))
                b.coroutines.RemoveAll(c =>
                {
                    try { return c.Step(); }
                    catch (Exception e) { Debug.LogError(e); return true; }
                });
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in queue) Remove(o);
        }

        static IEnumerable<MonoBehaviour> Running() =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>());

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { method?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        static void Remove(Object o)
        {
            if (o.destroyed) return;
            if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Send(c, "OnDestroy");
                return;
            }
            var go = (GameObject)o;
            foreach (var child in go.transform.children.ToList()) Remove(child.gameObject);
            go.transform.SetParent(null);
            go.destroyed = true;
            objects.Remove(go);
            foreach (var comp in go.components) { comp.destroyed = true; Send(comp, "OnDestroy"); }
        }

        // Instantiate: copies the object with its children and components; references that
        // pointed inside the original point inside the copy.
        internal static T Clone<T>(T original, Transform parent, Vector3? position = null) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            // Fields that are neither Objects nor events keep what MemberwiseClone gave them, so a
            // list or array, such as a Dropdown's options, is the same one in original and copy;
            // Unity's Instantiate gives the copy its own serialized lists and arrays.
            foreach (var comp in copy.components)
                for (var t = comp.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(comp);
                        if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(comp, mapped);
                        else if (value is Events.UnityEventBase e) f.SetValue(comp, e.Copy());
                    }
            copy.transform.SetParent(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            var sourceTransform = source.transform;
            var t = (Transform)sourceTransform.CloneShallow();
            t.children = new List<Transform>();
            t.parent = null;
            copy.components.Clear();
            copy.components.Add(t);
            t.gameObject = copy;
            copy.transform = t;
            map[sourceTransform] = t;
            foreach (var comp in source.components.Where(c => !(c is Transform)))
            {
                var c = (Component)comp.CloneShallow();
                c.gameObject = copy;
                if (c is MonoBehaviour m) { m.started = false; m.coroutines = new List<Coroutine>(); }
                copy.components.Add(c);
                map[comp] = c;
            }
            foreach (var child in sourceTransform.children)
                CopyTree(child.gameObject, map).transform.SetParent(t);
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent { get; internal set; }
        internal List<Transform> children = new List<Transform>();
        public Vector3 position;

        /// <summary>
        /// Only a direct child's name matches here; Unity's Find also takes a path such as a/b.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        /// <summary>
        /// worldPositionStays is ignored and position, the only one kept, is left as it is; when it
        /// is true, Unity adjusts the local position so the world one stays.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition, offsetMin, offsetMax;
        /// <summary>
        /// Built from sizeDelta and pivot only, with anchors ignored: sizeDelta 600 by 300 with
        /// pivot 0.5 gives (-300, -150, 600, 300). In Unity, stretched anchors also add a share of
        /// the parent's size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float xMin, yMin, width, height;
        public Rect(float x, float y, float width, float height) { xMin = x; yMin = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public static class Mathf
    {
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
                    if (Vector3.Distance(v, new Vector3()) <= 1f) return v;
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => PlayerLoop.keysDown.Contains(key);
        public static LocationService location { get; internal set; } = new LocationService();
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude;
    }

    // The phone's position comes from the setting EVVAZO_PHONE_LOCATION="lat,lon"; without it
    // location is off on this phone.
    public class LocationService
    {
        float startedAt = -1f;
        static string Setting => Environment.GetEnvironmentVariable("EVVAZO_PHONE_LOCATION");
        public bool isEnabledByUser => !string.IsNullOrWhiteSpace(Setting);
        public void Start() { if (isEnabledByUser) startedAt = Time.time; }
        public LocationServiceStatus status =>
            startedAt < 0 ? LocationServiceStatus.Stopped : Time.time < startedAt + 1f ? LocationServiceStatus.Initializing : LocationServiceStatus.Running;
        public LocationInfo lastData
        {
            get
            {
                if (status != LocationServiceStatus.Running) return new LocationInfo();
                var parts = Setting.Split(',');
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                return new LocationInfo { latitude = float.Parse(parts[0], inv), longitude = float.Parse(parts[1], inv) };
            }
        }
    }

    public static class Application
    {
        internal static string phoneDir = Path.Combine(Path.GetTempPath(), "evvazo-phone");
        public static string persistentDataPath => Path.Combine(phoneDir, "files");
        /// <summary>
        /// Fixed at true, so a check of isEditor takes the editor branch here; Unity reports true
        /// only inside the Editor.
        /// </summary>
        public static bool isEditor => true;
        public static string identifier => "com.evvazo.config";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = pretty,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        /// <summary>
        /// System.Text.Json with fields included, so public properties and fields of classes
        /// without [Serializable] are written too; Unity's JsonUtility writes only serialized
        /// fields of serializable types.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));
    }

    public class Font : Object { }
    public class Material : Object { }

    public static class Resources
    {
        /// <summary>
        /// Returns a new empty object named by the path; Unity returns the engine's built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold, Italic }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class CanvasRenderer : Component { }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];
        public Material material;
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public bool useWorldSpace = true;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] values) => positions = (Vector3[])values.Clone();
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    // Android's Java bridge: only reached on a phone (Application.isEditor is true here).
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className) { }
        public T GetStatic<T>(string field) => throw new NotSupportedException("Java bridge: only on Android");
        public T Call<T>(string method, params object[] args) => throw new NotSupportedException("Java bridge: only on Android");
        public void Call(string method, params object[] args) => throw new NotSupportedException("Java bridge: only on Android");
        public T CallStatic<T>(string method, params object[] args) => throw new NotSupportedException("Java bridge: only on Android");
        public void CallStatic(string method, params object[] args) => throw new NotSupportedException("Java bridge: only on Android");
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    // Stand-in for Unity's Android permissions: this phone grants location when its setting is there.
    public static class Permission
    {
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";
        /// <summary>
        /// Any permission counts as granted when the location setting is present, and
        /// RequestUserPermission below does nothing; Unity asks Android and shows its request
        /// dialog.
        /// </summary>
        public static bool HasUserAuthorizedPermission(string permission) => Input.location.isEnabledByUser;
        public static void RequestUserPermission(string permission) { }
    }
}
