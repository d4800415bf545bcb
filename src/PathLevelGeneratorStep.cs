/*
 * Base component whose Clear and Process PathLevelGenerator calls during generation.
 */
using UnityEngine;

public class PathLevelGeneratorStep : MonoBehaviour
{
	public bool Enabled = true;

	public virtual void Clear() { }
	public virtual void Process(PathLevelGenerator generator, int seed) { }
}
