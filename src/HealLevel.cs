/*
 * Declares a level kind that adds no behaviour of its own to Level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HealLevel : Level
{
}
