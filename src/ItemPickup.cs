/*
 * Interactable world item that adds its item to the inventory, shows a popup, plays an optional
 * sound and destroys itself; its prompt names the item.
 */
using UnityEngine;

public class ItemPickup : MonoBehaviour, IInteractable
{
    [SerializeField] private InventoryItemSO itemData;
    [SerializeField] private AudioClip pickupSound;

    public void Interact(PlayerController interactor)
    {
        InventoryManager.Instance.AddItem(itemData);
        UIManager.Instance.ShowPopup($"Picked up: {itemData.itemName}");
        
        if(pickupSound) AudioManager.Instance.PlaySFX(pickupSound);
        
        Destroy(gameObject);
    }

    public string GetInteractionPrompt()
    {
        return $"E - Pick up {itemData.itemName}";
    }
}
