public interface IPooledObject
{
    /// <summary>
    /// Called by ObjectPooler each time the object is taken from its pool, after it is placed and activated.
    /// </summary>
    void OnObjectSpawn();
}
