/*
 * Pairs a shop item with an upgrade; UpgradeIndex starts at -1.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

internal class SpellSelectionInfo
{
    public ShopItem ShopItem;
    public SpellUpgrade Upgrade;
    public int UpgradeIndex = -1;
}    
