/*
 * A breakable obstacle that only loses health when the player's current form is allowed to break
 * heavy objects; otherwise it shakes, shows a popup and plays a thud. Both damage overloads route
 * into ProcessDamage and ignore position and knockback. When health reaches zero it spawns break
 * effects, shakes the camera through an optional impulse source and destroys itself.
 */
using UnityEngine;
using DG.Tweening;
using Unity.Cinemachine;

public class HeavyObstacle : MonoBehaviour, IDamageable
{
    /// <summary>
    /// With the default of 1, any single allowed hit of at least 1 damage breaks the obstacle.
    /// </summary>
    [SerializeField] private float health = 1f;
    
    [SerializeField] private string impactVFXTag = "StoneDust";
    [SerializeField] private string breakVFXTag = "StoneExplosion";

    [SerializeField] private AudioClip hitSound;
    [SerializeField] private AudioClip breakSound;

    public void TakeDamage(float amount)
    {
        ProcessDamage(amount);
    }

    public void TakeDamage(float amount, Vector3 sourcePosition, float knockbackForce)
    {
        ProcessDamage(amount);
    }

    private void ProcessDamage(float amount)
    {
        // Once broken, further hits before the destroy are ignored, so Die runs only once.
        if (health <= 0) return;

        // The player is looked up on every hit; with no player or no current form, the hit does
        // nothing at all.
        PlayerController player = FindFirstObjectByType<PlayerController>();
        
        if (player != null && player.CurrentForm != null)
        {
            // Если форма позволяет крушить тяжелые объекты
            if (player.CurrentForm.canBreakHeavyObjects)
            {
                health -= amount;
                if (health <= 0)
                {
                    Die();
                }
                else
                {
                    PlayHitEffect();
                }
            }
            else
            {
                DenyDamage();
            }
        }
    }

    private void PlayHitEffect()
    {
        // Легкая тряска
        transform.DOShakePosition(0.2f, 0.1f, 10, 90, false, true);

        // VFX
        if (!string.IsNullOrEmpty(impactVFXTag))
        {
            ObjectPooler.Instance.SpawnFromPool(impactVFXTag, transform.position, Quaternion.identity);
        }

        // Звук
        if (AudioManager.Instance)
        {
            AudioManager.Instance.PlaySFX(hitSound);
        }
    }

    private void DenyDamage()
    {
        // Сильная тряска и эффект "не возьмешь"
        transform.DOShakeRotation(0.3f, 5f, 10, 90, true);
        
        // Показываем Popup через UI
        UIManager.Instance.ShowPopup("This weapon is too light...");
        
        // Громкий стук
        if (AudioManager.Instance)
        {
            // The refused hit reuses the hit clip, played in the world at the obstacle's position.
            AudioManager.Instance.PlayWorldSFX(hitSound, transform.position, 0.5f);
        }
    }

    private void Die()
    {
        if (!string.IsNullOrEmpty(breakVFXTag))
        {
            ObjectPooler.Instance.SpawnFromPool(breakVFXTag, transform.position, Quaternion.identity);
        }

        if (AudioManager.Instance)
        {
            AudioManager.Instance.PlaySFX(breakSound);
        }
        
        // Тряска камеры при уничтожении
        CinemachineImpulseSource impulseSource = GetComponent<CinemachineImpulseSource>();
        if (impulseSource)
        {
            impulseSource.GenerateImpulse(1.5f);
        }
        
        // Effects and sound are started before Destroy; the object itself is removed at the end of
        // the frame.
        Destroy(gameObject);
    }
}
