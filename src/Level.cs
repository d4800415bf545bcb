/*
 * Base class for a playable level. It holds the seed, depth and owning section, toggles the
 * optional Props object, and offers helpers that subclasses call from their Play coroutine.
 * GetSpawnPointsByDistance and SelectNextLevel both read objects under the section's
 * LevelGenerator, so the level must already be generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Level : MonoBehaviour
{
    public string Name;
    public Sprite Icon;
    public int Seed;
    public int Depth;
    public Section Section;

    [Header("Level Generation")]
    public Vector2Int LevelSize = new Vector2Int(10, 8);
    public int MaxRaises = 2;

    public Interactible ExitInteractiblePrefab;

    public Transform Props;

    Material centerMaterial;

    /// <summary>
    /// Props start hidden and are shown only between PrePlay and PostPlay.
    /// </summary>
    void OnEnable()
    {
        if (Props != null)
        {
            Props.gameObject.SetActive(false);
        }
    }

    public void PrePlay()
    {
        if (Props != null)
        {
            Props.gameObject.SetActive(true);
        }
    }

    public void PostPlay()
    {
        if (Props != null)
        {
            Props.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The default Play only waits one frame; subclasses override it.
    /// </summary>
    public virtual IEnumerator Play(LevelOption options, LevelOption[] nextLevelOptions, Action<LevelOption> selectOption)
    {
        yield return null;
    }

    /// <summary>
    /// Keeps the spawn points farther than radius from position, nearest first. With points at 5, 9
    /// and 12 units and a radius of 8, the result is the 9-unit point, then the 12-unit point.
    /// </summary>
    public List<Vector3> GetSpawnPointsByDistance(Vector3 position, float radius = 8f)
    {
        return Section.LevelGenerator.GetComponentsInChildren<SpawnPoint>()
        .Select(sp => new
        {
            sp,
            distance = Vector3.Distance(sp.transform.position, position)
        })
        .Where(a => a.distance > radius)
        .OrderBy(a => a.distance)
        .Select(a => a.sp.transform.position)
        .ToList();
    }

    public IEnumerator SelectNextLevel(LevelOption[] options, Action<LevelOption> selected)
    {
        bool levelWasSelected = false;
        var exitInteractibles = Section.LevelGenerator.GetComponentsInChildren<ExitInteractible>();
        // Exits and options are paired by index; extra exits or options get no pairing.
        for (var i = 0; i < Mathf.Min(exitInteractibles.Length, options.Length); i++)
        {
            var option = options[i];
            var exitInteractible = exitInteractibles[i];
            var spriteRenderer = exitInteractible.GetComponentInChildren<SpriteRenderer>();
            exitInteractible.Initialize(option);
            // Only a collider under a Player counts. The handler sets the flag that the loop below
            // polls every frame and passes the paired option to selected.
            exitInteractible.ExitTrigger.TriggerEnter += (Collider collider) =>
            {
                if (collider.GetComponentInParent<Player>() != null)
                {
                    levelWasSelected = true;
                    selected(option);
                }
            };
        }
        while (!levelWasSelected)
        {
            yield return null;
        }
    }
}
