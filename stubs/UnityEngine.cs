// Stand-in for the Unity engine, not Unity's code: the objects, maths, input and player loop that
// the game's scripts call, written from those calls so that the scripts build and run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Object, this one overloads neither == nor a bool conversion. A reference to a
    /// destroyed object therefore stays non-null here, where Unity compares it equal to null.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Component copy in map.Values.OfType<Component>())
            {
                for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(copy, Remap(field.GetValue(copy), map));
                    }
                }
            }
            return clone;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name) { tag = original.tag };
            clone.SetActive(original.activeSelf);
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            map[original] = clone;
            map[original.transform] = clone.transform;
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                var copy = (Component)component.MemberwiseClone();
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        // A reference into the prefab points at the clone's own; arrays and lists are copied, as Unity's serializer does.
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out Object copy) ? copy : reference;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }

        public static void Destroy(GameObject obj, float t = 0)
        {
            PlayerLoop.destroys.Add((obj, Time.time + t));
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab, destroyed;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            roots.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null ? !prefab : transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // Kept out of the scene: it does not run and Find does not see it; Instantiate clones it.
        public GameObject AsPrefab()
        {
            roots.Remove(this);
            prefab = true;
            return this;
        }

        public static GameObject Find(string name)
        {
            // Unity's GameObject.Find also takes a path separated by '/'. Here the whole string
            // must equal one object's name.
            return Scene().FirstOrDefault(go => go.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Scene().Where(go => go.tag == tag).ToArray();
        }

        internal static List<GameObject> Scene()
        {
            return roots.SelectMany(Tree).Where(go => go.activeInHierarchy).ToList();
        }

        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            return go.transform.children.SelectMany(child => Tree(child.gameObject)).Prepend(go);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name => gameObject.name;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            PlayerLoop.Resume(coroutine);
            return coroutine;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.invokes.Add((this, methodName, Time.time + time, repeatRate));
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 right => new Vector3(MathF.Cos(rotation.angle * Mathf.Deg2Rad), MathF.Sin(rotation.angle * Mathf.Deg2Rad), 0);

        public Vector3 position
        {
            // Unity also turns localPosition by the parent's rotation. Here only the parent's
            // scale and position apply, so a child of a rotated parent sits unrotated.
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                Vector3 scale = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
                Vector3 offset = parent == null ? value : value - parent.position;
                localPosition = new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = Quaternion.Euler(0, 0, value.angle - (parent == null ? 0 : parent.rotation.angle));
        }

        static float Divide(float a, float b)
        {
            return b == 0 ? 0 : a / b;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            // Unity's Transform.Find also follows '/' paths into grandchildren. This stub looks
            // only at direct children by name.
            return children.FirstOrDefault(child => child.name == name);
        }

        /// <summary>
        /// Unlike Unity, the transform is not removed from a previous parent's children. A null
        /// parent throws here, where Unity detaches the object to the scene root.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            GameObject.roots.Remove(gameObject);
            this.parent = parent;
            parent.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public void Normalize()
        {
            float length = magnitude;
            this = length > 0 ? this / length : zero;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (a - b).magnitude;
        }

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        /// <summary>
        /// Unity's Vector3.ToString prints all three components. This stub prints only x and y.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public record struct Vector3Int(int x, int y, int z = 0);

    public struct Quaternion
    {
        // A 2D game turns about z alone: the angle in degrees.
        internal float angle;

        public static Quaternion identity => default;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { angle = z };
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(0, 0, a.angle + b.angle);
    }

    public record struct Color(float r, float g, float b, float a = 1);

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Rad2Deg = 180 / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180;

        public static float Atan2(float y, float x)
        {
            return MathF.Atan2(y, x);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Each frame runs FixedUpdate and the physics step exactly once, with the same 0.02 s as
        /// Update. Unity steps physics on its own fixed clock, zero or more times a frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time => frameCount * deltaTime;
    }

    public enum KeyCode { Space, A, D, W, R, Tab, LeftArrow, RightArrow, UpArrow }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool clicked;

        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && clicked;

        // Set by the start: Down and Up hold for the next frame only.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? held.Add(key) : held.Remove(key))
            {
                (pressed ? down : up).Add(key);
            }
        }

        public static void Click()
        {
            clicked = true;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            clicked = false;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
        }
    }

    public class SerializeField : Attribute { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // No clock runs beside the frames here: real time is game time.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resume;
    }

    // Unity's player: one frame of 0.02 s runs Start, FixedUpdate, the physics step, Update,
    // the animators, the coroutines, the invokes and the destroys, in that order.
    public static class PlayerLoop
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at, float rate)> invokes = new List<(MonoBehaviour, string, float, float)>();
        internal static readonly List<(GameObject target, float at)> destroys = new List<(GameObject, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const float Early = 0.001f;

        public static void Reset()
        {
            GameObject.roots.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Time.frameCount = 0;
            Input.Reset();
            Physics2D.Reset();
            AudioSource.played.Clear();
        }

        public static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds / Time.deltaTime); frame++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            List<GameObject> scene = GameObject.Scene();
            List<MonoBehaviour> behaviours = scene.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    // Only Start, FixedUpdate, Update, the collision and trigger messages and the
                    // invoked methods reach scripts. Awake, OnEnable, LateUpdate and OnDestroy
                    // never do. A Start returning IEnumerator is not run as a coroutine here,
                    // unlike Unity, so its body never executes.
                    Send(behaviour, "Start");
                }
            }
            Each(behaviours, "FixedUpdate");
            Physics2D.Simulate();
            Each(behaviours, "Update");
            foreach (Animator animator in scene.SelectMany(go => go.components).OfType<Animator>().Where(a => a.isActiveAndEnabled))
            {
                animator.Evaluate();
            }
            foreach (Coroutine coroutine in coroutines.Where(c => Time.time >= c.resume - Early).ToList())
            {
                coroutines.Remove(coroutine);
                Resume(coroutine);
            }
            for (int i = 0; i < invokes.Count; i++)
            {
                var (owner, method, at, rate) = invokes[i];
                if (Time.time >= at - Early)
                {
                    invokes[i] = (owner, method, at + rate, rate);
                    Send(owner, method);
                }
            }
            foreach (var destroy in destroys.Where(d => Time.time >= d.at - Early).ToList())
            {
                destroys.Remove(destroy);
                Remove(destroy.target);
            }
            Input.EndFrame();
        }

        static void Each(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        static void Remove(GameObject target)
        {
            if (target.destroyed)
            {
                return;
            }
            foreach (GameObject go in GameObject.Tree(target))
            {
                go.destroyed = true;
            }
            target.transform.parent?.children.Remove(target.transform);
            GameObject.roots.Remove(target);
        }

        // Runs the coroutine to its next yield; one whose object is gone or inactive stops.
        internal static void Resume(Coroutine coroutine)
        {
            if (!coroutine.owner.gameObject.activeInHierarchy)
            {
                return;
            }
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return;
            }
            // Any yielded value other than WaitForSeconds waits exactly one frame, a nested
            // Coroutine included. Unity instead waits for a yielded Coroutine to finish.
            coroutine.resume = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime / 2);
            coroutines.Add(coroutine);
        }

        // A message reaches the script's method of that name, private or not, as Unity's do.
        internal static void Send(MonoBehaviour target, string message, params object[] arguments)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                methods[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                // A handler such as OnTriggerEnter2D declared without its parameter, which Unity
                // accepts, makes Invoke throw a parameter-count exception here. That exception is
                // not a TargetInvocationException, so this catch does not stop it.
                method?.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(type.Name + "." + message + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }
}
