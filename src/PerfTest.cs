/*
 * Sets up a performance test scene: builds the navmesh, fades in camera and HUD, respawns the
 * player and applies every shop item, then keeps the player at full health while debug inputs
 * spawn batches of enemies.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;

public class PerfTest : MonoBehaviour
{
    public Player Player;
    public CanvasGroupFader HUD;
    public ShopItem[] ShopItems;
    public Collider CameraBounds;
    public BaseEnemy Enemy;

    IEnumerator Start()
    {
        GetComponent<NavMeshSurface>().BuildNavMesh();

        CameraFollow.Instance.Bounds = CameraBounds;
        CameraFade.Instance.SetFadedIn();
        HUD.SetFadedIn();

        // Each respawn and purchase coroutine finishes before the next one begins.
        yield return Player.Respawn(Player.transform.position);

        foreach (var item in ShopItems)
        {
            yield return item.OnPurchase(Player.Interact);
        }
    }

    private void Update()
    {
        if (Player.Health.Amount < Player.Health.Max)
        {
            Player.Heal(999f);
        }

        if (InputManager.Instance.Actions.UI.Debug1.WasPerformedThisFrame())
        {
            SpawnEnemies(10);
        }
        if (InputManager.Instance.Actions.UI.Debug2.WasPerformedThisFrame())
        {
            SpawnEnemies(100);
        }
    }

    private List<BaseEnemy> enemies = new List<BaseEnemy>();

    private void SpawnEnemies(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Spawns within one unit of the player, each enemy targeting the player; enemies are
            // kept in the list and never removed.
            var enemy = Instantiate(Enemy, Player.transform.position + Random.insideUnitSphere.FlatY(), Quaternion.identity);
            enemies.Add(enemy);

            enemy.Target = Player.transform;
        }
    }
}
