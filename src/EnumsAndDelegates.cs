/// <summary>
/// Declares shared enums for display languages, level-progress icons, shop items and shop levels,
/// random rewards, spell kinds and interaction outcomes, plus generic delegates that filter items,
/// weight items, and deliver an asynchronous result together with an I/O error flag.
/// </summary>
public enum Language {
  English,
  Dutch,
  French,
  German,
  Japanese,
  Korean,
  Spanish,
  SimplifiedChinese,
  TraditionalChinese,
  Portuguese
}

public enum LevelProgressIconType {
  Encounter,
  Shop,
  Boss,
  Connection
}

public enum MultiplyIntModifierMode {
  Round,
  Floor,
  Ceil
}

/// <summary>
/// Only the first two values start with "Yes"; every other value names a reason the interaction is
/// refused.
/// </summary>
public enum OnCanInteractResult {
  YesCanInteract,
  YesCanAppearInShop,
  NoApplicableSpell,
  NoNotEnoughHealth,
  NoNotEnoughMaxHealth,
  NoNotEnoughBlessingSlots,
  NoNotEnoughSpellSlots,
  NoNotEnoughCurrency,
  NoAlreadyOwned,
  NoMaxCurrency,
  NoMaxHP,
  NoAlreadyInteracting,
  NoMissingDependency
}

public enum RandomRewardType {
  None,
  Blessing,
  SpellUpgrade,
  BlessingUpgrade,
  AddBlessingSlots,
  PrimarySpell,
  SecondarySpell,
  UtilitySpell,
  Heal,
  Treasure
}

public enum ShopItemType {
  Spell,
  Blessing,
  Reroll,
  Sacrifice,
  Special,
  SpellMod,
  SpellModCombo,
  Heal,
  Treasure,
  AddBlessingSlots,
  SpellUpgrade
}

public enum ShopLevelType {
  Nothing,
  Everything,
  Blessing,
  Spell,
  SpellUpgrade
}

public enum SpellType {
  Primary,
  Secondary,
  Utility
}

/// <summary>
/// Receives the call's result of type T and a flag that is true when an I/O error occurred.
/// </summary>
public delegate void SteamCallDelegate<T>(T result, bool ioError);

public enum WindowMode { FullScreen, Windowed }

/// <summary>
/// Returns true for an item that should be kept.
/// </summary>
public delegate bool ItemFilter<T>(T d);

public delegate float ItemWeight<T>(T d);
