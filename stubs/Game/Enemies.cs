// Stand-in for the host game's enemies (global namespace): health with damage resistance and a
// death that starts and completes once.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

public sealed class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    public UnityEvent onHurt = new(), onDeathStart = new(), onDeath = new();
    private int healthCurrent;
    private Enemy enemy;
    private bool deadImpulse;
    private bool dead;
    private float resistance, resistanceUntil;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => enemy = GetComponent<Enemy>();

    public void OnSpawn() => healthCurrent = health;

    /// <summary>Damage less the resistance is taken off; the death starts once, at 0.</summary>
    public void Hurt(int damage, Vector3 hurtDirection)
    {
        if (dead) return;
        if (Time.time <= resistanceUntil) damage = Mathf.RoundToInt(damage * (1f - resistance));
        healthCurrent = Mathf.Max(0, healthCurrent - damage);
        onHurt.Invoke();
        if (healthCurrent > 0 || deadImpulse) return;
        deadImpulse = true;
        onDeathStart.Invoke();
        DeathImpulseRPC(default);
    }

    public void OverrideDamageResistance(float value, float duration)
    {
        resistance = value;
        resistanceUntil = Time.time + duration;
    }

    [PunRPC]
    public void DeathImpulseRPC(PhotonMessageInfo _info)
    {
        if (dead || !deadImpulse) return;
        dead = true;
        onDeath.Invoke();
    }
}

public sealed class Enemy : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public sealed class EnemyRigidbody : MonoBehaviour
{
    public Enemy enemy;
}

public sealed class EnemyParent : MonoBehaviour { }

public sealed class EnemyBombThrowerHead : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}
