/*
 * An IDamageable prop that breaks when its health reaches zero: both TakeDamage overloads only
 * subtract the amount. The breaking hit spawns the tagged pooled effect, plays a sound, raises
 * OnDestroyed and destroys the object.
 */
using UnityEngine;
using System;

public class DestructibleObject : MonoBehaviour, IDamageable
{
    [SerializeField] private float health = 10f;
    [SerializeField] private string poolVFXTag = "DustImpact";
    [SerializeField] private AudioClip breakSound;
    [SerializeField] private float soundPitchVar = 0.1f;

    public event Action OnDestroyed;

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
        // Ignoring hits at zero or below makes Die run once; with 10 health, hits of 4 and 7 leave
        // 6 then -1, and the second hit breaks it.
        if (health <= 0) return;

        health -= amount;

        if (health <= 0)
        {
            Die();
        }
    }

    private void Die()
    {
        if (!string.IsNullOrEmpty(poolVFXTag))
        {
            ObjectPooler.Instance.SpawnFromPool(poolVFXTag, transform.position, Quaternion.identity);
        }

        if (breakSound != null)
        {
            AudioManager.Instance.PlayWorldSFX(breakSound, transform.position, soundPitchVar, 1f);
        }

        OnDestroyed?.Invoke();
        Destroy(gameObject);
    }
}
