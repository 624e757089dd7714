// Stand-in for the host game's players (global namespace): avatars, their health, tumble body,
// controller and grabber.
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PlayerHealth playerHealth;
    private bool isDisabled;
    private bool deadSet;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        playerHealth = GetComponent<PlayerHealth>();
    }
}

public sealed class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    /// <summary>Lowers this player's health by the damage, to no less than 0.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace) => health = Mathf.Max(0, health - damage);
}

public sealed class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;

    private void Awake() => instance = this;
}

public sealed class PlayerTumble : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
}

public sealed class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public bool isLocal;
}
