/*
 * Refires each rail shot Count times, one after another at Delay intervals, from the original
 * rail's position and in its direction, with a strength of 1. Each FiredRail event starts a
 * coroutine. The coroutine copies the origin, direction and charge index before its first wait, so
 * the repeats use the values from the moment of the shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class SecondShotSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public LevelStat<int> Count;
    public float Delay = .3f;

    private RailSpell railSpell;

    public override void Apply()
    {
        base.Apply();
        railSpell = GetComponent<RailSpell>();
        railSpell.FiredRail += OnFiredRail;
    }

    private void OnFiredRail(RailDamage railDamage, float charge)
    {
        StartCoroutine(DelayRail(railDamage, charge));
    }

    private IEnumerator DelayRail(RailDamage railDamage, float charge)
    {
        Vector3 position = railDamage.transform.position;
        Vector3 direction = railDamage.transform.forward;
        int index = railDamage.ChargeIndex;
        for (int i = 0; i < Count.Value; i++)
        {
            yield return new WaitForSeconds(Delay);
            railSpell.FireRail(position, direction, index, 1);
        }
    }

    public override LevelStat<int> GetStat()
    {
        return Count;
    }
}
