using System;
using UnityEngine;

/// <summary>
/// Player health, stamina and strength. Levels are plain fields so LevelUpUI can raise them by ref; Init applies
/// them and refills both bars.
/// </summary>
[Serializable]
public class PlayerStats
{
    [Header("Levels")]
    public int healthLevel;
    public int staminaLevel;
    public int strengthLevel;

    [Header("Health & Stamina")]
    public float baseMaxHealth = 100f;
    public float healthPerLevel = 20f;
    public float baseMaxStamina = 100f;
    public float staminaPerLevel = 20f;
    public float staminaRegenRate = 20f;

    [Header("Strength")]
    public float damagePerLevel = 0.25f;

    [Header("Upgrades")]
    public int baseUpgradeCost = 50;

    [Header("Movement")]
    public float baseMoveSpeed = 5f;
    // A 6-unit dash over 0.2 s.
    public float dashDistance = 6f;
    public float dashDuration = 0.2f;
    public float dashStaminaCost = 25f;

    [NonSerialized] public float currentHealth;
    [NonSerialized] public float currentStamina;

    /// <summary>Current and maximum value.</summary>
    public event Action<float, float> OnHealthChanged;
    public event Action<float, float> OnStaminaChanged;
    public event Action OnDeath;

    public float GetMaxHealth() => baseMaxHealth + healthLevel * healthPerLevel;
    public float GetMaxStamina() => baseMaxStamina + staminaLevel * staminaPerLevel;
    public float GetDamageMultiplier() => 1f + strengthLevel * damagePerLevel;

    /// <summary>Each level costs one base cost more than the last: 50, 100, 150...</summary>
    public int GetUpgradeCost(int level) => baseUpgradeCost * (level + 1);

    public void Init()
    {
        currentHealth = GetMaxHealth();
        currentStamina = GetMaxStamina();
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }

    /// <summary>Called every gameplay frame: stamina refills over time up to its maximum.</summary>
    public void UpdateLogic()
    {
        if (currentStamina >= GetMaxStamina()) return;
        currentStamina = Mathf.Min(GetMaxStamina(), currentStamina + staminaRegenRate * Time.deltaTime);
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }

    /// <summary>Spends the whole amount only when it is available.</summary>
    public bool TryConsumeStamina(float amount)
    {
        if (currentStamina < amount) return false;
        currentStamina -= amount;
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
        return true;
    }

    /// <summary>Health stops at zero and OnDeath fires once; a dead player takes no more damage.</summary>
    public void TakeDamage(float amount)
    {
        if (currentHealth <= 0) return;
        currentHealth = Mathf.Max(0f, currentHealth - amount);
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
        if (currentHealth <= 0) OnDeath?.Invoke();
    }
}
