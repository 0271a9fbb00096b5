using UnityEngine;

/// <summary>
/// Souls dropped by a dying enemy: the player takes them by walking into the orb, which goes back to its pool.
/// </summary>
public class SoulOrb : MonoBehaviour
{
    [SerializeField] private int soulAmount = 10;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        SaveManager.Instance.Progress.SoulsCollected += soulAmount;
        ObjectPooler.Instance.ReturnToPool(gameObject, "SoulOrb");
    }
}
