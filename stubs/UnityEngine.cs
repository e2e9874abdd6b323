// Stand-in for the Unity engine (UnityEngine with its AI, Audio, Events, Animations, Rendering and
// SceneManagement parts). Plain C# that keeps the state the mod reads: objects and components, the
// frame loop with the MonoBehaviour messages, transforms, box-collider ray casts, simple rigidbody
// motion and a folder read as the asset bundle. Nothing is drawn and nothing is heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private string nameField = "";
        public virtual string name
        {
            get => nameField;
            set => nameField = value;
        }
        public HideFlags hideFlags;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Clone(source, map);
            foreach (var o in map.Values) Remap(o, map);
            copy.name = source.name + "(Clone)";
            copy.sceneField = SceneManager.active;
            copy.transform.parentField = null;
            copy.transform.SetParent(parent, false);
            return original is GameObject ? copy as T : (T)map[original];
        }

        private static GameObject Clone(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)g.MemberwiseClone();
            map[g] = copy;
            GameObject.all.Add(copy);
            foreach (var c in g.components)
            {
                // Every field is copied here, private and non-serialized ones included. Unity's
                // Instantiate copies only serialized fields, so the rest of the copy starts from
                // its initial values.
                var componentCopy = (Component)c.MemberwiseClone();
                componentCopy.Cloned();
                map[c] = componentCopy;
            }
            foreach (var child in g.transform.children) Clone(child.gameObject, map);
            return copy;
        }

        // Every field, through the base classes: references into the copied hierarchy point at
        // the copies, lists of objects are new lists, and each UnityEvent is a fresh one.
        private static void Remap(object o, Dictionary<Object, Object> map)
        {
            for (var t = o.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(o);
                    if (v is Object u && map.TryGetValue(u, out var r)) f.SetValue(o, r);
                    else if (v is UnityEventBase) f.SetValue(o, Activator.CreateInstance(v.GetType()));
                    else if (v is IList && typeof(Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments().FirstOrDefault()))
                    {
                        var copy = v is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(v.GetType(), v);
                        for (int i = 0; i < copy.Count; i++)
                            if (copy[i] is Object e && map.TryGetValue(e, out var mapped)) copy[i] = mapped;
                        f.SetValue(o, copy);
                    }
                }
            }
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) StandIn.pending.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (var c in g.components.ToArray()) c.Gone();
                g.transform.parentField?.children.Remove(g.transform);
                GameObject.all.Remove(g);
            }
            else if (obj is Component c)
            {
                c.Gone();
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// A child object passed here moves its whole root out of the level scene. Unity acts only
        /// on root objects, or components on them, and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) =>
            ((target as GameObject) ?? (target as Component).gameObject).transform.root.gameObject.sceneField = new Scene("DontDestroyOnLoad");
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal List<Component> components = new();
        internal Scene sceneField = SceneManager.active;
        public Transform transform;
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parentField == null || transform.parentField.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.sceneField;

        public void SetActive(bool value)
        {
            activeSelf = value;
            StandIn.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject g, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.components.OfType<T>());
            foreach (var child in g.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        /// <summary>
        /// Parents are searched whether active or not. Unity's GetComponentInParent, by default,
        /// skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentField)
                if (t.gameObject.GetComponent<T>() is { } c) return c;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        /// <summary>A component's name is its object's.</summary>
        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        internal virtual void Cloned() { }
        internal virtual void Gone() => destroyed = true;
    }

    public class Behaviour : Component
    {
        private bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { enabledField = value; (this as MonoBehaviour)?.Refresh(); }
        }
        public bool isActiveAndEnabled => this && enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool awoken, onEnabled;
        internal bool started;

        // Awake once the object is first active in the hierarchy, then OnEnable / OnDisable as
        // that and `enabled` change.
        internal void Refresh()
        {
            if (destroyed) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                StandIn.Send(this, "Awake");
            }
            bool want = active && enabled && !destroyed;
            if (want == onEnabled) return;
            onEnabled = want;
            StandIn.Send(this, want ? "OnEnable" : "OnDisable");
        }

        internal override void Cloned() => awoken = onEnabled = started = false;

        internal override void Gone()
        {
            if (onEnabled) { onEnabled = false; StandIn.Send(this, "OnDisable"); }
            if (awoken) StandIn.Send(this, "OnDestroy");
            base.Gone();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    /// <summary>The stand-in's own entry for the host: runs the engine one frame at a time.</summary>
    public static class StandIn
    {
        internal static readonly List<(Object obj, float time)> pending = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        private static readonly Dictionary<Type, int> orders = new();

        public static void RunFrame(float dt)
        {
            Time.deltaTime = Time.fixedDeltaTime = dt;
            Time.time += dt;
            var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
            var scripts = live.OfType<MonoBehaviour>().OrderBy(b => Order(b.GetType())).ToList();
            foreach (var b in scripts.Where(b => !b.started && b.isActiveAndEnabled))
            {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once per frame, with fixedDeltaTime set to the frame's dt.
            // Unity runs it zero or more times per frame at its own fixed step.
            Each(scripts, "FixedUpdate");
            foreach (var rb in live.OfType<Rigidbody>().Where(r => r && !r.isKinematic)) rb.position += rb.linearVelocity * dt;
            Each(scripts, "Update");
            Each(scripts, "LateUpdate");
            // OnGUI is sent once per frame, always with a Repaint event. Unity also sends Layout
            // and input events, so it calls OnGUI several times a frame.
            Event.current = new Event { type = EventType.Repaint };
            Each(scripts, "OnGUI");
            foreach (var p in pending.Where(p => p.time <= Time.time).ToList())
            {
                pending.Remove(p);
                Object.DestroyImmediate(p.obj);
            }
        }

        private static int Order(Type type)
        {
            if (!orders.TryGetValue(type, out var order))
                orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        private static void Each(List<MonoBehaviour> scripts, string message)
        {
            foreach (var b in scripts)
                if (b.isActiveAndEnabled) Send(b, message);
        }

        internal static void Refresh(GameObject g)
        {
            foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (var child in g.transform.children.ToArray()) Refresh(child.gameObject);
        }

        // Messages are found by name, private ones and those of base classes too. An exception
        // is printed and the frame goes on, as the engine does.
        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Error  : Unity] " + e.InnerException); }
        }
    }

    public class Transform : Component
    {
        internal Transform parentField;
        internal List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentField;
            set => SetParent(value);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var (pos, rot, sc) = (position, rotation, gameObject.scene);
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            gameObject.sceneField = sc;
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
            StandIn.Refresh(gameObject);
        }

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.position + parentField.rotation * localPosition;
            set => localPosition = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * (value - parentField.position);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parentField)
                if (t == other) return true;
            return false;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 down => new(0f, -1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public static Vector3 right => new(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => n.sqrMagnitude < 1e-12f ? v : v - n * (Dot(v, n) / n.sqrMagnitude);

        public static float Angle(Vector3 a, Vector3 b) =>
            (float)Math.Acos(Mathf.Clamp(Dot(a.normalized, b.normalized), -1f, 1f)) * Mathf.Rad2Deg;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
        {
            var d = target - current;
            return d.magnitude <= maxDelta ? target : current + d / d.magnitude * maxDelta;
        }

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float Angle(Quaternion a, Quaternion b) => (float)Math.Acos(Math.Min(Math.Abs(Dot(a, b)), 1f)) * 2f * Mathf.Rad2Deg;

        public static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            var h = degrees * Mathf.Deg2Rad * 0.5f;
            var a = axis.normalized * (float)Math.Sin(h);
            return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(h));
        }

        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            var r = Vector3.Cross(up, f);
            if (r.sqrMagnitude < 1e-10f) r = Vector3.right;
            r = r.normalized;
            var u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f, turned into a quaternion.
            float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22, s;
            if (trace > 0f)
            {
                s = Mathf.Sqrt(trace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));

        private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (dot < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float wa = 1f - t, wb = t;
            if (dot < 0.9995f)
            {
                var theta = Math.Acos(dot);
                var sin = Math.Sin(theta);
                wa = (float)(Math.Sin((1f - t) * theta) / sin);
                wb = (float)(Math.Sin(t * theta) / sin);
            }
            var q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            var n = Mathf.Sqrt(Dot(q, q));
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            var angle = Angle(from, to);
            return angle == 0f ? to : SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public const float Infinity = float.PositiveInfinity;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
        public static Color black => new(0f, 0f, 0f);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
        private static int Byte(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
    }

    /// <summary>Seeded, so a run repeats.</summary>
    public static class Random
    {
        /// <summary>
        /// The fixed seed gives the same sequence on every run. Unity seeds its generator
        /// differently at each startup.
        /// </summary>
        private static readonly System.Random rng = new(7);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table of three, at indices 0 to 2. Unity reads layer
        /// names from the project's settings.
        /// </summary>
        private static readonly string[] names = { "Default", "Player", "Enemy" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new() { value = v };
        public static int GetMask(params string[] layers) => layers.Select(n => Array.IndexOf(names, n)).Where(i => i >= 0).Sum(i => 1 << i);
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Transform transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    /// <summary>Axis-aligned: the box's size is never turned with its transform.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>
        /// The default mask of -1 covers every layer. Unity's default mask leaves out the Ignore
        /// Raycast layer. The trigger argument is never read.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = default)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var box in GameObject.all.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components.OfType<BoxCollider>()))
            {
                if (!box.enabled) continue;
                var c = box.transform.position + box.transform.rotation * box.center;
                float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z }, lo = { c.x - box.size.x / 2, c.y - box.size.y / 2, c.z - box.size.z / 2 }, hi = { c.x + box.size.x / 2, c.y + box.size.y / 2, c.z + box.size.z / 2 };
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i]) tmax = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                    tmin = Math.Max(tmin, Math.Min(t1, t2));
                    tmax = Math.Min(tmax, Math.Max(t1, t2));
                }
                // A ray that starts inside a box does not hit it.
                if (tmax >= tmin && tmin >= 0f && tmin <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * tmin, distance = tmin, transform = box.transform });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = default)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = default) =>
            RaycastAll(origin, direction, maxDistance, layerMask).Length > 0;
    }

    /// <summary>No gravity and no collisions: the frame moves it by its linearVelocity.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MoveRotation(Quaternion rot) => rotation = rot;
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>State only: what it plays and until when.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float spatialBlend;
        /// <summary>
        /// Never read here, so nothing plays until Play is called. Unity starts the clip by itself
        /// when a source with playOnAwake is enabled.
        /// </summary>
        public bool playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        private float until = float.NegativeInfinity;

        public bool isPlaying => Time.time < until;

        public void Play()
        {
            if (clip) until = loop ? float.PositiveInfinity : Time.time + clip.length;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot) until = Math.Max(until, Time.time + oneShot.length);
        }
    }

    public class Shader : Object
    {
        internal static readonly Shader Standard = new("Standard", ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture),
            ("_Glossiness", ShaderPropertyType.Range), ("_Metallic", ShaderPropertyType.Range));
        private readonly (string name, ShaderPropertyType type)[] properties;

        internal Shader(string name, params (string, ShaderPropertyType)[] properties)
        {
            this.name = name;
            this.properties = properties;
        }

        public int GetPropertyCount() => properties.Length;
        public string GetPropertyName(int index) => properties[index].name;
        public ShaderPropertyType GetPropertyType(int index) => properties[index].type;
        internal bool Has(string property) => properties.Any(p => p.name == property);
        internal string[] Textures => properties.Where(p => p.type == ShaderPropertyType.Texture).Select(p => p.name).ToArray();
    }

    public class Material : Object
    {
        public Shader shader;
        private readonly Dictionary<string, object> values;

        public Material(Shader shader)
        {
            this.shader = shader;
            values = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public bool HasProperty(string property) => shader.Has(property);
        public string[] GetTexturePropertyNames() => shader.Textures;
        public float GetFloat(string property) => values.TryGetValue(property, out var v) ? (float)v : 0f;
        public void SetFloat(string property, float value) => values[property] = value;
        public Color GetColor(string property) => values.TryGetValue(property, out var v) ? (Color)v : Color.white;
        public void SetColor(string property, Color value) => values[property] = value;
        public Texture GetTexture(string property) => values.TryGetValue(property, out var v) ? (Texture)v : null;
        public void SetTexture(string property, Texture value) => values[property] = value;
        public void SetTextureScale(string property, Vector2 scale) => values[property + "_Scale"] = scale;
        public void SetTextureOffset(string property, Vector2 offset) => values[property + "_Offset"] = offset;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        private static Texture2D flatNormal;
        private Color[] pixels;

        public Texture2D(int width, int height) => pixels = new Color[width * height];
        /// <summary>
        /// The format, mip chain and linear arguments are ignored. Only the pixel count is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }

        public static Texture2D normalTexture => flatNormal ??= new Texture2D(1, 1) { name = "UnityNormalMap" };
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        private Material[] shared = new Material[0];
        private bool instanced;

        public Material sharedMaterial
        {
            get => shared.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        /// <summary>A copy of the array: an edit counts only once it is assigned back.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = (Material[])value.Clone(); instanced = false; }
        }

        /// <summary>The renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced) shared = shared.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
                instanced = true;
                return (Material[])shared.Clone();
            }
        }

        internal override void Cloned() => instanced = false;
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class MeshFilter : Component { }
    public class Camera : Behaviour { }
    public class Animator : Behaviour { }

    public class ParticleSystem : Component
    {
        private float until = float.NegativeInfinity;
        public bool isPlaying => Time.time < until;
        /// <summary>
        /// Play always runs for one second, whatever the system is set to. Unity's play time
        /// follows the system's own duration and looping settings.
        /// </summary>
        public void Play() => until = Time.time + 1f;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Color fogColor = new(0.5f, 0.5f, 0.5f);
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is always 1920 by 1080. Unity reports the real size of the game window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum EventType { Repaint = 7 }

    public class Event
    {
        public static Event current;
        public EventType type;
    }

    /// <summary>A registry by path, filled by the game's and REPOLib's stand-ins.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new();
        public static T Load<T>(string path) where T : Object => registry.TryGetValue(path, out var o) ? o as T : null;
    }

    /// <summary>
    /// The bundle is a folder: each NAME.wav is an audio clip, each NAME.prefab a model, one line a
    /// part with a skinned mesh renderer and a Standard material: `Part _Key=value _Color=r,g,b,a`.
    /// </summary>
    public class AssetBundle : Object
    {
        private static GameObject assets;
        private string folder;

        public static AssetBundle LoadFromFile(string path) =>
            Directory.Exists(path) ? new AssetBundle { folder = path, name = Path.GetFileName(path) } : null;

        /// <summary>
        /// Only AudioClip requests find anything; any other type gives an empty array. Unity's
        /// LoadAllAssets returns every asset of the requested type in the bundle.
        /// </summary>
        public T[] LoadAllAssets<T>() where T : Object =>
            typeof(T) != typeof(AudioClip) ? new T[0] : Directory.GetFiles(folder, "*.wav").OrderBy(f => f).Select(f => (T)(Object)Clip(f)).ToArray();

        private static AudioClip Clip(string file)
        {
            // The clip's length is its data size over the byte rate in the header.
            var bytes = File.ReadAllBytes(file);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(file), length = (bytes.Length - 44) / (float)BitConverter.ToInt32(bytes, 28) };
        }

        public T LoadAsset<T>(string assetName) where T : Object
        {
            var file = Path.Combine(folder, assetName + ".prefab");
            if (typeof(T) != typeof(GameObject) || !File.Exists(file)) return null;
            if (!assets) { assets = new GameObject("Bundle Assets"); assets.SetActive(false); }
            // Each call builds a new hierarchy, placed under an inactive holder object in the
            // level. Unity returns the same prefab asset on every call, and that asset is not part
            // of any scene.
            var root = new GameObject(assetName);
            root.transform.SetParent(assets.transform, false);
            foreach (var line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var part = new GameObject(words[0]);
                part.transform.SetParent(root.transform, false);
                var material = new Material(Shader.Standard) { name = words[0] };
                foreach (var kv in words.Skip(1).Select(w => w.Split('=')))
                {
                    var numbers = kv[1].Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    if (numbers.Length == 4) material.SetColor(kv[0], new Color(numbers[0], numbers[1], numbers[2], numbers[3]));
                    else material.SetFloat(kv[0], numbers[0]);
                }
                part.AddComponent<SkinnedMeshRenderer>().sharedMaterial = material;
            }
            return root as T;
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// Only these settings are kept; nothing here moves the agent's transform. Unity's agent moves
    /// its object along paths on the navigation mesh.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float radius = 0.5f;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The whole level is walkable: the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.Animations
{
    public class ParentConstraint : Behaviour { }
    public class PositionConstraint : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) => this.name = name;
        public bool IsValid() => name != null;
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly Scene active = new("Level");
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.sceneField = scene;
    }
}
