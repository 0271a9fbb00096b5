using UnityEngine;

public interface IDamageable
{
    void TakeDamage(float amount);

    /// <summary>
    /// Knockback pushes away from sourcePosition; a force of zero or less pushes nothing.
    /// </summary>
    void TakeDamage(float amount, Vector3 sourcePosition, float knockbackForce);
}
