/*
 * Base component for generation steps, with an Enabled flag and empty virtual Clear and
 * Generate(seed) methods.
 */
using UnityEngine;

public class GenerationStep : MonoBehaviour
{
    public bool Enabled = true;

    public virtual void Clear()
    {
    }

    public virtual void Generate(int seed)
    {
    }
}
