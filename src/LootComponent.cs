/*
 * When the HealthComponent raises OnDeath, spawns itemPrefab one unit above the object, with
 * probability dropChance.
 */
using UnityEngine;

[RequireComponent(typeof(HealthComponent))]
public class LootComponent : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;
    
    [SerializeField]
    private float dropChance = 1f;

    [SerializeField]
    private bool onlyDropOnce = true;
    private HealthComponent _health;
    private bool _hasDropped = false;

    private void Awake()
    {
        _health = GetComponent<HealthComponent>();
        _health.OnDeath += DropLoot;
    }

    private void DropLoot()
    {
        if (onlyDropOnce && _hasDropped)
            return;
        if (itemPrefab == null)
            return;
        // Random.value lies in [0,1], so a chance of 1 always drops. A failed roll leaves
        // _hasDropped false, so a later death can still drop.
        if (Random.value <= dropChance)
        {
            Instantiate(itemPrefab, transform.position + Vector3.up, Quaternion.identity);
            _hasDropped = true;
        }
    }
}
