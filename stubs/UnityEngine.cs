// A plain stand-in for the Unity engine API, not the engine: only the members that src/ and
// example/ use. Engine is the host's side: the scene's objects and the frame loop. No renderer;
// the physics is gravity and landing on top of solid colliders without a body; rotation turns no
// children.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute
{
}

public enum KeyCode
{
    A, D, E, Q, Space, LeftShift, LeftControl, Mouse0
}

public enum ForceMode2D
{
    Impulse
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public Vector3 normalized => x == 0 && y == 0 && z == 0 ? this : this * (1 / MathF.Sqrt(x * x + y * y + z * z));
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

// Holds Euler angles only, enough for the turns about one axis that the scripts make.
public struct Quaternion
{
    public Vector3 eulerAngles;

    /// <summary>
    /// Unity reports eulerAngles in the range 0 to 360, but here % keeps the sign, so Euler(0, -90,
    /// 0) stays -90.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x % 360, y % 360, z % 360) };
    internal static Quaternion Euler(Vector3 angles) => Euler(angles.x, angles.y, angles.z);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) => (this.r, this.g, this.b, a) = (r, g, b, 1);

    public static Color red => new Color(1, 0, 0);
    public static Color yellow => new Color(1, 1, 0);
    public static Color white => new Color(1, 1, 1);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
}

public static class Random
{
    /// <summary>
    /// Unity's Random.value can return 1.0, but NextDouble never does.
    /// </summary>
    public static float value => (float)System.Random.Shared.NextDouble();
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
}

public static class Gizmos
{
    public static Color color;

    public static void DrawWireSphere(Vector3 center, float radius) => Console.WriteLine($"Gizmos: wire sphere at {center} radius {radius} {color}");
}

public static class Time
{
    public static float deltaTime;
    public static float fixedDeltaTime = 0.02f;
    public static float timeScale = 1;
}

public static class Input
{
    internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = held;

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

    // The only axis that the scripts read is "Horizontal".
    public static float GetAxis(string axisName) => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0);
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    public static int NameToLayer(string layerName) => Engine.layers.IndexOf(layerName);
}

public class Object
{
    public string name;
    internal bool destroyed;

    private static bool Alive(Object obj) => !(obj is null) && !obj.destroyed;

    // As in the engine, a destroyed object equals null and is false.
    public static implicit operator bool(Object obj) => Alive(obj);
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object obj && this == obj;
    public override int GetHashCode() => base.GetHashCode();

    public static void Destroy(Object obj) => Engine.doomed.Add(obj);

    public static T FindFirstObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();

    /// <summary>
    /// Unity's Instantiate also copies the original's children; this stub copies only the
    /// components on the root object.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
        copy.transform.localScale = original.transform.localScale;
        copy.transform.localPosition = position;
        copy.transform.localRotation = rotation;
        // As in the engine, a copy takes the public and serialized fields; the rest start fresh.
        foreach (Component component in original.components.Skip(1))
        {
            Component clone = (Component)Activator.CreateInstance(component.GetType());
            foreach (FieldInfo field in component.GetType().GetFields(Engine.Members).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
            {
                field.SetValue(clone, field.GetValue(component));
            }
            copy.Add(clone);
        }
        return copy;
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unity's SetActive also calls OnEnable or OnDisable on the behaviours; this stub only sets
    /// the flag.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    /// <summary>
    /// With the default options, Unity's SendMessage logs an error when no behaviour has the
    /// method; this stub skips it silently.
    /// </summary>
    public void SendMessage(string methodName, object value)
    {
        foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
        {
            Engine.Call(behaviour, methodName, value);
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class MonoBehaviour : Component
{
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Vector3 localScale = new Vector3(1, 1, 1);
    public Quaternion localRotation;
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }
    public int childCount => children.Count;
    internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
        set => localPosition = parent == null ? value : Vector3.Scale(value - parent.position, Inverse(parent.lossyScale));
    }

    public Quaternion rotation => parent == null ? localRotation : Quaternion.Euler(parent.rotation.eulerAngles + localRotation.eulerAngles);

    public Transform GetChild(int index) => children[index];

    // Keeps the world position and rotation, as the engine's SetParent does by default.
    public void SetParent(Transform newParent)
    {
        Vector3 worldPosition = position;
        Quaternion turn = Quaternion.Euler(rotation.eulerAngles - newParent.rotation.eulerAngles);
        parent?.children.Remove(this);
        parent = newParent;
        parent.children.Add(this);
        position = worldPosition;
        localRotation = turn;
    }

    private static Vector3 Inverse(Vector3 v) => new Vector3(1 / v.x, 1 / v.y, 1 / v.z);
}

public abstract class Collider2D : Component
{
    public bool isTrigger;
    public Vector2 offset;

    internal abstract Vector2[] Points();

    // The world box around the shape; rotation is not applied.
    internal (Vector2 min, Vector2 max) Bounds()
    {
        Vector3 origin = transform.position, scale = transform.lossyScale;
        Vector2[] points = Points().Select(p => new Vector2(origin.x + (p.x + offset.x) * scale.x, origin.y + (p.y + offset.y) * scale.y)).ToArray();
        return (new Vector2(points.Min(p => p.x), points.Min(p => p.y)), new Vector2(points.Max(p => p.x), points.Max(p => p.y)));
    }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = new Vector2(1, 1);

    internal override Vector2[] Points() => new[] { size * -0.5f, size * 0.5f };
}

// Holds one path: the scripts use only path 0.
public class PolygonCollider2D : Collider2D
{
    private Vector2[] path = new Vector2[0];

    public Vector2[] GetPath(int index) => (Vector2[])path.Clone();
    public void SetPath(int index, Vector2[] points) => path = (Vector2[])points.Clone();
    internal override Vector2[] Points() => path;
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float mass = 1;

    public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force * (1 / mass);

    internal void Step(float dt)
    {
        velocity.y -= 9.81f * dt;
        Collider2D body = GetComponent<Collider2D>();
        float lastBottom = body.Bounds().min.y;
        transform.position += (Vector3)(velocity * dt);
        (Vector2 min, Vector2 max) = body.Bounds();
        foreach (Collider2D other in Engine.Live<Collider2D>())
        {
            (Vector2 otherMin, Vector2 otherMax) = other.Bounds();
            if (!other.isTrigger && !other.GetComponent<Rigidbody2D>() && otherMax.y <= lastBottom + 1e-4f && otherMax.y > min.y && otherMin.x < max.x && otherMax.x > min.x)
            {
                transform.position += new Vector3(0, otherMax.y - min.y, 0);
                velocity.y = 0;
                return;
            }
        }
    }
}

public static class Physics2D
{
    /// <summary>
    /// Unity tests the collider's real shape, and here the axis-aligned world bounds are used, so a
    /// polygon counts as the box around it.
    /// </summary>
    public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
    {
        foreach (Collider2D collider in Engine.Live<Collider2D>())
        {
            (Vector2 min, Vector2 max) = collider.Bounds();
            float dx = point.x - Math.Clamp(point.x, min.x, max.x), dy = point.y - Math.Clamp(point.y, min.y, max.y);
            if ((layerMask & 1 << collider.gameObject.layer) != 0 && dx * dx + dy * dy <= radius * radius)
            {
                return collider;
            }
        }
        return null;
    }
}

// The host's side: the scene's objects and the frame loop, which the example drives.
public static class Engine
{
    public const float FrameTime = 0.02f;
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static List<string> layers;
    internal static List<GameObject> objects;
    internal static List<Object> doomed;
    private static HashSet<MonoBehaviour> started;
    private static float fixedTime;

    static Engine() => Reset();

    public static void Reset()
    {
        layers = new List<string> { "Default" };
        objects = new List<GameObject>();
        doomed = new List<Object>();
        started = new HashSet<MonoBehaviour>();
        fixedTime = 0;
        Time.timeScale = 1;
    }

    // As scene loading sets a serialized field, private ones included.
    public static T Set<T>(this T target, string field, object value) where T : Object
    {
        target.GetType().GetField(field, Members).SetValue(target, value);
        return target;
    }

    internal static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

    internal static void Call(MonoBehaviour behaviour, string message, object value = null)
    {
        MethodInfo method = behaviour.GetType().GetMethod(message, Members);
        method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
    }

    public static void Broadcast(string message)
    {
        foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
        {
            Call(behaviour, message);
        }
    }

    // One frame with these keys held; pressed says whether they count as pressed in it.
    public static void Frame(IEnumerable<KeyCode> keys, bool pressed)
    {
        Input.held = new HashSet<KeyCode>(keys);
        Input.pressed = pressed ? Input.held : new HashSet<KeyCode>();
        Time.deltaTime = FrameTime * Time.timeScale;
        fixedTime += Time.deltaTime;
        for (; fixedTime >= Time.fixedDeltaTime - 1e-6f; fixedTime -= Time.fixedDeltaTime)
        {
            Broadcast("FixedUpdate");
            foreach (Rigidbody2D body in Live<Rigidbody2D>())
            {
                body.Step(Time.fixedDeltaTime);
            }
        }
        Broadcast("Update");
        EndFrame();
    }

    // Destroys what Destroy named, then starts the live behaviours that have not started.
    public static void EndFrame()
    {
        foreach (Object obj in doomed)
        {
            Kill(obj);
        }
        doomed.Clear();
        foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(started.Add))
        {
            Call(behaviour, "Start");
        }
    }

    private static void Kill(Object obj)
    {
        obj.destroyed = true;
        if (obj is GameObject gameObject)
        {
            objects.Remove(gameObject);
            gameObject.components.ForEach(c => c.destroyed = true);
            gameObject.transform.children.ToList().ForEach(c => Kill(c.gameObject));
            gameObject.transform.parent?.children.Remove(gameObject.transform);
        }
    }
}
