// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): objects, scenes and their frames, time and input.
// Not the engine: only what the game scripts, the example and the tests call, done plainly. The host (the example)
// makes one Scene a client, sets its input and runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        // Copies the whole tree into the active scene; references inside the copy point at the copy.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original as GameObject, parent, map);
            foreach (var component in map.Values.OfType<Component>())
                for (var type = component.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out var mapped))
                            field.SetValue(component, mapped);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy as T;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer, tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components)
            {
                var clone = (Component)component.MemberwiseClone();
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform.children.ToList())
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        // Takes effect at the end of the frame, or of the first frame after the seconds.
        public static void Destroy(Object obj, float t = 0f)
        {
            var target = (GameObject)obj;
            target.destroyAt = Math.Min(target.destroyAt, Time.time + t);
        }
    }

    public class GameObject : Object
    {
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal readonly Scene scene;
        internal float destroyAt = float.PositiveInfinity;

        // Made while a scene is active, it belongs to that scene; else it is an asset (a prefab).
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            scene = Scene.active;
            scene?.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable message is sent here.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Unlike Unity, which calls Awake and OnEnable at once, this stub only attaches the
        /// component.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // By name, or by a path "A/B/C" read from the object up through its parents.
        public static GameObject Find(string path)
        {
            var names = path.Split('/');
            return Scene.active.objects.FirstOrDefault(o => o.activeInHierarchy && Matches(o.transform, names, names.Length - 1));
        }

        static bool Matches(Transform t, string[] names, int i) =>
            t != null && t.gameObject.name == names[i] && (i == 0 || Matches(t.parent, names, i - 1));

        internal void Kill()
        {
            foreach (Transform child in transform.children.ToList())
                child.gameObject.Kill();
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            scene.objects.Remove(this);
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            // Unlike Unity, which keeps the world pose when the parent changes, this stub keeps
            // the local values, so the world pose moves with the new parent.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 position
        {
            // Unlike Unity, the parents' scale is ignored here.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            rotation = Quaternion.Euler(-MathF.Asin(d.y / d.magnitude) * Mathf.Rad2Deg, MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
        }

        // Inactive children too.
        public Transform Find(string path)
        {
            var parts = path.Split('/', 2);
            var child = children.Find(c => c.gameObject.name == parts[0]);
            return child == null || parts.Length == 1 ? child : child.Find(parts[1]);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            gameObject.scene.routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines() => gameObject.scene.routines.RemoveAll(c => c.owner == this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal bool done;

        internal void Step()
        {
            done = !routine.MoveNext();
            // Any yield other than WaitForSeconds, a nested coroutine included, resumes on the
            // next frame here, while Unity waits for a nested coroutine to finish.
            resumeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // One client's scene: its objects, its own assets by name, its input.
    public class Scene
    {
        public static Scene active;
        public readonly List<GameObject> objects = new List<GameObject>();
        public readonly Dictionary<string, GameObject> resources = new Dictionary<string, GameObject>();
        public HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public Vector2 mouse;
        public float scroll;
        internal HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public void Run(Action action)
        {
            var last = active;
            active = this;
            try { action(); }
            finally { active = last; }
        }

        // One frame in Unity's order: Start, FixedUpdate, the rigidbody step, Update, coroutines, due destroys.
        public void Frame() => Run(() =>
        {
            var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(Live).ToList();
            foreach (var b in behaviours.Where(b => !b.started && Live(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            Each(behaviours, "FixedUpdate");
            foreach (var body in objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody>()).Where(r => r).ToList())
                body.Step();
            Each(behaviours, "Update");
            foreach (var c in routines.Where(c => Time.time >= c.resumeAt).ToList())
                if (Live(c.owner))
                    c.Step();
            routines.RemoveAll(c => c.done || !c.owner);
            foreach (var o in objects.Where(o => o.destroyAt <= Time.time).ToList())
                o.Kill();
            lastKeys = new HashSet<KeyCode>(keys);
        });

        static bool Live(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        static void Each(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var b in behaviours.Where(b => b.started && Live(b)))
                Send(b, message);
        }

        static void Send(MonoBehaviour b, string message) =>
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public static class Time
    {
        /// <summary>
        /// A fixed step here, while in Unity deltaTime is the real time of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, W, A, S, D, LeftShift, Space, C, X, R, U, Alpha1, Alpha2, Mouse0, Mouse1 }

    // Reads the active scene's input, set by the host each frame.
    public static class Input
    {
        static Scene scene => Scene.active;
        public static bool GetKey(KeyCode key) => scene.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => GetKey(key) && !scene.lastKeys.Contains(key);
        public static Vector2 mouseScrollDelta => new Vector2(0, scene.scroll);
        /// <summary>
        /// Unlike Unity, which smooths keyboard axes, GetAxis here equals GetAxisRaw.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            "Mouse X" => scene.mouse.x,
            "Mouse Y" => scene.mouse.y,
            _ => throw new ArgumentException("no axis " + axisName),
        };
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
        /// <summary>
        /// Unity's float Range can return the maximum, but NextDouble never reaches 1, so here it
        /// never does.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main => Scene.active.objects
            .Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
