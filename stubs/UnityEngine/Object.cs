// Stand-in for the game engine's object model (UnityEngine): objects with the engine's null rules,
// game objects in one live scene, components with their lifecycle, and copying by Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    private string objectName = "";

    public virtual string name { get => objectName; set => objectName = value; }

    private static bool Alive(Object o) => (object)o != null && !o.destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object o) => Destroy(o, 0f);
    public static void Destroy(Object o, float seconds)
    {
        if (o) Scene.pendingDestroys.Add((o, Time.time + seconds));
    }

    public static void DestroyImmediate(Object o)
    {
        if (!o) return;
        // A Transform given here is removed like any other component, while Unity refuses to
        // destroy a Transform and logs an error.
        if (o is GameObject go) go.DestroyTree();
        else if (o is Component c) c.Remove();
        else o.destroyed = true;
    }

    // No scene is ever unloaded here, so there is nothing to keep objects through.
    public static void DontDestroyOnLoad(Object o) { }

    public static T Instantiate<T>(T original) where T : Object => Copy(original, null, false, null);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => Copy(original, parent, worldPositionStays, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => Copy(original, null, false, (position, rotation));

    public static T[] FindObjectsOfType<T>() where T : Object
        => Scene.objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    private static T Copy<T>(T original, Transform parent, bool stays, (Vector3, Quaternion)? pose) where T : Object
    {
        // A component given here becomes a lone copy with no game object, while Unity copies the
        // component's whole game object and returns that copy's component.
        if (original is not GameObject source)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
        var map = new Dictionary<Object, Object>();
        var clone = CopyTree(source, map);
        clone.name = source.name + "(Clone)";
        foreach (var pair in map)
            if (pair.Key is Component from) CopyFields(from, pair.Value, map);
        if (pose is var (position, rotation)) clone.transform.SetPositionAndRotation(position, rotation);
        if (parent) clone.transform.SetParent(parent, stays);
        clone.WakeTree();
        return (T)(Object)clone;
    }

    private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
    {
        // The copy stays inactive while it is built, so nothing in it wakes before its fields are set.
        var clone = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeSelf = false };
        map[source] = clone;
        foreach (var c in source.components)
            map[c] = c is Transform ? clone.transform : clone.Attach((Component)Activator.CreateInstance(c.GetType()), false);
        foreach (var child in source.transform.children)
            CopyTree(child.gameObject, map).transform.SetParent(clone.transform, false);
        clone.activeSelf = source.activeSelf;
        return clone;
    }

    // Public and [SerializeField] fields are copied; references into the copied hierarchy point at
    // their copies and lists are copied as new lists.
    private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
    {
        for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                if (field.IsInitOnly) continue;
                // Values other than engine objects and generic lists, including arrays and
                // dictionaries, go to the copy by reference, while Unity gives the copy its own
                // arrays and serializable class instances and leaves fields of types it can't
                // serialize, such as dictionaries, at their initial values.
                field.SetValue(to, Remap(field.GetValue(from), map));
            }
    }

    private static object Remap(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
        if (value is IList list && value.GetType().IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (var item in list) copy.Add(Remap(item, map));
            return copy;
        }
        return value;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder : Attribute
{
    public DefaultExecutionOrder(int order) { }
}

public class ScriptableObject : Object
{
    /// <summary>
    /// No Awake or OnEnable runs on the new instance here, while Unity's CreateInstance calls both.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public int layer;
    public string tag = "Untagged";

    public GameObject(string name)
    {
        this.name = name;
        transform = (Transform)Attach(new Transform(), false);
        Scene.objects.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        activeSelf = value;
        WakeTree();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = (T)Attach(new T(), true);
        if (component is ParticleSystem) Attach(new ParticleSystemRenderer(), true);
        return component;
    }

    internal Component Attach(Component component, bool wake)
    {
        component.gameObject = this;
        components.Add(component);
        if (wake && activeInHierarchy && component is MonoBehaviour b) b.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        => Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

    internal IEnumerable<GameObject> Tree()
        => new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Tree()));

    // Awake runs for components that have just become active in the hierarchy.
    internal void WakeTree()
    {
        if (!activeInHierarchy) return;
        foreach (var g in Tree().ToList())
            if (g.activeInHierarchy)
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) b.Wake();
    }

    internal void DestroyTree()
    {
        if (destroyed) return;
        foreach (var g in Tree().Reverse().ToList())
        {
            foreach (var c in g.components.ToList())
            {
                if (c is MonoBehaviour { awoken: true } b) b.Call("OnDestroy");
                c.destroyed = true;
            }
            g.destroyed = true;
            Scene.objects.Remove(g);
        }
        if (transform.parent) transform.parent.children.Remove(transform);
    }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var cube = new GameObject(type.ToString());
        cube.AddComponent<BoxCollider>();
        cube.AddComponent<MeshFilter>();
        cube.AddComponent<MeshRenderer>();
        return cube;
    }
}

public enum PrimitiveType { Cube }

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t; t = t.parent)
            if (t.gameObject.GetComponent<T>() is T found) return found;
        return default;
    }

    internal void Remove()
    {
        if (this is MonoBehaviour { awoken: true } b) b.Call("OnDestroy");
        destroyed = true;
        gameObject.components.Remove(this);
    }
}

public class Behaviour : Component
{
    [SerializeField] private bool enabledState = true;
    public bool enabled { get => enabledState; set => enabledState = value; }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    internal void Wake()
    {
        if (awoken) return;
        awoken = true;
        // Only Awake runs here, while Unity follows it with OnEnable and calls OnEnable and
        // OnDisable whenever a behaviour or its object is switched on or off.
        Call("Awake");
    }

    // The engine finds lifecycle methods by name, private ones included.
    internal void Call(string method)
    {
        for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (m != null) { m.Invoke(this, null); return; }
        }
    }
}

/// <summary>
/// The host's loop: the example host and the tests drive frames through it.
/// </summary>
public static class Scene
{
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<(Object target, float time)> pendingDestroys = new();

    /// <summary>Runs one frame: Start, one fixed step, Update, then the destroys that are due.</summary>
    public static void Frame(params KeyCode[] pressed)
    {
        Time.Advance(Time.fixedDeltaTime);
        Input.pressed = new HashSet<KeyCode>(pressed);
        foreach (var b in Live()) if (!b.started) { b.started = true; b.Call("Start"); }
        foreach (var b in Live()) b.Call("FixedUpdate");
        // No LateUpdate follows, while Unity calls it on every enabled behaviour after all Update
        // calls of the frame.
        foreach (var b in Live()) b.Call("Update");
        Input.pressed.Clear();
        // Destroys that an OnDestroy asks for are done in the same frame.
        while (pendingDestroys.FirstOrDefault(p => p.time <= Time.time) is { target: not null } due)
        {
            pendingDestroys.Remove(due);
            Object.DestroyImmediate(due.target);
        }
    }

    private static List<MonoBehaviour> Live()
        => objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b && b.enabled).ToList();

    /// <summary>Destroys every object and sets the clock back, for a fresh start.</summary>
    public static void Clear()
    {
        foreach (var g in objects.ToList()) Object.DestroyImmediate(g);
        pendingDestroys.Clear();
        Time.Reset();
    }
}
