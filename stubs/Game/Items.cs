// Stand-in for the host game's items (global namespace), and the vanilla handgun prefab that the
// game's resources hold.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public sealed class Item : ScriptableObject
{
    public string itemName, itemNameLocalized, description;
    public bool disabled, maxPurchase;
    public int maxAmount, maxAmountInShop, maxPurchaseAmount;
    public Value value;
    public SemiFunc.itemVolume itemVolume;
    public SemiFunc.itemSecretShopType itemSecretShopType;
    public GameObject prefab;
}

public sealed class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public sealed class PhysAttribute : ScriptableObject
{
    public float mass;
}

public sealed class NotValuableObject : MonoBehaviour
{
    public PhysAttribute physAttributePreset;
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
    public Vector3 costOffset;
    public Sprite icon;

    /// <summary>The item's clean-up releases its icon.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (icon) Destroy(icon);
    }
}

public sealed class ItemEquippable : MonoBehaviour
{
    public Sprite ItemIcon;
    public bool isEquipped;

    public bool IsEquipped() => isEquipped;
}

public sealed class ItemToggle : MonoBehaviour
{
    public bool toggleState;
    private int playerTogglePhotonID;

    /// <summary>Flips the toggle for the player whose avatar view is named.</summary>
    [PunRPC, MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleItemRPC(int player, PhotonMessageInfo _info)
    {
        toggleState = !toggleState;
        playerTogglePhotonID = player;
    }
}

public sealed class ItemVolume : MonoBehaviour
{
    public SemiFunc.itemVolume itemVolume;
}

public sealed class PhysGrabObject : MonoBehaviour
{
    public List<PhysGrabber> playerGrabbing = new();
    public float massOriginal;
    public List<Transform> colliders = new();
}

public sealed class PhysGrabObjectCollider : MonoBehaviour { }

public sealed class ItemBattery : MonoBehaviour
{
    public int batteryBars = 4;
    public float batteryLife = 100f;
    public bool autoDrain = true;
    private int batteryLifeInt, currentBars, batteryLifeCountBars, batteryLifeCountBarsPrev;
    private ItemAttributes itemAttributes;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        itemAttributes = GetComponent<ItemAttributes>();
        Count();
    }

    /// <summary>Each bar is 100 / batteryBars of the battery's life.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveFullBar(int bars)
    {
        batteryLife = Mathf.Max(0f, batteryLife - 100f / batteryBars * bars);
        Count();
    }

    private void Count()
    {
        batteryLifeCountBarsPrev = batteryLifeCountBars;
        batteryLifeInt = currentBars = batteryLifeCountBars = Mathf.RoundToInt(batteryLife * batteryBars / 100f);
    }
}

public sealed class ItemGunBullet : MonoBehaviour { }

public sealed class ItemGun : MonoBehaviour
{
    public Transform gunMuzzle, gunTrigger;
    public bool hasOneShot, hasBuildUp;
    public float shootCooldown = 1f, misfirePercentageChange, gunRecoilForce, aimVerticalOffset, grabVerticalOffset, distanceKeep;
    private ItemBattery itemBattery;

    private void Awake() => itemBattery = GetComponent<ItemBattery>();

    /// <summary>Fires through ShootRPC: an RPC in multiplayer, a direct call in singleplayer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Shoot()
    {
        if (SemiFunc.IsMultiplayer()) GetComponent<PhotonView>().RPC("ShootRPC", RpcTarget.All);
        else ShootRPC(default);
        return true;
    }

    /// <summary>The vanilla shot: a bullet from the muzzle.</summary>
    [PunRPC, MethodImpl(MethodImplOptions.NoInlining)]
    public void ShootRPC(PhotonMessageInfo _info)
    {
        var bullet = new GameObject("Item Gun Bullet");
        bullet.transform.SetPositionAndRotation(gunMuzzle.position, gunMuzzle.rotation);
        bullet.AddComponent<ItemGunBullet>();
    }
}

/// <summary>The game's item prefabs, as its resources hold them.</summary>
internal static class VanillaItems
{
    private static GameObject handgun;

    internal static Object Handgun()
    {
        if (handgun) return handgun;
        // Prefabs are not live: they sit under an inactive root.
        var assets = new GameObject("Resources");
        assets.SetActive(false);
        handgun = new GameObject("Item Gun Handgun");
        handgun.transform.SetParent(assets.transform, false);
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = "Item Gun Handgun";
        item.itemName = "Handgun";
        item.prefab = handgun;
        var attributes = handgun.AddComponent<ItemAttributes>();
        attributes.item = item;
        attributes.icon = Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
        var gun = handgun.AddComponent<ItemGun>();
        gun.gunMuzzle = Child("Muzzle", new Vector3(0, 0.05f, 0.2f)).transform;
        handgun.AddComponent<ItemBattery>();
        handgun.AddComponent<ItemToggle>();
        handgun.AddComponent<ItemEquippable>().ItemIcon = attributes.icon;
        handgun.AddComponent<PhysGrabObject>();
        handgun.AddComponent<PhotonView>();
        handgun.AddComponent<Rigidbody>().mass = 0.5f;
        var physics = ScriptableObject.CreateInstance<PhysAttribute>();
        physics.mass = 0.5f;
        handgun.AddComponent<NotValuableObject>().physAttributePreset = physics;
        Child("Item Volume", Vector3.zero).AddComponent<ItemVolume>().itemVolume = SemiFunc.itemVolume.small;
        var solid = Child("Collider", Vector3.zero);
        solid.layer = LayerMask.NameToLayer("PhysGrabObject");
        solid.AddComponent<BoxCollider>().size = new Vector3(0.08f, 0.15f, 0.3f);
        solid.AddComponent<PhysGrabObjectCollider>();
        handgun.AddComponent<SphereCollider>().isTrigger = true;
        Child("Mesh", Vector3.zero).AddComponent<MeshRenderer>();
        return handgun;
    }

    private static GameObject Child(string name, Vector3 position)
    {
        var child = new GameObject(name);
        child.transform.SetParent(handgun.transform, false);
        child.transform.localPosition = position;
        return child;
    }
}
