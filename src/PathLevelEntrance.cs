/*
 * Empty component with no members, used only as a marker on an object.
 */
using UnityEngine;

public class PathLevelEntrance : MonoBehaviour
{
    
}
