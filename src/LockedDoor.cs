/*
 * Opens the door once if the inventory holds requiredItemId: it sets the open flag, plays
 * openSound, rotates the model over 1.5 seconds and shows a popup. Without the item it plays
 * lockedSound, shows a denial popup and shakes the model. The door stays closed, so the player can
 * try again.
 */
using DG.Tweening;
using UnityEngine;

public class LockedDoor : MonoBehaviour, IInteractable
{
    [SerializeField]
    private string requiredItemId = "DungeonKey";

    [SerializeField]
    private AudioClip openSound;

    [SerializeField]
    private AudioClip lockedSound;

    [SerializeField]
    private Transform doorModel;
    private bool _isOpen;

    [SerializeField]
    private Vector3 openRotation = new Vector3(0, 90f, 0);

    public void Interact(PlayerController interactor)
    {
        if (_isOpen)
            return;
        if (InventoryManager.Instance.HasItem(requiredItemId))
        {
            Open();
        }
        else
        {
            Deny();
        }
    }

    private void Open()
    {
        _isOpen = true;
        if (AudioManager.Instance)
            AudioManager.Instance.PlaySFX(openSound);
        doorModel.DOLocalRotate(openRotation, 1.5f).SetEase(Ease.OutBounce);
        UIManager.Instance.ShowPopup("Door Opened");
    }

    private void Deny()
    {
        if (AudioManager.Instance)
            AudioManager.Instance.PlaySFX(lockedSound);
        UIManager.Instance.ShowPopup("Locked. Need a key.");
        doorModel.DOShakePosition(0.3f, 0.1f, 10);
    }

    /// <summary>
    /// The prompt is empty once the door is open, matching the early return in Interact.
    /// </summary>
    public string GetInteractionPrompt() => _isOpen ? "" : "E - Open Door";
}
