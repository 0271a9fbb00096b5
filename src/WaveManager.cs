/*
 * Spawns enemy waves from the object pool while the game is in Gameplay. Each wave shows a
 * numbered popup, spawns enemies half a second apart at random spawn points, then waits
 * timeBetweenWaves; the state is checked only before each wave.
 */
using UnityEngine;
using System.Collections;

public class WaveManager : MonoBehaviour
{
    [SerializeField] private string enemyTag = "EnemyBasic";
    [SerializeField] private Transform[] spawnPoints;
    [SerializeField] private float timeBetweenWaves = 10f;
    
    private int _waveNumber;

    private void Start()
    {
        StartCoroutine(WaveRoutine());
    }

    private IEnumerator WaveRoutine()
    {
        while (GameManager.Instance.CurrentState == GameState.Gameplay)
        {
            _waveNumber++;
            UIManager.Instance.ShowPopup($"Wave {_waveNumber} Started!");

            // Wave n spawns 3 + 2n enemies, so wave 1 gives 5 and wave 3 gives 9.
            int countToSpawn = 3 + (_waveNumber * 2);
            for (int i = 0; i < countToSpawn; i++)
            {
                Transform point = spawnPoints[Random.Range(0, spawnPoints.Length)];
                ObjectPooler.Instance.SpawnFromPool(enemyTag, point.position, Quaternion.identity);
                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(timeBetweenWaves);
        }
    }
}
