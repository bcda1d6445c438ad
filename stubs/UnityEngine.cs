// Stand-in for the Unity engine, which cannot run here: only what the project's scripts call and what a
// host needs to build a scene. Engine.Frame is the host's part, Unity's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    //=====================================================
    public struct Vector3
    {
        public static readonly Vector3 zero = new Vector3(0, 0, 0);
        public static readonly Vector3 one = new Vector3(1, 1, 1);
        public static readonly Vector3 forward = new Vector3(0, 0, 1);

        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
        public Vector3 normalized { get { return magnitude > 1e-5f ? this / magnitude : zero; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Math.Clamp(t, 0, 1); }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }
    //=====================================================
    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
        // As in Unity: about z, then x, then y (degrees)
        public static Quaternion Euler(float x, float y, float z)
        {
            return Axis(new Vector3(0, 1, 0), y) * Axis(new Vector3(1, 0, 0), x) * Axis(Vector3.forward, z);
        }
        private static Quaternion Axis(Vector3 axis, float degrees)
        {
            Vector3 v = axis * (float)Math.Sin(degrees * Math.PI / 360);
            return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(degrees * Math.PI / 360));
        }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
        }
    }
    //=====================================================
    public static class Mathf
    {
        public static float PingPong(float t, float length)
        {
            // For a negative t the C# remainder stays negative, so PingPong(-1, 2) gives -1 here.
            // Unity first wraps t into 0 to 2*length and returns 1.
            return length - Math.Abs(t % (length * 2) - length);
        }
    }
    //=====================================================
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
    //=====================================================
    public static class Debug
    {
        // Drawn only in the editor's scene view
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }
    //=====================================================
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
    //=====================================================
    public struct LayerMask
    {
        private static readonly List<string> s_names = new List<string> { "Default" };

        public int value;

        // The project's settings name the layers; here a name takes the next free layer when first asked for
        public static int NameToLayer(string layerName) { return Engine.Index(s_names, layerName); }
    }
    //=====================================================
    public static class Shader
    {
        private static readonly List<string> s_properties = new List<string>();

        public static int PropertyToID(string name) { return Engine.Index(s_properties, name); }
    }
    //=====================================================
    public class Object
    {
        internal bool m_destroyed;

        // As in Unity, a destroyed object equals null and tests false
        private static bool IsNull(Object o) { return o is null || o.m_destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        // Clones the whole object tree; the clone's references to objects inside the tree point at their clones
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace = false) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, clones);
            foreach (Object clone in clones.Values)
            {
                if (clone is Component && !(clone is Transform))
                    Repoint(clone, clones);
            }
            if (instantiateInWorldSpace)
            {
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
                copy.transform.localScale = source.transform.lossyScale;
            }
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return (T)clones[original];
        }
        public static void Destroy(GameObject obj, float t = 0)
        {
            Engine.s_destroys.Add(new KeyValuePair<GameObject, float>(obj, Time.time + t));
        }
        // Built inactive, so that nothing wakes before the references are repointed
        private static GameObject Copy(GameObject source, Dictionary<Object, Object> clones)
        {
            GameObject copy = new GameObject { layer = source.layer, m_active = false };
            clones[source] = copy;
            clones[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform)
                    continue;
                // MemberwiseClone copies every field, unserialized private ones too. A List field
                // stays shared with the original, since Repoint copies only arrays. Unity builds
                // the clone by serialization, which gives unserialized fields their defaults and
                // gives each clone its own copy of a serialized list.
                Component clone = (Component)c.MemberwiseClone();
                clone.Attach(copy);
                clones[c] = clone;
            }
            foreach (Transform child in source.transform.m_children)
                Copy(child.gameObject, clones).transform.SetParent(copy.transform, false);
            copy.m_active = source.m_active;
            return copy;
        }
        private static void Repoint(Object clone, Dictionary<Object, Object> clones)
        {
            Func<object, object> find = value => value is Object o && clones.ContainsKey(o) ? clones[o] : value;
            for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(clone);
                    if (value is Array array)
                    {
                        array = (Array)array.Clone();
                        for (int i = 0; i < array.Length; i++)
                            array.SetValue(find(array.GetValue(i)), i);
                        value = array;
                    }
                    field.SetValue(clone, find(value));
                }
            }
        }
    }
    //=====================================================
    public class Sprite : Object
    {
    }
    //=====================================================
    public class Material : Object
    {
        // Read by the renderer only, and there is none here
        public void SetFloat(int nameID, float value)
        {
        }
    }
    //=====================================================
    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;

        public int layer;

        public GameObject()
        {
            transform = AddComponent<Transform>();
            Engine.s_objects.Add(this);
        }
        public Transform transform { get; private set; }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return m_active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity. Activating an object only lets Wake
        /// run Awake on behaviours that have never woken.
        /// </summary>
        public void SetActive(bool value)
        {
            m_active = value;
            Engine.Wake();
        }
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.Attach(this);
            Engine.Wake();
            return component;
        }
        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in m_components)
            {
                if (c is T found)
                    return found;
            }
            return null;
        }
    }
    //=====================================================
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
        // Of this object and all below it that are active
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }
        private static void Collect<T>(Transform node, List<T> found) where T : Component
        {
            if (!node.gameObject.activeInHierarchy)
                return;
            foreach (Component c in node.gameObject.m_components)
            {
                if (c is T t)
                    found.Add(t);
            }
            foreach (Transform child in node.m_children)
                Collect(child, found);
        }
        internal virtual void Attach(GameObject go)
        {
            m_gameObject = go;
            go.m_components.Add(this);
        }
    }
    //=====================================================
    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Setting the parent keeps the world position, as in Unity
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Vector3 position { get { return m_parent is null ? localPosition : m_parent.TransformPoint(localPosition); } }
        public Quaternion rotation { get { return m_parent is null ? localRotation : m_parent.rotation * localRotation; } }
        public Vector3 lossyScale { get { return m_parent is null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return m_parent is null ? p : m_parent.TransformPoint(p);
        }
        private Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(localRotation) * ((m_parent is null ? point : m_parent.InverseTransformPoint(point)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (m_parent is not null)
                m_parent.m_children.Remove(this);
            m_parent = parent;
            if (parent is not null)
                parent.m_children.Add(this);
            if (worldPositionStays)
            {
                Vector3 s = parent is null ? Vector3.one : parent.lossyScale;
                localPosition = parent is null ? worldPosition : parent.InverseTransformPoint(worldPosition);
                localRotation = parent is null ? worldRotation : Quaternion.Inverse(parent.rotation) * worldRotation;
                localScale = new Vector3(worldScale.x / s.x, worldScale.y / s.y, worldScale.z / s.z);
            }
            Engine.Wake();
        }
    }
    //=====================================================
    public class MonoBehaviour : Component
    {
        internal bool m_awoken, m_started;
        private List<KeyValuePair<IEnumerator, int>> m_routines;

        internal override void Attach(GameObject go)
        {
            base.Attach(go);
            m_awoken = m_started = false;
            m_routines = new List<KeyValuePair<IEnumerator, int>>();
        }
        // Runs to the first yield now; each `yield return null` goes on in the next frame
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                m_routines.Add(new KeyValuePair<IEnumerator, int>(routine, Engine.s_frame));
        }
        public void StopAllCoroutines() { m_routines.Clear(); }
        internal void StepCoroutines()
        {
            foreach (KeyValuePair<IEnumerator, int> routine in m_routines.ToArray())
            {
                // The yielded value is never read, so any yielded object, including a wait object,
                // resumes in the next frame just as null does. Unity honours such waits.
                if (routine.Value < Engine.s_frame && m_routines.Contains(routine) && !routine.Key.MoveNext())
                    m_routines.Remove(routine);
            }
        }
        internal void Call(string message)
        {
            // There is no enabled flag, so every behaviour on an active object gets Start and
            // Update. Unity skips those for a disabled behaviour.
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(this, null);
        }
    }
    //=====================================================
    public class Rigidbody : Component
    {
    }
    //=====================================================
    public class Collider : Component
    {
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform node = transform; node is not null; node = node.parent)
                {
                    if (node.GetComponent<Rigidbody>() is Rigidbody body)
                        return body;
                }
                return null;
            }
        }
    }
    //=====================================================
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }
    //=====================================================
    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }
    //=====================================================
    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }
    //=====================================================
    public static class Physics
    {
        // The nearest sphere on the layers of the mask that the ray enters within maxDistance
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            foreach (SphereCollider sphere in Colliders(layerMask))
            {
                Vector3 toCenter = sphere.transform.position - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                // The radius is used as set, without the transform's scale. Unity scales a sphere
                // collider's radius by the largest absolute axis of its lossyScale; OverlapSphere
                // below ignores scale the same way.
                float inside = sphere.radius * sphere.radius - Vector3.Dot(toCenter, toCenter) + along * along;
                float distance = along - (float)Math.Sqrt(inside);
                if (inside >= 0 && distance >= 0 && distance <= maxDistance && (hitInfo.collider is null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { distance = distance, collider = sphere };
            }
            return hitInfo.collider is not null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders(~0).FindAll(sphere => (sphere.transform.position - position).magnitude <= radius + sphere.radius).ToArray();
        }
        private static List<SphereCollider> Colliders(int layerMask)
        {
            List<SphereCollider> found = new List<SphereCollider>();
            foreach (GameObject go in Engine.s_objects)
            {
                // Only the first SphereCollider of each object is found, while Unity tests every
                // collider on it.
                if (go.activeInHierarchy && (layerMask & 1 << go.layer) != 0 && go.GetComponent<SphereCollider>() is SphereCollider sphere)
                    found.Add(sphere);
            }
            return found;
        }
    }
    //=====================================================
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }
    //=====================================================
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
        }
        public struct MainModule
        {
            internal ParticleSystem m_system;

            public MinMaxCurve startSpeed { get { return m_system.m_startSpeed; } set { m_system.m_startSpeed = value.constant; } }
            public float startLifetimeMultiplier { get { return m_system.m_startLifetimeMultiplier; } set { m_system.m_startLifetimeMultiplier = value; } }
            public float duration { get { return m_system.m_duration; } set { m_system.m_duration = value; } }
        }
        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem m_system;

            public MinMaxCurve x { get { return m_system.m_velocity.x; } set { m_system.m_velocity.x = value.constant; } }
            public MinMaxCurve y { get { return m_system.m_velocity.y; } set { m_system.m_velocity.y = value.constant; } }
            public MinMaxCurve z { get { return m_system.m_velocity.z; } set { m_system.m_velocity.z = value.constant; } }
        }

        private float m_startSpeed = 5, m_startLifetimeMultiplier = 1, m_duration = 5;
        private Vector3 m_velocity;
        private bool m_stopped;

        public float emissionRate = 10;
        public bool enableEmission = true;

        public MainModule main { get { return new MainModule { m_system = this }; } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule { m_system = this }; } }
        /// <summary>
        /// Duration and time are never consulted, so a system emits until Stop and cannot be played
        /// again. In Unity, a non-looping system stops emitting once its duration ends.
        /// </summary>
        public bool isEmitting { get { return !m_stopped && enableEmission && emissionRate > 0; } }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored. With no particles to clear, StopEmitting and
            // StopEmittingAndClear act alike.
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                system.m_stopped = true;
        }
    }
    //=====================================================
    public class LineRenderer : Component
    {
        /// <summary>
        /// Exactly two points, with no positionCount to change them, so an index above 1 throws
        /// IndexOutOfRangeException. Unity sizes the points through positionCount.
        /// </summary>
        private Vector3[] m_positions = new Vector3[2];
        private Material m_material;

        public float widthMultiplier = 1;

        public Material material { get { return m_material ?? (m_material = new Material()); } }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
    }
    //=====================================================
    public class AudioSource : Component
    {
        public bool loop;

        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, with or without a clip and whatever loop is. In Unity
        /// it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
    //=====================================================
    // The host's part: Awake on creation, Start before the first Update, Update on active objects,
    // coroutines stepped, due Destroys carried out with OnDestroy, time advanced
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<GameObject, float>> s_destroys = new List<KeyValuePair<GameObject, float>>();
        internal static int s_frame;

        public static void Reset()
        {
            s_objects.Clear();
            s_destroys.Clear();
            s_frame = 0;
            Time.time = 0;
        }
        public static void Frame(float deltaTime)
        {
            s_frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Wake();
            foreach (MonoBehaviour b in Live())
            {
                if (!b.m_started)
                {
                    b.m_started = true;
                    b.Call("Start");
                }
            }
            foreach (MonoBehaviour b in Live())
            {
                if (b.m_started)
                    b.Call("Update");
            }
            foreach (MonoBehaviour b in Live())
                b.StepCoroutines();
            foreach (KeyValuePair<GameObject, float> due in s_destroys.ToArray())
            {
                if (due.Value <= Time.time)
                {
                    s_destroys.Remove(due);
                    Remove(due.Key);
                }
            }
        }
        internal static void Wake()
        {
            foreach (MonoBehaviour b in Live())
            {
                if (!b.m_awoken)
                {
                    b.m_awoken = true;
                    b.Call("Awake");
                }
            }
        }
        internal static int Index(List<string> names, string name)
        {
            if (!names.Contains(name))
                names.Add(name);
            return names.IndexOf(name);
        }
        private static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.activeInHierarchy)
                    live.AddRange(go.m_components.FindAll(c => c is MonoBehaviour).ConvertAll(c => (MonoBehaviour)c));
            }
            return live;
        }
        private static void Remove(GameObject go)
        {
            if (go.m_destroyed)
                return;
            foreach (Transform child in go.transform.m_children.ToArray())
                Remove(child.gameObject);
            go.m_destroyed = true;
            foreach (Component c in go.m_components)
            {
                c.m_destroyed = true;
                if (c is MonoBehaviour b && b.m_awoken)
                    b.Call("OnDestroy");
            }
            go.transform.SetParent(null, false);
            s_objects.Remove(go);
        }
    }
}
