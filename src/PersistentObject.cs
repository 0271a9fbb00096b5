/*
 * Remembers one-time activations across saves by objectID. Start invokes OnAlreadyActivated if the
 * saved progress lists the ID. SaveActivation adds the ID and saves progress. Without an ID, Start
 * only logs a warning and SaveActivation does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class PersistentObject : MonoBehaviour
{
    [Tooltip("Уникальный ID объекта. Обязательно задай вручную! (напр. 'Gate_Boss_Entry')")]
    [SerializeField]
    private string objectID;

    [Tooltip("Что делать, если объект уже был активирован ранее?")]
    [SerializeField]
    private UnityEvent OnAlreadyActivated;

    private void Start()
    {
        if (string.IsNullOrEmpty(objectID))
        {
            Debug.LogWarning("PersistentObject on " + gameObject.name + " has no ID!");
            return;
        }

        CheckState();
    }

    private void CheckState()
    {
        if (SaveManager.Instance.Progress.PersistentObjectIDs.Contains(objectID))
        {
            OnAlreadyActivated?.Invoke();
        }
    }

    public void SaveActivation()
    {
        if (string.IsNullOrEmpty(objectID))
        {
            return;
        }

        // The Contains check keeps the ID list free of duplicates and skips a second save on
        // repeat calls.
        if (!SaveManager.Instance.Progress.PersistentObjectIDs.Contains(objectID))
        {
            SaveManager.Instance.Progress.PersistentObjectIDs.Add(objectID);
            SaveManager.Instance.SaveProgress();
            Debug.Log("Saved state for: " + objectID);
        }
    }
}
