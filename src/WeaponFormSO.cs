/*
 * Asset data for one weapon form: its identity and model, movement multipliers, attack timing and
 * reach, pool tags and sounds. It has no methods, so other code reads these fields directly.
 */
using UnityEngine;

/// <summary>
/// One weapon form the player can take: its model, how it moves and how it attacks.
/// </summary>
public class WeaponFormSO : ScriptableObject
{
    [Header("Identity")]
    public string formID;
    public string formName;
    public Sprite icon;
    public GameObject modelPrefab;

    [Header("Movement")]
    public float moveSpeedMultiplier = 1f;
    public float dashSpeedMultiplier = 1f;

    [Header("Attack")]
    public WeaponAnimationType animationType = WeaponAnimationType.Swing;
    public float attackCooldown = 0.5f;
    /// <summary>
    /// With the defaults, the wind-up, active and recovery phases last 0.1 + 0.2 + 0.3 = 0.6 s in
    /// total.
    /// </summary>
    public float windUpDuration = 0.1f;
    public float activeDuration = 0.2f;
    public float recoveryDuration = 0.3f;
    public float damageMultiplier = 1f;
    public float attackRange = 2f;
    public float attackRadius = 1f;
    public float knockbackForce = 5f;
    public float screenShakeForce = 0.5f;
    public bool canBreakHeavyObjects;

    [Header("Pools")]
    public string projectileTag;
    public string muzzleVFXTag;
    public string impactVFXTag;

    [Header("Audio")]
    public AudioClip swingSound;
    public AudioClip impactSound;
}
