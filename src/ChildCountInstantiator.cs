/*
 * Grows or shrinks a list of prefab instances under a parent to a requested count, creating or
 * destroying only the difference.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChildCountInstantiator<T>where T : MonoBehaviour
{
    public T Prefab;
    public Transform Parent;
    public List<T> Items = new List<T>();


    public ChildCountInstantiator( T prefab, Transform parent )
    {
        Prefab = prefab;
        Parent = parent;
    }

    // returns whether anything was changed
    public bool UpdateChildCount( int count )
    {
        // Entries destroyed elsewhere compare equal to null and are pruned first; reaching the
        // target by pruning alone still reports a change.
        if ( Items.RemoveAll( item => item == null ) > 0 )
        {
            if ( Items.Count == count ) return true;
        }

        if ( Items.Count == count ) return false;

        if ( Items.Count > count )
        {
            int toRemove = Items.Count - count;
            // With 5 items and count 3, indices 3 and 4 are destroyed, then cut from the list.
            for( int i = Items.Count - toRemove; i < Items.Count; i++ )
                GameObject.Destroy( Items[i].gameObject );
            Items.RemoveRange( count, toRemove );
        } else
        {
            int toAdd = count - Items.Count;
            for ( int i = 0; i < toAdd; i++ )
            {
                var inst = GameObject.Instantiate( Prefab, Parent);
                Items.Add( inst );
            }
        }

        return true;
    }
}
