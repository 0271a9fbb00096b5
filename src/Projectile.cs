using UnityEngine;

/// <summary>
/// Pooled shot that flies forward. An enemy's shot hurts only the player; the player's shot hurts anything else
/// that can take damage. It goes back to its pool on a hit or when its lifetime ends.
/// </summary>
public class Projectile : MonoBehaviour, IPooledObject
{
    [SerializeField] private string poolTag = "EnemyProjectile";
    [SerializeField] private float speed = 15f;
    [SerializeField] private float baseDamage = 10f;
    [SerializeField] private float knockbackForce = 2f;
    [SerializeField] private float lifetime = 3f;

    private float _damageMultiplier = 1f;
    private bool _isEnemy;
    private float _timer;

    public void OnObjectSpawn()
    {
        _timer = 0f;
    }

    public void Setup(float damageMultiplier, bool isEnemy)
    {
        _damageMultiplier = damageMultiplier;
        _isEnemy = isEnemy;
    }

    private void Update()
    {
        transform.position += transform.forward * (speed * Time.deltaTime);
        _timer += Time.deltaTime;
        if (_timer >= lifetime) ReturnToPool();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") != _isEnemy) return;

        IDamageable target = other.GetComponent<IDamageable>();
        if (target == null) return;

        target.TakeDamage(baseDamage * _damageMultiplier, transform.position, knockbackForce);
        ReturnToPool();
    }

    private void ReturnToPool()
    {
        ObjectPooler.Instance.ReturnToPool(gameObject, poolTag);
    }
}
