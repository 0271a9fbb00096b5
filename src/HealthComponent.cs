/*
 * Tracks hit points and fires OnDeath once when they first reach zero.
 */
using System;
using UnityEngine;

public class HealthComponent : MonoBehaviour
{
    [SerializeField] private float maxHealth = 100f;
    public float CurrentHealth { get; private set; }

    public event Action OnDeath;
    public event Action<float> OnDamageTaken;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        CurrentHealth = maxHealth;
    }

    public void ApplyDamage(float amount)
    {
        // Already-dead objects ignore damage until Init refills them. Example: 100 minus 30 leaves
        // 70; a further 80 gives -10, which is clamped to 0 and fires OnDeath.
        if (CurrentHealth <= 0) return;

        CurrentHealth -= amount;
        OnDamageTaken?.Invoke(amount);

        if (CurrentHealth <= 0)
        {
            CurrentHealth = 0;
            OnDeath?.Invoke();
        }
    }
}
