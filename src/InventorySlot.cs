/*
 * One inventory cell. SetItem shows or hides its icon, and OnDrop accepts a dragged
 * InventoryItemUI, refusing it on an equipment slot whose category differs, then passes the source
 * slot and this slot to InventoryUI.HandleSlotSwap.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventorySlot : MonoBehaviour, IDropHandler
{
    public int slotIndex;
    public bool isEquipmentSlot;
    public ItemCategory allowedCategory;
    [SerializeField] private Image icon;
    private InventoryItemSO _currentItem;

    public void SetItem(InventoryItemSO item)
    {
        _currentItem = item;
        // A null item clears the slot and hides its icon.
        if (item == null) { icon.enabled = false; return; }
        icon.sprite = item.icon;
        icon.enabled = true;
    }

    public void OnDrop(PointerEventData eventData)
    {
        GameObject droppedObject = eventData.pointerDrag;
        if (droppedObject == null) return;

        InventoryItemUI itemUI = droppedObject.GetComponent<InventoryItemUI>();
        if (itemUI == null) return;

        // Check if equipment slot matches item category
        if (isEquipmentSlot && itemUI.item.category != allowedCategory) return;

        InventoryUI.Instance.HandleSlotSwap(itemUI.originalSlot, this);
    }
}
