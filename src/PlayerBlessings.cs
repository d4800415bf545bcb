/*
 * Holds the player's equipped blessings and raises an event for each change. Add also serves as
 * level-up: a blessing already held is applied again with isNew false, and only BlessingLeveledUp
 * fires. A new blessing is stored and fires both BlessingAdded and BlessingLeveledUp. Start
 * applies EquipOnStart in order after finding the Player component.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerBlessings : MonoBehaviour
{
    public Blessing[] EquipOnStart;
    public event System.Action<Blessing> BlessingAdded, BlessingRemoved, BlessingLeveledUp;
    public event System.Action<int> SlotsAdded;

    List<Blessing> blessings = new List<Blessing>();

    public List<Blessing> Blessings => blessings;
    [field: SerializeField] public int MaxBlessings { get; private set; }
    /// <summary>
    /// Offers a new blessing while a slot is free, otherwise an upgrade; for example, Count 3 of
    /// MaxBlessings 3 gives BlessingUpgrade.
    /// </summary>
    public RandomRewardType BlessingOrBlessingUpgrade => Count < MaxBlessings ? RandomRewardType.Blessing : RandomRewardType.BlessingUpgrade;

    Player player;

    void Start()
    {
        player = GetComponent<Player>();

        foreach (var blessing in EquipOnStart)
        {
            Add(blessing);
        }
    }

    public void AddSlots(int count)
    {
        MaxBlessings += count;
        SlotsAdded?.Invoke(MaxBlessings);
    }

    public int Count => blessings.Count;

    public bool Contains(Blessing blessing) => blessings.Contains(blessing);

    public void Add(Blessing blessing)
    {
        var isNew = !blessings.Contains(blessing);

        // Apply runs before the list changes, so the blessing is not yet in the list while it is
        // applied.
        blessing.Apply(player, isNew);

        if (isNew)
        {
            blessings.Add(blessing);
            BlessingAdded?.Invoke(blessing);
        }

        BlessingLeveledUp?.Invoke(blessing);
    }

    public void Remove(Blessing blessing)
    {
        blessing.Remove(player);
        blessings.Remove(blessing);
        BlessingRemoved?.Invoke(blessing);
    }
}
