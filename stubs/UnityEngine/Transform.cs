// Stand-in for the game engine's transform hierarchy (UnityEngine.Transform).
using System.Collections.Generic;

namespace UnityEngine;

public sealed class Transform : Component
{
    [SerializeField] private Vector3 local = Vector3.zero;
    [SerializeField] private Quaternion localTurn = Quaternion.identity;
    [SerializeField] private Vector3 scale = Vector3.one;
    internal readonly List<Transform> children = new();

    public Transform parent { get; private set; }
    public Vector3 localPosition { get => local; set => local = value; }
    public Quaternion localRotation { get => localTurn; set => localTurn = value; }
    public Vector3 localScale { get => scale; set => scale = value; }
    public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, scale) : scale;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 position
    {
        get => parent ? parent.TransformPoint(local) : local;
        set => local = parent ? parent.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation
    {
        get => parent ? parent.rotation * localTurn : localTurn;
        set => localTurn = parent ? Quaternion.Inverse(parent.rotation) * value : value;
    }

    internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

    internal Vector3 InverseTransformPoint(Vector3 p)
    {
        var s = lossyScale;
        var q = Quaternion.Inverse(rotation) * (p - position);
        return new Vector3(q.x / s.x, q.y / s.y, q.z / s.z);
    }

    public void SetPositionAndRotation(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        Vector3 p = position, s = lossyScale;
        Quaternion r = rotation;
        if (parent) parent.children.Remove(this);
        parent = newParent;
        if (parent) parent.children.Add(this);
        if (worldPositionStays)
        {
            position = p;
            rotation = r;
            var ps = parent ? parent.lossyScale : Vector3.one;
            scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }
        gameObject.WakeTree();
    }

    /// <summary>
    /// Only direct children whose name matches exactly are searched, while Unity's Find also
    /// accepts a slash-separated path.
    /// </summary>
    public Transform Find(string childName) => children.Find(c => c.name == childName);

    public bool IsChildOf(Transform other)
    {
        for (var t = this; t; t = t.parent)
            if (t == other) return true;
        return false;
    }
}
