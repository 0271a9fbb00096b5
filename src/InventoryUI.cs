/*
 * Singleton inventory screen. Init builds the slot grid, and each time the screen is enabled it
 * refreshes a stats panel from the first PlayerController in the scene and shows that player's
 * model in the character preview. Slots call HandleSlotSwap after a drop, and dragged items call
 * ShowTooltip with null, both through the singleton instance.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InventoryUI : Singleton<InventoryUI>
{
    [SerializeField] private TextMeshProUGUI statsText;
    [SerializeField] private CharacterPreview preview;
    [SerializeField] private InventorySlot leftBootSlot, rightBootSlot; // The 2 special slots
    [SerializeField] private Transform gridParent;
    [SerializeField] private GameObject slotPrefab;
    [SerializeField] private GameObject tooltipPanel;
    [SerializeField] private TextMeshProUGUI tooltipName, tooltipDesc;

    private List<InventorySlot> _gridSlots = new List<InventorySlot>();

    public void Init()
    {
        // Creates 16 slots numbered 0 to 15 in grid order; each call to Init appends another 16 to
        // _gridSlots.
        for (int i = 0; i < 16; i++)
        {
            GameObject go = Instantiate(slotPrefab, gridParent);
            var slot = go.GetComponent<InventorySlot>();
            slot.slotIndex = i;
            _gridSlots.Add(slot);
        }
    }

    private void OnEnable()
    {
        RefreshUI();
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player != null && preview != null) 
        {
            // Pass the actual active model instance to the preview
            preview.UpdatePreview(player.CurrentModelInstance);
        }
    }
    public void RefreshUI()
    {
        // Update Stats Text
        UpdateStatsDisplay();
    }

    public void ShowTooltip(InventoryItemSO item)
    {
        // Passing null hides the tooltip panel, which is how a drag clears it.
        if (item == null) { tooltipPanel.SetActive(false); return; }
        tooltipPanel.SetActive(true);
        tooltipName.text = item.itemName;
        tooltipDesc.text = item.description;
    }

    public void HandleSlotSwap(InventorySlot from, InventorySlot to)
    {
        // A drop only redraws the stats text.
        RefreshUI();
    }

    private void UpdateStatsDisplay()
    {
        // Find player stats for display
        PlayerController player = FindFirstObjectByType<PlayerController>();
        // If no player is in the scene, the stats text keeps its previous contents.
        if (player == null) return;

        PlayerStats stats = player.Stats;
        statsText.text = $"HP: {stats.GetMaxHealth()}\n" +
                         $"STR: {stats.GetDamageMultiplier()}\n" +
                         $"SPD: {stats.baseMoveSpeed}";
    }
}
