/// <summary>
/// Declares shared enums for combat, casting, input and entity state, and small interfaces that
/// game objects implement to take part in casting phases, damage events, purchasing, pooling,
/// randomizing, cloning and stat modification. Each interface is a single capability, so a
/// component can implement only the phases or hooks it needs.
/// </summary>
public enum Boss2ShadeMode {
  Melee,
  Ranged
}

public enum CastState {
  Idle,
  PreCast,
  DuringCast,
  Cooldown,
  Recharging,
  Charging
}

/// <summary>
/// Marked serializable so fields of this enum type can be stored by the serializer.
/// </summary>
[System.Serializable]
public enum ControllerMode { TwinStick, SingleStick }

public enum DamageSourceStat {
  Impact,
  Area,
  /// <summary>
  /// The value 2 is skipped, so AreaOverTime casts to 3, not 2; any saved or compared integers
  /// depend on this.
  /// </summary>
  AreaOverTime = 3
}

public enum DamageType {
  Unknown,
  Physical,
  Pit,
  Arcane,
  Explosion,
  Bleed,
  Electric
}

public enum EntityState {
  Unknown,
  Spawning,
  Ready,
  Busy,
  Stunned
}

public interface IButtonReleased {
  System.Collections.IEnumerator ButtonReleased();
}

public interface ICanCast {
  bool CanCast();
}

public interface ICanDrop {
  bool CanDropOnTarget(DragTarget target);
}

public interface ICloneable<T> {
  T Clone();
}

public interface IDamageSource {
  int ChargeIndex { get; set; }
  IDamageSource DamageParent { get; }

  event System.Action<DamageInfo> BeforeDamage;
  event System.Action<DamageInfo> DidDamage;
  event System.Action<Entity, StatusEffect> StatusEffectApplied;

  /// <summary>
  /// The ref parameter lets the implementation change the caller's DamageInfo in place.
  /// </summary>
  void OnBeforeDamage(ref DamageInfo damageInfo);
  void OnDidDamage(DamageInfo damageInfo);
  IDamageSource GetRootParent();
  /// <summary>
  /// These members match the names on a Unity component, so a MonoBehaviour implementing this
  /// interface gets them from its base class.
  /// </summary>
  T GetComponent<T>();
  UnityEngine.GameObject gameObject { get; }
  UnityEngine.Transform transform { get; }
  void OnStatusEffectApplied(Entity entity, StatusEffect statusEffect);
}

public interface IDuringCast {
  System.Collections.IEnumerator DuringCast();
  bool TickCast();
}

public interface IHasCost {
  int GetCost();
}

/// <summary>
/// The self-referencing constraint ties Pool to the concrete component type, so each pooled type
/// has a pool of its own type.
/// </summary>
public interface IPoolObject<T> where T : UnityEngine.MonoBehaviour, IPoolObject<T> {
  ObjectPool<T> Pool { get; set; }

  void Spawn();
  void Despawn();
  void Initialize();
}

public interface IPostCast {
  System.Collections.IEnumerator PostCast();
}

public interface IPreCast {
  System.Collections.IEnumerator PreCast();
}

public interface IPurchasable {
  System.Collections.IEnumerator OnPurchase(InteractAction interact);
  OnCanInteractResult CanPurchase(InteractAction interact, bool appearInShop);
}

public interface IRandomizable {
  void Randomize(int seed);
}

public interface IRandomizeOnPlace {
  void OnRandomize(XRandom random);
}

public interface ISellable {
  void Sell();
}

public interface ISetDamage {
  void SetDamage(float amount);
}

public interface IShopItemDescriptionProvider {
  string GetShopItemDescription();
}

public interface IShopItemNameProvider {
  string GetShopItemName();
}

public interface ISpellInfoStat {
  System.Collections.Generic.List<StatInfo> GetSpellStatInfos();
}

public interface IStatModifier<T> {
  T ModifyStat(T stat);
}
