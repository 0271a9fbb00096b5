/*
 * Catches Player-tagged colliders that fall in. It deals damageOnFall through the player's stats
 * and, if health stays above zero, teleports the player to returnPoint.
 */
using UnityEngine;

public class PitTrigger : MonoBehaviour
{
    [SerializeField]
    private Transform returnPoint;

    [SerializeField]
    private float damageOnFall = 10f;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerController controller = other.GetComponent<PlayerController>();

            if (controller != null)
            {
                controller.Stats.TakeDamage(damageOnFall);

                // A fatal fall skips the teleport and leaves the player where it fell.
                if (controller.Stats.currentHealth > 0)
                {
                    controller.TeleportTo(returnPoint.position);
                }
            }
        }
    }

    /// <summary>
    /// Editor aid: a cyan line and a wire sphere mark the point the pit returns the player to.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (returnPoint != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, returnPoint.position);
            Gizmos.DrawWireSphere(returnPoint.position, 0.5f);
        }
    }
}
