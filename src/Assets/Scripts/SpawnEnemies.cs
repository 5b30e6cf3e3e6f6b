/*
 * On the server only, spawns an enemy every spawnInterval seconds at a random x within one unit of
 * the spawner and removes each one after 60 seconds.
 */
using UnityEngine;
using Mirror;

public class SpawnEnemies : NetworkBehaviour
{
    [SerializeField] private GameObject enemyPrefab;
    [SerializeField] private float spawnInterval = 1;
    [SerializeField] private float enemySpeed = 1;

    void Start()
    {
        if (isServer)
        {
            // The method is found by its name, so renaming SpawnEnemy stops spawning; the first
            // call comes after one interval.
            InvokeRepeating("SpawnEnemy", spawnInterval, spawnInterval);
        }
    }

    private void SpawnEnemy()
    {
        Vector2 spawnPos = new Vector2(Random.Range(transform.position.x - 1, transform.position.x + 1), transform.position.y);

        GameObject enemy = Instantiate(enemyPrefab, spawnPos, Quaternion.identity);
        NetworkServer.Spawn(enemy);
        Destroy(enemy, 60);
    }
}
