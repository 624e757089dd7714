using UnityEngine;

namespace RepoBazooka;

/// <summary>
/// Straight-flying projectile. On the authority a swept sphere tests each step
/// for an impact; elsewhere it is only a visual.
/// </summary>
public sealed class Rocket : MonoBehaviour
{
    public const float Speed = 18f;
    public const float Lifetime = 4f;

    public BazookaBehaviour Owner;
    public int Shot;
    public bool Authority;
    public bool Resolved;
    public PlayerAvatar Shooter;
    private Vector3 velocity;
    private float age;
    private bool finished;

    public static Rocket Create(BazookaBehaviour owner, int shot, Vector3 position,
        Vector3 direction, bool authority)
    {
        var rocketObject = new GameObject("ChubbyBazooka_Rocket");
        rocketObject.transform.SetPositionAndRotation(position, Quaternion.LookRotation(direction));
        Assets.Model("rocket", rocketObject.transform).transform.localScale = Vector3.one * 1.4f;
        rocketObject.AddComponent<RocketTrail>();
        var rocket = rocketObject.AddComponent<Rocket>();
        rocket.Owner = owner; rocket.Shot = shot; rocket.Authority = authority;
        // At 18 units per second for 4 seconds a rocket flies at most 72 units.
        rocket.velocity = direction.normalized * Speed;
        return rocket;
    }

    private void FixedUpdate() => Step(Time.fixedDeltaTime);

    public void Step(float dt)
    {
        if (finished || dt <= 0f) return;
        // A rocket whose launcher is gone removes itself.
        if (!Owner) { Destroy(gameObject); return; }
        age += dt;
        var travel = velocity * dt;
        // Only the authority tests for hits; other clients wait for its result.
        if (Authority && SemiFunc.IsMasterClientOrSingleplayer() &&
            Owner.FindHit(transform.position, travel, out var hit))
        {
            finished = true;
            // Pushed 3 cm off the surface so the blast centre isn't inside the hit collider.
            Owner.Impact(Shot, hit.point + hit.normal * .03f, true);
            return;
        }
        transform.position += travel;
        // Peers wait one extra second so the host's impact message normally comes first; otherwise
        // they clean up on their own.
        if (age >= (Authority ? Lifetime : Lifetime + 1.0f))
        {
            finished = true;
            // Authority resolves its own range end; peers wait for that result.
            if (Authority && SemiFunc.IsMasterClientOrSingleplayer()) Owner.Impact(Shot, transform.position, false);
            else
            {
                Owner.Forget(Shot); GetComponent<RocketTrail>().Release();
                Destroy(gameObject);
            }
        }
    }
}
