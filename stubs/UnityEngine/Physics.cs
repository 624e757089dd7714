// Stand-in for the game engine's physics queries (UnityEngine.Physics): real sphere and box
// geometry over the live scene. Bodies are not simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public enum ForceMode { Force, Impulse }

public abstract class Collider : Component
{
    public bool isTrigger;
    [SerializeField] private bool enabledState = true;
    public bool enabled { get => enabledState; set => enabledState = value; }

    /// <summary>The point of the collider nearest to p; p itself when it lies inside.</summary>
    public abstract Vector3 ClosestPoint(Vector3 p);

    internal float DistanceTo(Vector3 p) => Vector3.Distance(p, ClosestPoint(p));
}

public sealed class SphereCollider : Collider
{
    public float radius = 0.5f;

    internal float WorldRadius
    {
        get
        {
            var s = transform.lossyScale;
            return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public override Vector3 ClosestPoint(Vector3 p)
    {
        var offset = p - transform.position;
        return offset.magnitude <= WorldRadius ? p : transform.position + offset.normalized * WorldRadius;
    }
}

public sealed class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;

    internal Vector3 HalfExtents
    {
        get
        {
            var s = Vector3.Scale(size, transform.lossyScale) / 2f;
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    internal Vector3 ToLocal(Vector3 p, Vector3 centre, Quaternion turn) => Quaternion.Inverse(turn) * (p - centre);

    public override Vector3 ClosestPoint(Vector3 p) => ClosestPoint(p, transform.position, transform.rotation);

    internal Vector3 ClosestPoint(Vector3 p, Vector3 centre, Quaternion turn)
    {
        var l = ToLocal(p, centre, turn);
        var h = HalfExtents;
        var c = new Vector3(Math.Clamp(l.x, -h.x, h.x), Math.Clamp(l.y, -h.y, h.y), Math.Clamp(l.z, -h.z, h.z));
        // A point inside is its own closest point, exactly.
        return c == l ? p : centre + turn * c;
    }
}

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; internal set; }
    public Collider collider { get; internal set; }
}

public sealed class Rigidbody : Component
{
    public float mass = 1f;
    public bool isKinematic;

    // Bodies are not simulated here, so a push has nothing to move.
    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { }
}

public static class Physics
{
    public const int AllLayers = ~0;

    // The engine keeps its own copy of transforms; this stand-in reads them live.
    public static void SyncTransforms() { }

    private static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction triggers)
        => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0
            && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

    public static Collider[] OverlapSphere(Vector3 centre, float radius, int mask, QueryTriggerInteraction triggers)
        => Live(mask, triggers).Where(c => c.DistanceTo(centre) <= radius).ToArray();

    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction triggers)
        => Live(mask, triggers).Where(c => c.DistanceTo(origin) > 0f)
            .Select(c => Sweep(c, origin, direction.normalized, maxDistance, 0f)).Where(h => h.HasValue).Select(h => h.Value).ToArray();

    /// <summary>
    /// Every collider the swept sphere touches, once each. One that already overlaps the start is
    /// reported with distance 0 and point (0,0,0), as the engine does.
    /// </summary>
    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction triggers)
        => Live(mask, triggers).Select(c => c.DistanceTo(origin) <= radius
                ? new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -direction.normalized }
                : Sweep(c, origin, direction.normalized, maxDistance, radius))
            .Where(h => h.HasValue).Select(h => h.Value).ToArray();

    // The distance from a point moving along a line to a convex collider is convex, so its minimum
    // is found by ternary search and the first contact by bisection before it.
    private static RaycastHit? Sweep(Collider c, Vector3 origin, Vector3 direction, float maxDistance, float radius)
    {
        float At(float t) => c.DistanceTo(origin + direction * t);
        float lo = 0f, hi = maxDistance, nearest = 0f, least = At(0f);
        for (int i = 0; i < 100; i++)
        {
            float a = lo + (hi - lo) / 3f, b = hi - (hi - lo) / 3f, da = At(a), db = At(b);
            if (da < least) (nearest, least) = (a, da);
            if (db < least) (nearest, least) = (b, db);
            if (da <= db) hi = b; else lo = a;
        }
        if (least > radius + 1e-4f) return null;
        lo = 0f; hi = nearest;
        for (int i = 0; i < 60; i++)
        {
            float mid = (lo + hi) / 2f;
            if (At(mid) <= radius) hi = mid; else lo = mid;
        }
        var centre = origin + direction * hi;
        var point = c.ClosestPoint(centre);
        var normal = (centre - point).normalized;
        return new RaycastHit { collider = c, distance = hi, point = point, normal = normal == Vector3.zero ? -direction : normal };
    }

    /// <summary>
    /// The direction and distance that separate a sphere from a sphere or box at the given poses;
    /// false when they are apart.
    /// </summary>
    public static bool ComputePenetration(Collider a, Vector3 positionA, Quaternion rotationA, Collider b, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
    {
        direction = Vector3.zero;
        distance = 0f;
        float r = ((SphereCollider)a).WorldRadius;
        if (b is SphereCollider sphere)
        {
            var offset = positionA - positionB;
            float gap = offset.magnitude;
            if (gap >= r + sphere.WorldRadius) return false;
            direction = gap > 1e-6f ? offset / gap : Vector3.up;
            distance = r + sphere.WorldRadius - gap;
            return true;
        }
        var box = (BoxCollider)b;
        var closest = box.ClosestPoint(positionA, positionB, rotationB);
        var outside = positionA - closest;
        if (outside.magnitude > 1e-6f)
        {
            if (outside.magnitude >= r) return false;
            direction = outside.normalized;
            distance = r - outside.magnitude;
            return true;
        }
        // The centre is inside the box: it leaves through the nearest face.
        var l = box.ToLocal(positionA, positionB, rotationB);
        var h = box.HalfExtents;
        var faces = new[] { (h.x - l.x, Vector3.right), (h.x + l.x, -Vector3.right), (h.y - l.y, Vector3.up), (h.y + l.y, -Vector3.up), (h.z - l.z, Vector3.forward), (h.z + l.z, Vector3.back) };
        var (depth, face) = faces.OrderBy(f => f.Item1).First();
        direction = rotationB * face;
        distance = depth + r;
        return true;
    }
}
