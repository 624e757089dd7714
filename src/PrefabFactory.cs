/*
 * Builds a bazooka item by cloning the game's handgun prefab and its Item asset, then reskinning
 * and retuning the clone and registering it, plus a host-only test copy, through REPOLib. Register
 * throws InvalidOperationException when the handgun or the components it edits are missing. It
 * keeps every clone under one inactive, persistent Storage object. Anchor and Collider attach
 * children to Prefab, so they work only after Register has assigned it.
 */
using REPOLib.Modules;
using System;
using UnityEngine;

namespace RepoBazooka {
public static class PrefabFactory {
 /// <summary>
 /// These statics stay null until Register assigns them.
 /// </summary>
 public const string ItemId="Item Chubby Bazooka V01", TestItemId="Item Chubby Bazooka TEST V021"; public static Item Item, TestItem;
 public static GameObject TestPrefab, Prefab, Storage;
 public static void Register() {
  // A set Prefab marks an earlier call, so repeat calls return without registering twice.
  if(Prefab) return;
  // Two resource paths are tried in turn; the second is used only when the first yields nothing.
  GameObject src=Resources.Load<GameObject>("items/items/Item Gun Handgun"); if(!src) src=Resources.Load<GameObject>("items/Item Gun Handgun");
  ItemAttributes attrs=src?src.GetComponent<ItemAttributes>():null; Item source=attrs?attrs.item:null;
  if(!source || source.prefab==null) throw new InvalidOperationException("Supported vanilla handgun prefab/item was not found. Bazooka disabled.");
  if(!src || !src.GetComponent<ItemGun>() || !src.GetComponent<PhysGrabObject>() || !src.GetComponent<ItemBattery>()) throw new InvalidOperationException("Vanilla handgun prefab layout changed. Bazooka disabled.");
  // Because Storage is inactive, clones parented under it stay inactive in the hierarchy even
  // after SetActive(true), while copies instantiated from them start active. DontDestroyOnLoad
  // keeps the templates across scene loads.
  Storage=new GameObject("ChubbyBazooka_PrefabStorage"); Storage.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(Storage);
  Prefab=UnityEngine.Object.Instantiate(src, Storage.transform, false); Prefab.name=ItemId; Prefab.SetActive(true);
  // The Item asset is cloned, so these edits leave the handgun's own asset unchanged.
  Item=UnityEngine.Object.Instantiate(source); Item.name=ItemId; Item.itemName="Chubby Bazooka"; Item.itemNameLocalized=null;
  Item.description="Short tube. Big noise. Limited rechargeable rockets. Explosions damage enemies."; Item.disabled=false;
  Item.maxAmount=2; Item.maxAmountInShop=1; Item.maxPurchase=true; Item.maxPurchaseAmount=2;
  // Min and max are equal, so the value is fixed; for example, a ShopPrice of 40 gives 10.
  Item.value=ScriptableObject.CreateInstance<Value>(); Item.value.name="ChubbyBazookaValue"; Item.value.valueMin=Plugin.ShopPrice.Value/4f; Item.value.valueMax=Item.value.valueMin;
  Item.itemVolume=SemiFunc.itemVolume.large; Item.itemSecretShopType=SemiFunc.itemSecretShopType.none;
  ItemAttributes attributes=Prefab.GetComponent<ItemAttributes>(); attributes.item=Item; attributes.costOffset=new Vector3(0,0.4f,0); attributes.icon=Assets.ItemIcon();
  Prefab.GetComponent<ItemEquippable>().ItemIcon=attributes.icon;
  // The handgun's meshes are hidden, and its solid colliders and grab-collider markers are
  // destroyed, so only the two boxes added below give the item its shape. Trigger colliders are
  // kept.
  foreach(var r in Prefab.GetComponentsInChildren<MeshRenderer>(true)) r.enabled=false; foreach(var r in Prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true)) r.enabled=false;
  foreach(var c in Prefab.GetComponentsInChildren<Collider>(true)) if(!c.isTrigger) UnityEngine.Object.DestroyImmediate(c);
  foreach(var d in Prefab.GetComponentsInChildren<PhysGrabObjectCollider>(true)) UnityEngine.Object.DestroyImmediate(d);
  Assets.Model("bazooka", Prefab.transform);
  // The body box spans z from -0.47 to 0.64, so the muzzle at 0.67 sits just past its front face.
  Collider("BodyCollider", new Vector3(0,0,0.085f), new Vector3(0.42f,0.42f,1.11f));
  Collider("GripCollider", new Vector3(0,-0.34f,-0.14f), new Vector3(0.15f,0.32f,0.2f));
  // An existing child with this name is reused and only repositioned; otherwise a new anchor is
  // created.
  Transform grab=Prefab.transform.Find("Force Grab Point"); if(!grab) grab=Anchor("Force Grab Point", Vector3.zero); grab.localPosition=new Vector3(0,-0.28f,-0.17f); grab.localRotation=Quaternion.identity;
  Transform com=Prefab.transform.Find("Center of Mass"); if(!com) com=Anchor("Center of Mass", Vector3.zero); com.localPosition=new Vector3(0,-0.035f,0);
  var vol=Prefab.GetComponentInChildren<ItemVolume>(true); if(vol){vol.itemVolume=Item.itemVolume;vol.transform.localPosition=Vector3.zero;}
  var gun=Prefab.GetComponent<ItemGun>(); gun.gunMuzzle=Anchor("BazookaMuzzle", new Vector3(0,0,0.67f)); gun.gunTrigger=Anchor("BazookaTrigger", new Vector3(0,-0.23f,-0.08f));
  gun.hasOneShot=true; gun.hasBuildUp=false; gun.shootCooldown=2f; gun.misfirePercentageChange=0; gun.gunRecoilForce=5.2f; gun.aimVerticalOffset=0; gun.grabVerticalOffset=-0.18f; gun.distanceKeep=1.1f;
  var batt=Prefab.GetComponent<ItemBattery>(); batt.batteryBars=6; batt.autoDrain=false; batt.batteryLife=100;
  var body=Prefab.GetComponent<Rigidbody>(); body.mass=3.2f; var nv=Prefab.GetComponent<NotValuableObject>(); if(!nv || !nv.physAttributePreset) throw new InvalidOperationException("Vanilla physics preset missing.");
  // The preset is cloned before its mass is set, so the shared handgun preset keeps its mass.
  nv.physAttributePreset=UnityEngine.Object.Instantiate(nv.physAttributePreset); nv.physAttributePreset.name="ChubbyBazooka_Physics"; nv.physAttributePreset.mass=3.2f;
  // The collider list is emptied after the handgun's colliders were destroyed above.
  var pg=Prefab.GetComponent<PhysGrabObject>(); pg.massOriginal=3.2f; pg.colliders.Clear();
  Prefab.AddComponent<BazookaBehaviour>(); Prefab.AddComponent<AmmoPolicy>();
  if(Items.RegisterItem(attributes) == null) throw new InvalidOperationException("REPOLib refused bazooka registration.");
  // TestPrefab is copied from the finished Prefab, so it inherits every edit above. It overrides
  // only the item data, hides itself from the shop and sets InfiniteAmmo.
  TestPrefab=UnityEngine.Object.Instantiate(Prefab,Storage.transform,false); TestPrefab.name=TestItemId; TestItem=UnityEngine.Object.Instantiate(Item); TestItem.name=TestItemId; TestItem.itemName="Chubby Bazooka TEST"; TestItem.description="Host test bazooka. Infinite rockets; normal firing cooldown."; TestItem.maxAmountInShop=0; TestItem.maxAmount=2; TestItem.maxPurchase=false; TestPrefab.GetComponent<ItemAttributes>().item=TestItem; TestPrefab.GetComponent<BazookaBehaviour>().InfiniteAmmo=true; if(Items.RegisterItem(TestPrefab.GetComponent<ItemAttributes>())==null) throw new InvalidOperationException("REPOLib refused TEST bazooka registration."); Plugin.Log("BAZOOKA_PREFAB_READY: "+source.name+" -> "+ItemId+"; 2 physical colliders; embedded original mesh.");
 }
 /// <summary>
 /// worldPositionStays is false, so pos is applied as a local offset from Prefab's root.
 /// </summary>
 static Transform Anchor(string name, Vector3 pos){var go=new GameObject(name); go.transform.SetParent(Prefab.transform,false); go.transform.localPosition=pos; return go.transform;}
 /// <summary>
 /// Each box gets the PhysGrabObject layer, the Phys Grab Object tag and a PhysGrabObjectCollider,
 /// the same kind of marker removed from the handgun above.
 /// </summary>
 static void Collider(string name, Vector3 pos, Vector3 size){var t=Anchor(name,pos); t.gameObject.layer=LayerMask.NameToLayer("PhysGrabObject"); t.gameObject.tag="Phys Grab Object"; var b=t.gameObject.AddComponent<BoxCollider>(); b.size=size; t.gameObject.AddComponent<PhysGrabObjectCollider>();}
}
}
