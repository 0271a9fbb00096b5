/*
 * Makes an inventory item icon draggable. On begin it moves the icon to the hierarchy root, dims
 * it and makes it click-through; it follows the pointer while dragged and snaps back to its
 * original parent when released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryItemUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public InventoryItemSO item;
    public InventorySlot originalSlot;
    private CanvasGroup _canvasGroup;
    private Transform _originalParent;

    private void Awake() => _canvasGroup = GetComponent<CanvasGroup>();

    public void OnBeginDrag(PointerEventData eventData)
    {
        _originalParent = transform.parent;
        transform.SetParent(transform.root);
        // Turning off raycast blocking lets the pointer reach the InventorySlot underneath, so
        // that slot's OnDrop can fire.
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.alpha = 0.6f;
        InventoryUI.Instance.ShowTooltip(null); // Hide tooltip while dragging
    }

    public void OnDrag(PointerEventData eventData) => transform.position = eventData.position;

    public void OnEndDrag(PointerEventData eventData)
    {
        transform.SetParent(_originalParent);
        transform.localPosition = Vector3.zero;
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.alpha = 1f;
    }
}
